/*
 * Builds one row per StringEncapsulator of a patient list under this transform, giving each row's
 * EditStringEncapsulatorForm the item, the patient, the edit flag and the list. Populate also
 * records the patient for the AddNew handlers, which append an empty entry to one of that
 * patient's lists and then rebuild the rows from that list. In edit mode the last child is kept as
 * the add row at the bottom. Outside edit mode, items that are not visible are skipped.
 */
using UnityEngine;
using EvleNor;
using System.Collections.Generic;

namespace SydaNex
{
    /* Needs to be provided a list of HospitalPatientNPC.medicalHistoryItems when being populated.
     * Has a "add" button that will add a new item to the given list, so needs a reference to
     * the current NPC to make it work.
     */
    public class EditStringEncapsulatedHistoryPopulator : MenuPopulator
    {
        /// <summary>
        /// Each instance must carry an EditStringEncapsulatorForm, because its GetComponent result
        /// is used without a check.
        /// </summary>
        public GameObject itemPrefab;
        /// <summary>
        /// Null until Populate runs; while it is null, every AddNew handler does nothing.
        /// </summary>
        protected HospitalPatientNPC currentNPC;

        /// <summary>
        /// Passed to ClearTransform as saveX each time the rows are rebuilt.
        /// </summary>
        public int saveAmount;
        /// <summary>
        /// Decides whether the add row is kept, whether items that IsVisible rejects are shown, and
        /// whether each form allows editing.
        /// </summary>
        public bool canEdit;

        public void Populate(HospitalPatientNPC npc, List<StringEncapsulator> list)
        {
            currentNPC = npc;
            // grab the last gameobject if likely to be the 'add row' button
            // which we need to keep at the bottom of the transform!
            Transform addRow = null;
            if (canEdit)
            {
                // The add row is read before clearing, so edit mode needs at least one child; with
                // none, the index is -1 and GetChild throws.
                addRow = transform.GetChild(transform.childCount - 1);
            }

            // Destroy all the old prefabs
            ClearTransform(saveX: saveAmount);
            
            // Add the new prefab versions
            foreach (StringEncapsulator se in list)
            {
                // Editors see every item, including ones IsVisible rejects; viewers see only the
                // visible ones.
                if (canEdit || se.IsVisible())
                {
                    GameObject medHistItem = Instantiate(itemPrefab, transform, false);
                    EditStringEncapsulatorForm form = medHistItem.GetComponent<EditStringEncapsulatorForm>();
                    // The list is passed so that the row's delete button can remove its item from
                    // that same list.
                    form.SetupForm(se, npc, canEdit, list);

                    // make sure the AddButton is still there
                    if (addRow != null)
                    {
                        // Repeated after each new row because Instantiate appends the row after
                        // the add row; if no row is created, the add row is not moved.
                        addRow.SetAsLastSibling();
                    }
                }
            }
        }

        public void AddNewMedicalHistory()
        {
            if (currentNPC != null)
            {
                // Each AddNew handler follows this pattern: create an empty entry, set its type,
                // append it to one of the patient's lists, then rebuild from that same list.
                StringEncapsulator stringEncapsulator = ScriptableObject.CreateInstance<StringEncapsulator>();
                // Medical history entries get "historyItem"; the other six handlers set "history".
                stringEncapsulator.type = "historyItem";
                currentNPC.medicalHistory.Add(stringEncapsulator);
                // The rebuild re-creates every row, so the new entry shows as the last row above
                // the add row.
                Populate(currentNPC, currentNPC.medicalHistory);
            }   
        }

        public void AddNewHistoryOfPresentIllness()
        {
            if (currentNPC != null)
            {
                StringEncapsulator stringEncapsulator = ScriptableObject.CreateInstance<StringEncapsulator>();
                stringEncapsulator.type = "history";
                currentNPC.historyOfPresentIllness.Add(stringEncapsulator);
                Populate(currentNPC, currentNPC.historyOfPresentIllness);
            }
        }

        public void AddNewFamilyHistory()
        {
            if (currentNPC != null)
            {
                StringEncapsulator stringEncapsulator = ScriptableObject.CreateInstance<StringEncapsulator>();
                stringEncapsulator.type = "history";
                currentNPC.familyHistory.Add(stringEncapsulator);
                Populate(currentNPC, currentNPC.familyHistory);
            }
        }

        public void AddNewSocialHistory()
        {
            if (currentNPC != null)
            {
                StringEncapsulator stringEncapsulator = ScriptableObject.CreateInstance<StringEncapsulator>();
                stringEncapsulator.type = "history";
                currentNPC.socialHistory.Add(stringEncapsulator);
                Populate(currentNPC, currentNPC.socialHistory);
            }
        }

        public void AddNewInitialExamResult()
        {
            if (currentNPC != null)
            {
                StringEncapsulator stringEncapsulator = ScriptableObject.CreateInstance<StringEncapsulator>();
                stringEncapsulator.type = "history";
                currentNPC.physicalExam.Add(stringEncapsulator);
                Populate(currentNPC, currentNPC.physicalExam);
            }
        }

        public void AddNewInitialDiagnosis()
        {
            if (currentNPC != null)
            {
                StringEncapsulator stringEncapsulator = ScriptableObject.CreateInstance<StringEncapsulator>();
                stringEncapsulator.type = "history";
                currentNPC.initialDiagnosis.Add(stringEncapsulator);
                Populate(currentNPC, currentNPC.initialDiagnosis);
            }
        }

        public void AddNewInitialPlan()
        {
            if (currentNPC != null)
            {
                StringEncapsulator stringEncapsulator = ScriptableObject.CreateInstance<StringEncapsulator>();
                stringEncapsulator.type = "history";
                currentNPC.initialPlan.Add(stringEncapsulator);
                Populate(currentNPC, currentNPC.initialPlan);
            }
        }
    }
}
