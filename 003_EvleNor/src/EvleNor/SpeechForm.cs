/*
 * Edits one speech of a response: its speaker NPC, its start delay and, through
 * SpeechLinePopulator, its lines.
 */
namespace EvleNor
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class SpeechForm : MonoBehaviour
    {
        public Dropdown npcidDropdown;
        public Button deleteButton;
        public InputField delay;

        public SpeechLinePopulator speechLinePopulator;

        public void SetupForm (Response r, Speech s) {
            deleteButton.onClick.AddListener(() => {
                // Deleting removes the speech from r.speeches and calls DeleteClips before
                // destroying the row.
                r.speeches.Remove(s);
                s.DeleteClips();
                Destroy(gameObject);
            });

            NPCsDropdown.CreateDropdown(npcidDropdown, false, false, true);
            npcidDropdown.onValueChanged.AddListener(i => {
                s.npcid = npcidDropdown.options[i].text;
            });

            // An ID missing from the options falls back to the first option and is written back to
            // s.npcid, so the speech ends up holding an ID the dropdown lists.
            int index = npcidDropdown.options.FindIndex(x => x.text == s.npcid);
            if (index == -1) {
                index = 0;
            }
            npcidDropdown.value = index;
            s.npcid = npcidDropdown.options[index].text;
            npcidDropdown.RefreshShownValue();

            delay.text = s.delay.ToString();
            delay.onValueChanged.AddListener(str => {
                float f = float.Parse(str);
                s.delay = f;
            });

            speechLinePopulator.Populate(s);
        }
    }
}
