/*
 * Fills the character-editing panel for one Conversationalist. It clears all but the first two
 * children, instantiates a main NPC form and a destination form for the character, then rewires
 * two buttons: one opens DialogOptionsMenu for the character, the other regenerates its speech
 * audio. Both buttons end up at the bottom.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class EditNPCPopulator : MenuPopulator
    {
        public GameObject editNPCPrefab;
        public GameObject editDestinationPrefab;

        public Button editDialogOptionsButton;
        public Button generateDialogResponseButton;

        protected Conversationalist conversationalist;


        /// <summary>
        /// Only logs missing prefabs; Populate still tries to instantiate them.
        /// </summary>
        private void Awake() {
            if (editNPCPrefab == null) {
                Debug.LogError("EditNPCPopulator::Awake::No editNPCPrefab assigned in inspector.");
            }
            if (editDestinationPrefab == null) {
                Debug.LogError("EditNPCPopulator::Awake::No editDestinationPrefab assigned in inspector.");
            }
        }

        public virtual void Populate(Conversationalist c, NPCsDropdown npcsDropdown) {
            conversationalist = c;

            ClearTransform(null, 2); // Leave the Character and Destinations headings.

            GameObject go = (GameObject)Instantiate(editNPCPrefab, transform, false);
            GameObject go2 = (GameObject)Instantiate(editDestinationPrefab, transform, false);

            MainNPCForm mnf = go.GetComponent<MainNPCForm>();
            if (mnf != null) {
                mnf.npcDropdown = npcsDropdown;
                mnf.SetupForm(c);
            } else {
                Debug.LogError("EditNPCPopulator::Populate::No MainNPCForm found on editNPCPrefab.");
            }
            DestinationForm df = go2.GetComponent<DestinationForm>();
            if (df != null) {
                df.SetupForm(c);
            } else {
                Debug.LogError("EditNPCPopulator::Populate::No DestinationForm found on editDestinationPrefab.");
            }

            // Runtime listeners are cleared before adding, so repeated Populate calls for
            // different characters do not stack handlers from earlier ones.
            editDialogOptionsButton.onClick.RemoveAllListeners();
            editDialogOptionsButton.onClick.AddListener(delegate() {
                DialogOptionsMenu dialogMenu = Globals.MenuGameObject.GetComponent<DialogOptionsMenu>();
                dialogMenu.npc = c;
                dialogMenu.open();
            });

            generateDialogResponseButton.onClick.RemoveAllListeners();
            generateDialogResponseButton.onClick.AddListener(delegate() {
                // Deletes the character's existing audio, then walks every Response in the
                // scenario and regenerates each speech line whose speech's npcid equals this
                // character's npcID.
                conversationalist.DeleteAudio();
                foreach (Response r in Response.allResponses) {
                    foreach (Speech s in r.speeches) {
                        if (s.npcid == conversationalist.npcID) {
                            foreach (SpeechLine sl in s.speechLines) {
                                sl.GenerateAudio(false);
                            }
                        }
                    }
                }
            });

            // Ordered so the generate button ends up last, just below the edit button.
            editDialogOptionsButton.transform.SetAsLastSibling();
            generateDialogResponseButton.transform.SetAsLastSibling();
            generateDialogResponseButton.gameObject.SetActive(true);
        }
    }
}
