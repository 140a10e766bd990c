/*
 * Edits one spawn event of a response: delete removes it from r.spawns and destroys the row, and
 * the NPC dropdown writes the chosen option text to e.npcid.
 */
namespace EvleNor
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class SpawnEventForm : MonoBehaviour
    {
        public Button deleteButton;
        public Dropdown npcidDropdown;

        public void SetupForm(Response r, SpawnEvent e) {
            deleteButton.onClick.AddListener(() => {
                r.spawns.Remove(e);
                Destroy(gameObject);
            });

            NPCsDropdown.CreateDropdown(npcidDropdown, false, false, false);
            npcidDropdown.onValueChanged.AddListener(i => {
                e.npcid = npcidDropdown.options[i].text;
            });
            // The listener is attached first, so selecting the stored ID can write it back into
            // e.npcid.
            npcidDropdown.value = npcidDropdown.options.FindIndex(x => x.text == e.npcid);
        }
    }
}
