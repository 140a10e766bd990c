/*
 * Fills a menu with one EventResponseForm row per entry of Scenario.interactResponses, in the
 * dictionary's enumeration order, and rebuilds the rows whenever the object is enabled or a
 * response is added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor {
    public class EventResponsePopulator : MenuPopulator {

        public GameObject eventResponseFormPrefab;

        private void OnEnable() {
            Populate();
        }

        // Populate with the scenario's interact responses
        public void Populate() {

            ClearTransform(null, 1);

            // The last child left after clearing acts as a barrier; new rows are added after it,
            // so it is moved back to the end afterwards.
            Transform barrier = this.transform.GetChild(transform.childCount - 1);

            foreach (KeyValuePair<string, InteractResponse> kvp in Scenario.interactResponses) {
                string tempKey = kvp.Key;
                InteractResponse tempResponse = kvp.Value;

                GameObject eventResponseFormGO = Instantiate(eventResponseFormPrefab, transform, false);
                EventResponseForm eventResponseForm = eventResponseFormGO.GetComponent<EventResponseForm>();

                eventResponseForm.SetupForm(tempKey, tempResponse);

            }
            barrier.SetAsLastSibling();
        }

        /// <summary>
        /// Uses a fixed key, so another new response can't be added until this one is renamed.
        /// </summary>
        public void AddNewEventResponse() {
            string newKey = "new.event.response";
            InteractResponse newInteractResponse = ScriptableObject.CreateInstance<InteractResponse>();
            newInteractResponse.explicitCommand = newKey;

            if (!Scenario.interactResponses.ContainsKey(newKey)) {
                Scenario.interactResponses.Add(newKey, newInteractResponse);
                Populate();
            }
            else Menu.DisplayErrorMessage("Cannot add response with id " + newKey + ", because that key is already used.", "Error");
        }
    }

}
