/*
 * Lays out search results as buttons spread over column objects under this transform, and stops
 * once maxResults entries have been drawn. ClearTransform must run before any Populate call,
 * because it resets the count and creates the first column that results go into. The three
 * Populate overloads handle products, ATC code pairs and generic names. Each entry gets an info
 * text that its info button shows and hides, and a button that reports the choice back to the
 * requesting IProductDatabasePopulator. The drawn count carries over between Populate calls until
 * the next clear, so mixed result types share one limit.
 */
using System.Collections.Generic;
using UnityEngine;
using EvleNor;
using UnityEngine.UI;
using SydaNex;

namespace SydaNex
{
    public class ProductSearchResultsPopulator : MenuPopulator
    {
        //Public things
        public GameObject productResultPrefab;
        /// <summary>
        /// This prefab is also used for generic name results, not only for ATC codes.
        /// </summary>
        public GameObject ATCResultPrefab;

        public GameObject searchResultColumnPrefab;

        /// <summary>
        /// This is the cap on entries drawn since the last clear.
        /// </summary>
        public int maxResults = 9;
        /// <summary>
        /// A new column starts each time the drawn count is a multiple of this value. It must be
        /// above zero, because UpdateDrawnCount takes the count modulo it.
        /// </summary>
        public int columns = 1;

        public int drawnCount = 0;

        //Private things
        protected Transform currentColumnTransform;

        /// <summary>
        /// Besides clearing, this resets the count and adds the first empty column that Populate
        /// writes into.
        /// </summary>
        public void ClearTransform()
        {
            ClearTransform(null);
            drawnCount = 0;
            //Add another blank column in
            currentColumnTransform = Instantiate(searchResultColumnPrefab, transform, false).transform;
        }

        //run for TakeableProduct
        public void Populate(List<TakeableProduct> results, IProductDatabasePopulator requesting)
        {
            foreach (TakeableProduct result in results)
            {
                GameObject prefab = Instantiate(productResultPrefab, currentColumnTransform, false);
                prefab.name = "Product Search Result " + result.id;
                Button b = prefab.GetComponentInChildren<Button>();
                Text text = prefab.GetComponentInChildren<Text>();
                // Each result prefab must have children at these paths, because Transform.Find
                // returns null when a path is missing.
                Transform infoButtonTransform = prefab.transform.Find("VerticalLayout/InfoButtonContents");
                Button infoButton = prefab.transform.Find("InfoButton").GetComponent<Button>();
                Text infoButtonText = infoButtonTransform.GetComponentInChildren<Text>();
                infoButtonText.text = result.examineText;

                text.text = result.objectName;

                infoButton.onClick.AddListener(() => {
                    infoButtonText.gameObject.SetActive(!infoButtonText.gameObject.activeSelf);
                });
                // The info text starts hidden, and each click of the info button flips it.
                infoButtonText.gameObject.SetActive(false);

                b.onClick.AddListener(() => {
                    requesting.SetSelectedProduct(result);
                });

                // Once the cap is reached, the loop stops and the remaining results are not drawn.
                if (!UpdateDrawnCount())
                {
                    break;
                }
            }
        }
        public void Populate(List<KeyValuePair<string, string>> results, IProductDatabasePopulator form)
        {
            foreach (KeyValuePair<string, string> result in results)
            {
                GameObject prefab = Instantiate(ATCResultPrefab, currentColumnTransform, false);
                prefab.name = "ATC Search Result " + result.Value;
                Button b = prefab.GetComponentInChildren<Button>();
                Text text = prefab.GetComponentInChildren<Text>();
                Transform infoButtonTransform = prefab.transform.Find("VerticalLayout/InfoButtonContents");
                Text infoButtonText = infoButtonTransform.GetComponentInChildren<Text>();

                Button infoButton = prefab.transform.Find("InfoButton").GetComponent<Button>();
                infoButton.onClick.AddListener(() => {
                    infoButtonText.gameObject.SetActive(!infoButtonText.gameObject.activeSelf);
                });
                infoButtonText.gameObject.SetActive(false);
                // A value "X" with key "Y" is shown as "X [Y]".
                text.text = result.Value + " [" + result.Key + "]";

                // The info text for an ATC result comes from ATCCode.GetDescription, looked up by
                // the code key.
                string desc = ATCCode.GetDescription(result.Key);
                infoButtonText.text = desc;

                b.onClick.AddListener(() => {
                    form.SetSelectedATCCode(result);
                });
                if (!UpdateDrawnCount())
                {
                    break;
                }
            }
        }

