/*
 * Builds one edit form per component of a product and rebuilds the product's examine text from
 * those components. A 500 mg component adds its generic, then "500mg", then two spaces before the
 * next one.
 */
using EvleNor;
using UnityEngine;

namespace SydaNex
{
    public class DrugComponentPopulator : MenuPopulator
    {
        public GameObject formPrefab;

        private TakeableProduct current;

        public void Populate(TakeableProduct tp) {
            current = tp;
            
            ClearTransform();
            
            tp.examineText = "";
            foreach(DrugComponent dc in current.components) {
                GameObject prefab = Instantiate(formPrefab, transform);
                DrugComponentForm form = prefab.GetComponent<DrugComponentForm>();
                form.SetupForm(dc, current, this);

                tp.examineText += dc.generic + " " + dc.strength + dc.unit + "  ";
            }
            
            // A new product with no components gets one blank "mg" component. AddNewDrugComponent
            // calls Populate again, which now sees one component and stops there.
            if (current.isNew && current.components.Count == 0) {
                AddNewDrugComponent();
            }
        }

        public void AddNewDrugComponent() {
            DrugComponent dc = ScriptableObject.CreateInstance<DrugComponent>();
            dc.unit = "mg";
            current.components.Add(dc);
            Populate(current);
        }
    }
}
