/*
 * Holds the game's accessibility settings in static fields that any code can read, and loads them
 * when the menu initialises. Read speed and tutorial mode come from the session manager's
 * preferences, while font size, bug-button visibility and the PG-13 flag come from PlayerPrefs.
 * The setters change the static values. The bug-button and PG-13 setters also write to PlayerPrefs
 * at once, whereas Save writes font size, read speed and tutorial mode. Loading ends with
 * CheckTutorialMode, which can override the stored tutorial setting based on how many scenarios
 * are completed.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace EvleNor
{
    public class AccessibilitySettingsMenu : SettingsMenu
    {
        
        public static int baseFontSize = 22;
        [Range(0.1f,2.0f)]
        public static float readSpeed = 1.0f;
        /// <summary>
        /// 1 means tutorial on and 0 means off, as set by TutorialOn and TutorialOff.
        /// </summary>
        public static int tutorialMode=1;
        public static bool displayBugButton = true;
        public GameObject bugButton;
        public static bool PG13mode=false;

        public override void OnInit()
        {
            LoadPreferences();
        }

        public void LoadPreferences()
        {
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("ReadSpeed"))
            {
                // float.Parse throws if the stored string is not a valid number, and it parses
                // using the current culture.
                AccessibilitySettingsMenu.readSpeed = float.Parse(Globals.sessionManager.GetPreference("ReadSpeed"));
            }

            if (PlayerPrefs.HasKey("FontSize"))
            {
                AccessibilitySettingsMenu.baseFontSize = PlayerPrefs.GetInt("FontSize");
            }

            if (PlayerPrefs.HasKey("DisplayBugButton"))
            {
                AccessibilitySettingsMenu.displayBugButton = PlayerPrefs.GetInt("DisplayBugButton") == 1;
                // Besides storing the flag, this shows or hides bugButton and writes the same
                // value back to PlayerPrefs, so bugButton must be assigned.
                SetDisplayBugButton(displayBugButton);
            }

            if (PlayerPrefs.HasKey("PG13Mode"))
            {
                AccessibilitySettingsMenu.PG13mode = PlayerPrefs.GetInt("PG13Mode") == 1;
            }

            // Runs after the stored preferences are read, so the values it forces take precedence
            // over them.
            CheckTutorialMode();

        }

        //Check if we should automatically turn on tutorial mode on startup
        public void CheckTutorialMode()
        {
            // Stays 0 when no scenariosCompleted preference exists; a logged-in user then gets
            // tutorial mode forced on below.
            int numScenariosCompleted = 0;

            //read and store the player's tutorial setting
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("tutorialMode"))
            {
                AccessibilitySettingsMenu.tutorialMode = int.Parse(Globals.sessionManager.GetPreference("tutorialMode"));
            }

            //read number of scenarios completed from remote data
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("scenariosCompleted"))
            {
                numScenariosCompleted = int.Parse(Globals.sessionManager.GetPreference("scenariosCompleted"));
            }

            //force off tutorial mode after 3 completed scenarios
            if (numScenariosCompleted == 3)
            {
                // Only a count of exactly 3 turns tutorial mode off; a count of 2 or 4 keeps
                // whatever value was stored.
                AccessibilitySettingsMenu.tutorialMode = 0;
            }

            //if the player has no completed scenarios, force on tutorial mode.
            if (numScenariosCompleted == 0 && Globals.sessionManager != null && !string.IsNullOrEmpty(Globals.sessionManager.username))
            {
                // Needs a session with a non-empty username; without one, the default or stored
                // value remains.
                AccessibilitySettingsMenu.tutorialMode = 1;
            }
        }

        //Turning off tutorial mode
        public void TutorialOff()
        {
            AccessibilitySettingsMenu.tutorialMode = 0;
            // Unlike Save, this stops the tutorial messages and persists the setting immediately;
            // TutorialOn mirrors it.
            Globals.playerManager.DisableTutorialMessages();
            Globals.sessionManager.SavePreference("tutorialMode", AccessibilitySettingsMenu.tutorialMode.ToString());
        }

        //Turning on tutorial mode
        public void TutorialOn()
        {
            AccessibilitySettingsMenu.tutorialMode = 1;
            Globals.playerManager.ActivateTutorialMessages();
            Globals.sessionManager.SavePreference("tutorialMode", AccessibilitySettingsMenu.tutorialMode.ToString());
        }
        
        public override void Save()
        {
            // Font size goes to PlayerPrefs and the other two go to session preferences; the
            // bug-button and PG-13 flags are absent because their setters already saved them.
            PlayerPrefs.SetInt("FontSize",AccessibilitySettingsMenu.baseFontSize);
            Globals.sessionManager.SavePreference("ReadSpeed", AccessibilitySettingsMenu.readSpeed.ToString());
            Globals.sessionManager.SavePreference("tutorialMode", AccessibilitySettingsMenu.tutorialMode.ToString());
        }

        public void SetReadSpeed(float f)
        {
            AccessibilitySettingsMenu.readSpeed = f;
        }

        public void SetFontSize(int fs)
        {
            // Clamps to the range 10 to 40, so 45 becomes 40 and 3 becomes 10.
            if(fs < 10)
            {
                fs = 10;
            }
            if (fs > 40)
            {
                fs = 40;
            }

            baseFontSize = fs;
        }

        public void SetFontSize(float fs)
        {
            // Float overload for slider values. Mathf.RoundToInt rounds halves to even, so 22.6
            // becomes 23 and 22.5 becomes 22, before clamping.
            SetFontSize(Mathf.RoundToInt(fs));
        }

        public void SetDisplayBugButton(bool b)
        {
            displayBugButton = b;
            bugButton.SetActive(displayBugButton);

            if (displayBugButton)
            {
                PlayerPrefs.SetInt("DisplayBugButton", 1);
            }else
            {
                PlayerPrefs.SetInt("DisplayBugButton", 0);
            }
        }

        public void SetPG13Mode(bool b)
        {
            PG13mode = b;

            // PlayerPrefs has no bool type, so the flag is stored as 1 or 0 and read back with ==
            // 1.
            if (PG13mode)
            {
                PlayerPrefs.SetInt("PG13Mode", 1);
            }
            else
            {
                PlayerPrefs.SetInt("PG13Mode", 0);
            }
        }
    } 
}
