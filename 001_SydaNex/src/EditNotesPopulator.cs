/*
 * Lists a hospital patient's notes as edit forms and appends blank notes. Populate records the
 * patient, clears the container, creates one form per note and keeps the add-new button last.
 * AddNew adds an empty note to the patient set by Populate and then repopulates.
 */
using EvleNor;
using UnityEngine;

namespace SydaNex
{
    public class EditNotesPopulator : MenuPopulator
    {
        public bool canEdit = true;
        public GameObject notePrefab;
        public int saveAmount = 1;
        protected HospitalPatientNPC currentNPC;

        public void Populate(HospitalPatientNPC npc)
        {
            currentNPC = npc;

            Transform addNewButton = null;
            if (this.canEdit)
            {
                // The last child must be the add-new button; it is moved after each form.
                addNewButton = this.transform.GetChild(this.transform.childCount - 1);
            }
            ClearTransform(null, this.saveAmount);

            foreach (PatientNote n in npc.patientNotes)
            {
                EditPatientNoteForm form = GameObject.Instantiate(notePrefab, this.transform, false).GetComponent<EditPatientNoteForm>();
                form.SetupForm(n, npc, this.canEdit);

                if (addNewButton != null)
                {
                    addNewButton.SetAsLastSibling();
                }
            }
        }

        public void AddNew()
        {
            PatientNote n = ScriptableObject.CreateInstance<PatientNote>();
            if (currentNPC != null)
            {
                currentNPC.patientNotes.Add(n);
                this.Populate(currentNPC);
            }
        }
    }
}
