/*
 * Rebuilds the allergy rows for a patient under this object, keeping the last saveAmount children.
 * AddNew appends a blank allergy entry and repeats the whole rebuild, so the rows follow
 * npc.allergies.
 */
using UnityEngine;
using EvleNor;

namespace SydaNex { 
    public class EditAllergiesPopulator : MenuPopulator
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
                // In edit mode the last child is taken to be the add button, so one must exist,
                // because GetChild(-1) throws on an empty transform.
                addButton = transform.GetChild(transform.childCount - 1);
            }
            // The last saveAmount children survive the clear, so the add button, kept last, is
            // among them.
            ClearTransform(null, saveAmount);
            foreach (StringEncapsulator item in npc.allergies)
            {
                if (canEdit || item.IsVisible())
                {
                    GameObject go = Instantiate(itemPrefab, transform, false);
                    EditAllergiesForm gp = go.GetComponent<EditAllergiesForm>();
                    gp.SetupForm(item, npc, canEdit);
                    if (addButton != null)
                    {
                        // Each new row lands after the add button, so the button is moved back to
                        // the end every time.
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
                e.type = "allergy";
                currentNPC.allergies.Add(e);

                Populate(currentNPC);
            }
        }
    }
}
