/*
 * Fills the attached dropdown with RegionSettingsMenu.regions on Awake and selects the current
 * scenario's region; without a Dropdown it logs an error and stops.
 */
namespace EvleNor {
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class ScenarioRegionDropdown : MonoBehaviour {
        Dropdown dropdown;

        private void Awake() {
            dropdown = GetComponent<Dropdown>();
            if (dropdown == null) {
                Debug.LogError("ScenarioRegionDropdown::Start:: No Dropdown component on gameobject " + gameObject.name);
                return;
            }

            dropdown.ClearOptions();
            dropdown.AddOptions(RegionSettingsMenu.regions);
            // FindIndex gives -1 when the region is not in the list.
            dropdown.value = dropdown.options.FindIndex(x => x.text == Globals.scenario.scenarioManifestItem.region);
        }
    }
}
