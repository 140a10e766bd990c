/*
 * Clears this object's children and builds one DirectionsForm under it per entry of
 * pp.instructions, passing each form the provision, its label and score pair, and the optional
 * selected product (null when omitted).
 */
using System.Collections.Generic;
using UnityEngine;
using EvleNor;

namespace SydaNex {
    public class DirectionsPopulator : MenuPopulator
    {
        public GameObject directionsFormPrefab;

        public void Populate(ProductProvision pp, TakeableProduct selectedProduct = null)
        {
            ClearTransform();

            foreach(KeyValuePair<InstructionsLabel, Score> item in pp.instructions) {
                GameObject go = Instantiate(directionsFormPrefab, transform, false);
                DirectionsForm df = go.GetComponent<DirectionsForm>();
                df.SetupForm(pp, item, selectedProduct);
            }
            
        }
    }
}
