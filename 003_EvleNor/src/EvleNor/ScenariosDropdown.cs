/*
 * Lists every scenario name from ScenarioManager.allScenarios in the attached dropdown and selects
 * the first.
 */
namespace EvleNor {
    using System.Collections.Generic;
    using TextFx;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class ScenariosDropdown : MonoBehaviour {
        Dropdown dropdown;

        private void Awake() {
            dropdown = GetComponent<Dropdown>();
            if (dropdown == null) {
                Debug.LogError("LanguageDropdown::Start:: No Dropdown component on gameobject " + gameObject.name);
            }
        }

        /// <summary>
        /// Runs on every enable, so the list is rebuilt from allScenarios each time the object is
        /// shown; Awake has already cached the dropdown by then.
        /// </summary>
        private void OnEnable () {
            dropdown.ClearOptions();

            List<string> scenarios = new List<string>();
            foreach (ScenarioManifestItem scenario in ScenarioManager.allScenarios) {
                scenarios.Add(scenario.scenarioName);
            }

            dropdown.AddOptions(scenarios);
            dropdown.value = 0;
            dropdown.RefreshShownValue();
        }
    }
}
