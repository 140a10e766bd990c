using System.Collections;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;

namespace SydaNex
{
    /// <summary>
    /// Builds one edit row for each dose administration of a provision.
    /// </summary>
    public class EditDoseAdministrationPopulator : MenuPopulator
    {
        public GameObject formPrefab;

        private TakeableProduct current;
        /// <summary>
        /// This one basically completely wipes all manual changes (next time you enter this menu)
        /// </summary>
        /// <param name="pp"></param>
        public void Populate(ProductProvision pp, TakeableProduct selectedProduct = null) {

            //So looks wrong to me, but we've decided on manual enrty/input of products - so we need to empty it first, and populate it afterwards.
            ClearTransform();

            foreach (System.Collections.DictionaryEntry kvp in pp.doseAdministration)
            {
                GameObject prefab = Instantiate(formPrefab, transform);
                EditDoseAdministrationForm das = prefab.GetComponent<EditDoseAdministrationForm>();
                // selectedProduct defaults to null, but SetupForm reads its form, so callers must
                // pass a product.
                das.SetupForm(pp, kvp, selectedProduct);
            }
        }
    }
}
