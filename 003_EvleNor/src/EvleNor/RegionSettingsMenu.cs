using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace EvleNor
{
    public class RegionSettingsMenu : SettingsMenu
    {
        /// <summary>
        /// Defaults apply until LoadPreferences finds a stored value; the language is an index into
        /// allLanguages.
        /// </summary>
        public static string region = "au";
        public static int language = 0;
        public static bool autoTranslate = true;

        public static List<string> regions;

        static int oldLanguage;
        static string oldRegion;

        public static List<string> allLanguages = null;
        public static List<string> allLanguagesCodes = null;

        public static RegionSettingsMenu instance;

        public GameObject welcomeSection;
        public Button saveButton;

        protected override void Awake()
        {
            base.Awake();

            instance = this;
            /*If both of these are not set, then the first time setup behaviour will not work*/
            if (welcomeSection == null || saveButton == null)
            {
                Debug.LogError("RegionSettingsMenu::welcomeSection or saveButton is not set! The first time setup behaviour will not work correctly.");
            }

            allLanguages = LocalizationManager.GetAllLanguages();
            allLanguagesCodes = LocalizationManager.GetAllLanguagesCode();
            oldLanguage = language;
            oldRegion = region;

            // The region list is set up only once and survives new instances, so regions added
            // with AddRegion are kept.
            if (regions == null)
            {
                regions = new List<string>();
                regions.Add("au");
                regions.Add("us");
            }
        }

        public static void AddRegion(string region)
        {
            if (!regions.Contains(region))
            {
                regions.Add(region);
                Debug.Log("RegionSettingsMenu::AddRegion:: Added " + region);
            }
        }

        public void LoadPreferences()
        {
            // only apply if already exists. Don't save default because we don't want to battle so much- for cross community sims etc. It wouldn't save right away anyway.
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("region"))
            {
                region = Globals.sessionManager.GetPreference("region");
            }

            // only apply if already exists. Don't save default because we don't want to battle so much- for cross community sims etc. It wouldn't save right away anyway.
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("language"))
            {
                // Stored as the index written by Save; int.Parse throws if the stored text is not
                // a number.
                language = int.Parse(Globals.sessionManager.GetPreference("language"));
                ReportChosenValue(language);
            }

            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("autoTranslate"))
            {
                // Matches the "True" written by bool.ToString in Save; any other value reads as
                // false.
                autoTranslate = Globals.sessionManager.GetPreference("autoTranslate") == "True" ? true : false;
            }
        }

        protected override void Start() // must be during (or at least after) Start. If earlier it somehow initialises with the wrong value. Some objects are initialising before settings menu.
        {
            //- moved this into a load call so that the system can control when it is loaded (language needed in scenario downloading etc)
            LoadPreferences();
        }

        public static void FirstTimeUser()
        {
            // The flag is saved before the user finishes the dialog, so closing early still counts
            // as done.
            Globals.sessionManager.SavePreference("FirstTimeSetupCompleted", "1");
            
            if(instance.welcomeSection)
                instance.welcomeSection.SetActive(true);

            if (instance.saveButton)
            {
                instance.saveButton.onClick.RemoveAllListeners();
                // The first save runs the control-settings setup once, then rebinds the button to
                // return to the last menu.
                instance.saveButton.onClick.AddListener(delegate {
                    ControlSettingsMenu.FirstTimeUser();
                    if (instance.welcomeSection)
                        instance.welcomeSection.SetActive(false);
                    instance.saveButton.onClick.RemoveAllListeners();
                    instance.saveButton.onClick.AddListener(delegate
                    {
                        instance.openLastMenu();
                    });
                    instance.close(true, false);
                });
            }

            instance.open();
        }

        public override void Save()
        {
            Globals.sessionManager.SavePreference("region", region);
            Globals.sessionManager.SavePreference("language", language.ToString());
            Globals.sessionManager.SavePreference("autoTranslate", autoTranslate.ToString());
        }

        public override void ReportChosenValue(int chosen)
        {
            // Indexes outside allLanguages or unavailable languages are logged and ignored,
            // leaving the current language as it is.
            if (chosen >= 0 && chosen < allLanguages.Count)
            {
                if (LocalizationManager.HasLanguage(allLanguages[chosen], true, true, true))
                {
                    language = chosen;
                    LocalizationManager.CurrentLanguage = allLanguages[language];
                    SendMessage("OnLanguageChanged", SendMessageOptions.DontRequireReceiver);

                    // Every indexed interactive object is told of the change as well as the
                    // receivers reached by SendMessage.
                    foreach (KeyValuePair<string, List<InteractiveObject>> kvp in InteractiveObject.interactiveObjectIndex)
                    {
                        foreach (InteractiveObject ioe in kvp.Value)
                        {
                            ioe.OnLanguageChanged();
                        }
                    }
                }
                else
                {
                    Debug.Log("RegionSettingsMenu::ReportChosenValue:: User selected illegal language " + chosen);
                }
            }
            else
            {
                Debug.Log("RegionSettingsMenu::ReportChosenValue:: Selected illegal language " + chosen);
            }
        }

        public void ReportChosenRegion(int index)
        {
            // Throws if index falls outside regions; the order must match the dropdown entries.
            region = regions[index];
        }

        public override void open(bool playSound = true)
        {
            // Reloads saved preferences so unsaved choices are thrown away each time the menu
            // opens.
            Start();
            base.open();
        }

        public void SetAutoTranslate(bool b)
        {
            autoTranslate = b;
        }

        public static bool RequiresTranslation()
        {
            // if this is the preview scenario, make sure we use the setting that was set in preferences.
            if (autoTranslate && !Scenario.editMode && Globals.scenario != null)
            {
                // Outside edit mode with auto-translate on, the scenario language is replaced by
                // the chosen one before the comparison below.
                Globals.scenario.scenarioManifestItem.language = allLanguagesCodes[language];
            }

            if (Scenario.editMode || autoTranslate)
            {
                // Translation is needed only when a target language is set and it differs from the
                // scenario's original language.
                if (Globals.scenario != null && Globals.scenario.scenarioManifestItem.language != ""
                    && Globals.scenario.scenarioManifestItem.language != Globals.scenario.scenarioManifestItem.originalLanguage)  // don't translate english / base language.
                {
                    return true;
                }
            }

            return false;
        }
    }
}
