using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Control scheme settings: gamer controls (keyboard and mouse look) or simple click-to-move
    /// controls, and head bob. Stored as the preferences "gamerControls" and "headBob" ("1"/"0").
    /// </summary>
    public class ControlSettingsMenu : SettingsMenu
    {
        public static bool gamerControls = true;
        public static bool headBob = true;

        public static ControlSettingsMenu instance;

        public Toggle gamerControlsToggle;
        public Toggle headBobToggle;
        public Button saveButton;

        protected override void Awake()
        {
            base.Awake();
            instance = this;

            if (gamerControlsToggle != null)
                gamerControlsToggle.onValueChanged.AddListener(SetGamerControls);
            if (headBobToggle != null)
                headBobToggle.onValueChanged.AddListener(SetHeadBob);
        }

        public override void OnInit()
        {
            LoadPreferences();
        }

        public void LoadPreferences()
        {
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference(Preference.PrefGamerControls))
            {
                gamerControls = Globals.sessionManager.GetPreference(Preference.PrefGamerControls) == "1";
            }

            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference(Preference.PrefHeadBob))
            {
                headBob = Globals.sessionManager.GetPreference(Preference.PrefHeadBob) == "1";
            }

            ApplyToPlayer();
            // The simple-controls HUD follows the loaded values, as after Save.
            BasicControlSchemeMenu basicControls = FindObjectOfType<BasicControlSchemeMenu>();
            if (basicControls != null)
                basicControls.LoadPreferences();
        }

        public override void open(bool playSound = true)
        {
            // The toggles show the stored values each time the menu opens.
            LoadPreferences();
            if (gamerControlsToggle != null)
                gamerControlsToggle.isOn = gamerControls;
            if (headBobToggle != null)
                headBobToggle.isOn = headBob;
            base.open(playSound);
        }

        public override void Save()
        {
            Globals.sessionManager.SavePreference(Preference.PrefGamerControls, gamerControls ? "1" : "0");
            Globals.sessionManager.SavePreference(Preference.PrefHeadBob, headBob ? "1" : "0");

            ApplyToPlayer();

            // The simple-controls HUD reads the saved preference.
            BasicControlSchemeMenu basicControls = FindObjectOfType<BasicControlSchemeMenu>();
            if (basicControls != null)
                basicControls.LoadPreferences();
        }

        public void SetGamerControls(bool b)
        {
            gamerControls = b;
        }

        public void SetHeadBob(bool b)
        {
            headBob = b;
        }

        /// <summary>
        /// Under gamer controls the player moves with the keys, so the click-to-move walker and its
        /// nav agent are off; with simple controls they are on.
        /// </summary>
        protected void ApplyToPlayer()
        {
            if (Globals.playerManager == null || Globals.playerManager.avatar == null)
                return;

            PlayerWalker walker = Globals.playerManager.avatar.GetComponent<PlayerWalker>();
            if (walker != null)
            {
                walker.enabled = !gamerControls;
                NavMeshAgent agent = walker.GetComponent<NavMeshAgent>();
                if (agent != null)
                    agent.enabled = !gamerControls;
            }
        }

        /// <summary>
        /// Second step of the first-time setup, after the region settings: saving these settings
        /// goes on to the player profile, then the button returns to the last menu as usual.
        /// </summary>
        public static void FirstTimeUser()
        {
            instance.open();

            if (instance.saveButton != null)
            {
                instance.saveButton.onClick.RemoveAllListeners();
                instance.saveButton.onClick.AddListener(delegate
                {
                    PlayerProfileSettingsMenu.FirstTimeUser();
                    instance.saveButton.onClick.RemoveAllListeners();
                    instance.saveButton.onClick.AddListener(delegate { instance.openLastMenu(); });
                    instance.close(true, false);
                });
            }
        }
    }
}
