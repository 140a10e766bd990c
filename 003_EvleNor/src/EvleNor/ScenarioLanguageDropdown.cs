/*
 * Unlike the base class, redraws on every enable, selecting the scenario's language by its
 * position in the language codes. It does nothing while no scenario manifest is loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace EvleNor
{
    public class ScenarioLanguageDropdown : LanguageDropdown
    {
        protected override void OnEnable()
        {
            if (Globals.scenario != null && Globals.scenario.scenarioManifestItem != null)
            {
                DrawList(RegionSettingsMenu.allLanguagesCodes.FindIndex((x) => { return x == Globals.scenario.scenarioManifestItem.language; } ));
            }
        }
    }
}
