using UnityEngine;
using EvleNor;
using I2.Loc;

namespace SydaNex
{
    public class PrescriptionsPopulator : MenuPopulator
    {
        // PharmacyPrescriptionForm prefab
        public GameObject prescriptionFormPrefab;
        protected PharmacyPatientNPC npc;

        /* Populates the Game Object with a series of PharmacyPrescriptionForms matching the list
         * of Prescriptions attached to this NPC
         */
        public void Populate(PharmacyPatientNPC npc)
        {
            if(npc == null)
            {
                // Without an NPC the user is told to save and reload, and nothing is rebuilt.
                EvleNor.Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Save and reload"), "ErrorMessage/Error", true);
                return;
            }

            this.npc = npc;
            // Destroy all of the children but the last one
            ClearTransform(saveX: 1);

            // keep the add row at the last position
            Transform addRow = transform.GetChild(transform.childCount - 1);

            // Iterate through the patient's prescriptions
            foreach (Prescription p in npc.prescriptions)
            {
                // Create new ones of the prescription form
                GameObject prescriptionInstance = Instantiate(prescriptionFormPrefab, transform, false);
                PrescriptionForm prescriptionForm = prescriptionInstance.GetComponent<PrescriptionForm>();

                prescriptionForm.SetupForm(p, npc);
            }
            // New forms are appended after the add row, so it is moved back to the bottom
            // afterwards.
            addRow.SetAsLastSibling();
        }

        public void CreateNewPrescription()
        {
            Prescription p = ScriptableObject.CreateInstance<Prescription>();
            // The id is one more than the last prescription's id, not the maximum. An empty list
            // starts at 1. For example, ids 3 then 7 give 8.
            int newId = 1;
            if (npc != null)
            {
                if (npc.prescriptions.Count > 0)
                {
                    // If there are prescriptions, set to previous prescription id + 1
                    newId = npc.prescriptions[npc.prescriptions.Count - 1].id + 1;
                }
                p.id = newId;
                // New prescriptions default to the scenario's region, which needs Globals.scenario
                // to be set.
                p.prescription_class = Globals.scenario.scenarioManifestItem.region; 
                npc.prescriptions.Add(p);
                Populate(npc);
            }
        }
    }
}