        //Run for generics
        public void Populate(List<string> results, IProductDatabasePopulator form)
        {
            foreach (string result in results)
            {
                // Generic names reuse the ATC result prefab but get a fixed info text.
                GameObject prefab = Instantiate(ATCResultPrefab, currentColumnTransform, false);
                prefab.name = "Generic Search Result " + result;
                Button b = prefab.GetComponentInChildren<Button>();
                Text text = prefab.GetComponentInChildren<Text>();
                Transform infoButtonTransform = prefab.transform.Find("VerticalLayout/InfoButtonContents");
                Button infoButton = prefab.transform.Find("InfoButton").GetComponent<Button>();
                Text infoButtonText = infoButtonTransform.GetComponentInChildren<Text>();

                infoButton.onClick.AddListener(() => {
                    infoButtonText.gameObject.SetActive(!infoButtonText.gameObject.activeSelf);
                });
                infoButtonText.gameObject.SetActive(false);
                text.text = result;
                infoButtonText.text = "Generic ingredient";

                b.onClick.AddListener(() => {
                    form.SetSelectedGeneric(result);
                });
                if (!UpdateDrawnCount())
                {
                    break;
                }
            }
        }
        /// <summary>
        /// In edit mode only, this adds a fresh column holding a button that creates a blank
        /// product and opens it for editing.
        /// </summary>
        public void AddMissingProductButton()
        {
            if (Scenario.editMode)
            {
                currentColumnTransform = Instantiate(searchResultColumnPrefab, transform, false).transform;
                // The button prefab is loaded by name from a Resources folder each time this runs.
                GameObject prefab = Instantiate(Resources.Load<GameObject>("Add New Product Button"), currentColumnTransform, false);
                Button b = prefab.GetComponent<Button>();
                
                b.onClick.AddListener(() =>
                {
                    TakeableProduct tp = ProductDatabaseManager.databaseGameObject.AddComponent<TakeableProduct>();
                    tp.isNew = true;
                    tp.id = "0";
                    // A new product starts with a default score of -3 and a fixed rationale.
                    tp.defaultScore = ScriptableObject.CreateInstance<Score>();
                    tp.defaultScore.rationale = "Wrong product supplied.";
                    tp.defaultScore.score = -3;
                    // This finds the lowest unused numeric id. For example, with "0" and "1"
                    // taken, the loop tries "0" again, then "1", and settles on "2".
                    int i = 0;
                    while (PharmacyGlobals.productDatabase.AllProducts.ContainsKey(tp.id))
                    {
                        tp.id = i.ToString();
                        i++;
                    }
                    PharmacyGlobals.productDatabase.AllProducts.Add(tp.id, tp);
                    // The EditProductMenu must sit on Globals.MenuGameObject. It opens as a
                    // submenu of any currently open menu, or on its own when no menu is open.
                    EditProductMenu epm = Globals.MenuGameObject.GetComponent<EditProductMenu>();
                    epm.product = tp;
                    if (Menu.currentlyOpen)
                        Menu.currentlyOpen.openSubMenu(epm);
                    else
                        epm.open();
                });
            }
        }
        /// <summary>
        /// Counts one drawn entry and reports whether drawing may continue. With maxResults 9 and
        /// columns 3, new columns start after the 3rd and 6th entries, and the 9th returns false,
        /// giving three columns of three. The cap check comes before the column check, so reaching
        /// the cap never adds an empty trailing column.
        /// </summary>
        public bool UpdateDrawnCount()
        {
            drawnCount++;
            if (drawnCount >= maxResults)
            {
                return false;
            }
            else if (drawnCount % columns == 0)
            {
                currentColumnTransform = Instantiate(searchResultColumnPrefab, transform, false).transform;
            }
            return true;
        }
    }
}
