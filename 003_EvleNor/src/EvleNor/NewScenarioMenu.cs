/*
 * Collects a name, language, region and scene for a new scenario from menu controls, then hands
 * them to the global scenario either to create it or to clone an existing manifest item. Start
 * seeds language and region from the current region settings and the scene from the first entry of
 * sceneNames, so only the name must be typed before saving. The Set methods take control values,
 * mostly indexes into lookup arrays, and Save checks them before any scenario call.
 */
using UnityEngine;
using EvleNor.Helpers;


namespace EvleNor
{
    public class NewScenarioMenu : Menu
    {

        public static string[] sceneNames = new string[] { "Pharmacy", "Clinic", "Hospital", "City" };

        protected bool cloneMode = false;

        //canvas elements
        public string scenarioName;
        protected string language;
        protected string region;
        protected string scene;
        protected ScenarioManifestItem smiToClone;

        protected override void Start()
        {
            Debug.LogError(RegionSettingsMenu.allLanguagesCodes.Count + " and " + RegionSettingsMenu.language);
            language = RegionSettingsMenu.allLanguagesCodes[RegionSettingsMenu.language];
            region = RegionSettingsMenu.region;
            // Defaults to index 0, so the scene is set even if the user never touches the picker.
            scene = sceneNames[0];
            base.Start();
        }

        public void SetScenarioName(string s)
        {
            scenarioName = s;
        }

        public void SetLanguage(int i)
        {
            language = RegionSettingsMenu.allLanguagesCodes[i];
        }

        public void SetRegion(int i)
        {
            region = RegionSettingsMenu.regions[i];
        }

        /// <summary>
        /// i indexes sceneNames, so it must be 0 to 3; any other value throws.
        /// </summary>
        public void SetScene(int i)
        {
            scene = sceneNames[i];
        }

        public void SetMode(bool cloning)
        {
            cloneMode = cloning;
        }

        public void SetSmiToClone(ScenarioManifestItem smi)
        {
            smiToClone = smi;
        }

        public void Save()
        {
            if (!string.IsNullOrEmpty(scenarioName) && !string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(region) && !string.IsNullOrEmpty(scene))
            {
                if (!FormValidation.ValidateAsFilename(scenarioName))
                {
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Must only use valid filename characters"));
                    return;
                }

                // Clone mode uses the item given to SetSmiToClone and runs as a coroutine on this
                // menu.
                if (cloneMode)
                {
                    StartCoroutine(Globals.scenario.SaveCloned(smiToClone, scenarioName, language, region, scene));
                }
                else
                {
                    Globals.scenario.CreateNewScenario(scenarioName, language, region, scene);
                }

            }
            else
            {
                Menu.DisplayErrorMessage("You must set all values.");
            }
        }


    }
}
