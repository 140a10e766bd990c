/*
 * Builds the DialogOptionForm rows for one Conversationalist and appends new ones. Populate
 * rebuilds only when the npc or the preselected option differs from the last build, and keeps the
 * trailing add button last. AddNewDialogOptionF creates a DialogOption with the lowest free
 * numeric id, registers it in the npc's and the global lists, and appends a form. Forms also call
 * it when cloning.
 */
using System.Collections;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EvleNor
{
    public class DialogOptionsPopulator : MenuPopulator
    {
        public GameObject dialogOptionFormPrefab;
        Conversationalist npc;
        public DialogOption preselectedDialogOption;
        DialogOption previousPreselectedDialogOption;

        public GameObject llmFreeTextInputPrefab;

        public void Populate(Conversationalist npc) {
            // Reopening the menu for the same npc with no preselection skips the rebuild. The
            // existing forms already hold every edit because they write straight into the options.
            if (this.npc != npc || preselectedDialogOption != previousPreselectedDialogOption ) {
                this.npc = npc;
                ClearTransform(null, 1);

                // The last child is taken as the add button before new forms are instantiated
                // after it, and it is moved back to the end below.
                Transform buttonObject = transform.GetChild(transform.childCount - 1);
                foreach(DictionaryEntry entry in npc.allDialogOptions) {
                    DialogOption d = entry.Value as DialogOption;

                    GameObject go = (GameObject)Instantiate(dialogOptionFormPrefab, transform, false);

                    DialogOptionForm mnf = go.GetComponent<DialogOptionForm>();
                    mnf.SetupForm(npc, d, this);

                    if (d == preselectedDialogOption) {
                        // Only the preselected option's accordion starts open.
                        go.GetComponentInChildren<Accordion>().isOpen = true;
                    }
                }
                // The preselection lasts for one populate only; the next populate without one
                // then finds nothing changed.
                preselectedDialogOption = null;
                previousPreselectedDialogOption = preselectedDialogOption;
                buttonObject.SetAsLastSibling();
            }
        }


        /// <summary>
        /// Returns null and logs an error when no npc has been populated yet.
        /// </summary>
        public DialogOptionForm AddNewDialogOptionF() {
            DialogOptionForm form = null;
            if (npc != null) {
                // create a new script line in the list (and the scenario)
                DialogOption newDO = ScriptableObject.CreateInstance<DialogOption>();
                string newDOName = "1";
                int i = 1;
                if (npc.allDialogOptions.Count > 0) {
                    // Finds the lowest unused positive number. With keys "1" and "2" the loop
                    // tries "1", then "1" again, then "2", then "3", and "3" is free. With keys
                    // "1" and "3" it stops at "2".
                    newDOName = (i).ToString();
                    while (npc.allDialogOptions.Contains(newDOName)) {
                        newDOName = (i).ToString();
                        i++;
                    }
                }
                newDO.id = newDOName;
                newDO.dependency = ScriptableObject.CreateInstance<Expression>();
                newDO.dependency.CreateExpression("");
                newDO.score = ScriptableObject.CreateInstance<Score>();
                newDO.availableRoles = Role.roles.Pharmacist; // default

                npc.allDialogOptions.Add(newDO.id, newDO);
                DialogOption.allDialogOptions.Add(newDO);
                // A preselection that differs from the last build makes the next Populate rebuild
                // and open this option's accordion.
                preselectedDialogOption = newDO;


                Transform buttonObject = transform.GetChild(transform.childCount - 1);


                GameObject go = (GameObject)Instantiate(dialogOptionFormPrefab, transform, false);
                form = go.GetComponent<DialogOptionForm>();
                form.SetupForm(npc, newDO, this);
                buttonObject.SetAsLastSibling();
            } else {
                Debug.LogError("DialogOptionsPopulator::AddNewDialogOption::NPC was null?");
            }
            return form;
        }

        public void AddNewDialogOption() {
            AddNewDialogOptionF();
        }

    }
}
