/*
 * Rebuilds the home-medicine rows for a patient from npc.homeMedicines, keeping the last
 * saveAmount children and the add button at the end. AddNew appends a blank entry typed
 * "homeMedicinesItem" and then rebuilds everything.
 */
using UnityEngine;
using EvleNor;

namespace SydaNex { 
    public class EditHomeMedicinesPopulator : MenuPopulator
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
                // In edit mode the last existing child is treated as the add button, so it must
                // exist before the clear.
                addButton = transform.GetChild(transform.childCount - 1);
            }
            ClearTransform(null, saveAmount);
            foreach (StringEncapsulator item in npc.homeMedicines)
            {
                if (canEdit || item.IsVisible())
                {
                    GameObject go = Instantiate(itemPrefab, transform, false);
                    EditStringEncapsulatorForm gp = go.GetComponent<EditStringEncapsulatorForm>();
                    // Unlike the allergy rows, this string form receives the list itself as well
                    // as the item.
                    gp.SetupForm(item, npc, canEdit, npc.homeMedicines);
                    if (addButton != null)
                    {
                        addButton.SetAsLastSibling();
                    }
                }
            }
        }

        public void AddNew()
        {
            if (currentNPC != null)
            {
                StringEncapsulator e = ScriptableObject.CreateInstance<StringEncapsulator>();
                e.type = "homeMedicinesItem";
                currentNPC.homeMedicines.Add(e);

                Populate(currentNPC);
            }
        }
    }
}
