/*
 * Rebuilds the charted-medication rows for a patient. Entries are read by index from 0 to Count −
 * 1, hidden ones are skipped unless canEdit is true, and each form gets a back-reference so a
 * class change can trigger a rebuild here. AddNew always adds an entry of the
 * AU_PBS_Regular_ChartedMedication subclass, keyed by its hash code, and then rebuilds.
 */
using UnityEngine;
using EvleNor;

namespace SydaNex { 
    public class EditChartedMedicinesPopulator : MenuPopulator
    {
        public GameObject itemPrefab;

        protected HospitalPatientNPC currentNPC;
        public int saveAmount;

        // If false, only visible entries will be shown
        public bool canEdit;

        public void Populate(HospitalPatientNPC npc)
        {
            currentNPC = npc;
            Transform addButton = null;
            if (canEdit)
            {
                // Assumes the add button is the last child; an empty transform makes GetChild(-1)
                // throw.
                addButton = transform.GetChild(transform.childCount - 1);
            }
            ClearTransform(null, saveAmount);
            for(int i = 0; i < npc.chartedMedications.Count; i++)
            {
                ChartedMedication item = npc.chartedMedications[i] as ChartedMedication;
                if (canEdit || item.IsVisible())
                {
                    GameObject go = Instantiate(itemPrefab, transform, false);
                    EditChartedMedicationForm gp = go.GetComponent<EditChartedMedicationForm>();
                    gp.SetupForm(item, npc, canEdit);
                    gp.requesting = this;
                    if(addButton != null)
                    {
                        // Keeps the add button after every newly created row.
                        addButton.SetAsLastSibling();
                    }
                }
            }
        }

        public void AddNew()
        {
            if(currentNPC != null)
            {
                AU_PBS_Regular_ChartedMedication newItem = ScriptableObject.CreateInstance<AU_PBS_Regular_ChartedMedication>();
                newItem.classType = "au_pbs_regular";
                currentNPC.chartedMedications.Add(newItem.GetHashCode(), newItem);

                Populate(currentNPC);
            }
        }
    }
}
