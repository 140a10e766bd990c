using EvleNor;
using UnityEngine;
using SydaNex;

namespace SydaNex
{
    /// <summary>
    /// Mentod used to populate an instance of the EditProductForm with a particular TakabaleProduct
    /// </summary>
    public class EditProductPopulator : MenuPopulator
    {
        //Prefab containing an instance of the EditProductForm.
        public GameObject editProductPrefab;

        //The product we are editing with this populator
        private TakeableProduct product;

        //wake us up
        private void Awake()
        {
            if (editProductPrefab == null)
            {
                Debug.LogError("EditProductPopulator::Awake::No editPRoductPrefab assigned in inspector.");
            }
        }
        /// <summary>
        /// Take a product and use it to setup a prefabbed EditProductForm.
        /// </summary>
        /// <param name="tp"></param>
        public void Populate(TakeableProduct tp)
        {
            // Clears the previous form and builds a fresh one, so its listeners do not pile up
            // between products.
            product = tp;
            ClearTransform(null);
            Transform prefab = Instantiate(editProductPrefab, transform, false).transform;

            EditProductForm form = prefab.GetComponent<EditProductForm>();
            if (form != null)
            {
                form.SetupForm(product);
            }
            else
            {
                Debug.LogError("EditProductPopulator::Populate::No EditProductForm found.");
            }
        }
    }
}
