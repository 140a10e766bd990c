/*
 * Rebuilds the event log from Scenario.usedEvents by clearing every item and adding one per entry.
 * An entry with value 3 shows as "key = 3", and a value of 0 shows only the key. Clicking an item
 * copies its text to the system clipboard.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class EventLogPopulator : MenuPopulator
    {
        public GameObject eventLogItem;

        public void Populate() {
            ClearTransform(null, 0);

            foreach (var kvp in Scenario.usedEvents) {

                GameObject go = (GameObject)Instantiate(eventLogItem, transform, false);
                Text text = go.GetComponent<Text>();
                Button b = go.GetComponent<Button>();
                if (text != null) {
                    if (kvp.Value != 0) {
                        text.text = kvp.Key + " = " + kvp.Value.ToString();
                    } else {
                        text.text = kvp.Key;
                    }
                    if (b != null) {
                        b.onClick.AddListener(delegate() {
                            // The closure captures this item's Text component, so the click copies
                            // what the label shows at that moment.
                            GUIUtility.systemCopyBuffer = text.text;
                        });
                    }
                } else {
                    Debug.LogError("EventLogPopulator::Populate::No text component on the event log item?");
                }
            }
        }
    }
}
