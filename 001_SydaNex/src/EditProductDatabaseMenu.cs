using EvleNor;
using System.Collections.Generic;
using UnityEngine;
using SydaNex;

namespace SydaNex
{
    /// <summary>
    /// Handles managing the Product Database in edit scenario mode.
    /// </summary>
    public class EditProductDatabaseMenu : Menu, IProductDatabasePopulator
    {
        public EditProductMenu editProductMenu;
        
        public ProductSearchForm productSearchForm;
        
        /// <summary>
        /// Falls back to searching the canvas when no form is assigned; if none is found, setup is
        /// skipped and only an error is logged.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (productSearchForm == null)
            {
                productSearchForm = canvasUI.GetComponentInChildren<ProductSearchForm>();
            }
            if (productSearchForm == null)
            {
                Debug.LogError("EditProductDatabaseMenu::Awake::Could not find Product Search Form!");
                return;
            }
            productSearchForm.SetupForm(this);
        }

        public override void open(bool playSound = true)
        {
            base.open(playSound); //Open the menu.

            //If we haven't yet initialized the database.
            if (!PharmacyGlobals.productDatabase.ready)
            {
                PharmacyGlobals.productDatabaseManager.Initialize("au");//Initialize with default ruleset.
            }
        }
        
        public void SetSelectedProduct(TakeableProduct tp)
        {
            //Set the child menu to the specific product and open the child menu.
            editProductMenu.product = tp;
            openSubMenu(editProductMenu);
        }
        
        public void SetSelectedATCCode(KeyValuePair<string, string> kvp)
        {
        }

        public void SetSelectedGeneric(string s)
        {
        }

        /// <summary>
        /// Finds a free id the same way as the add button in the search results: try "0", then "0",
        /// "1" and so on until an unused key is found.
        /// </summary>
        public void AddNewProduct()
        {
            TakeableProduct znewProduct = ProductDatabaseManager.databaseGameObject.AddComponent<TakeableProduct>();
            znewProduct.id = "0";
            znewProduct.isNew = true; //Need to toggle this  on or he file might not save (but may not load yet)
            //Find an unused id
            int i = 0;
            while (PharmacyGlobals.productDatabase.AllProducts.ContainsKey(znewProduct.id))
            {
                znewProduct.id = i.ToString();
                i++;
            }

            PharmacyGlobals.productDatabase.AllProducts.Add(znewProduct.id, znewProduct);
            editProductMenu.product = znewProduct;
            openSubMenu(editProductMenu);
        }
    }
}
