/*
 * Binds one TakeableProduct to the editing widgets so that each change is written into the product
 * at once. The delete and submit buttons pass requests to the pharmacy web-server manager.
 * SetupForm must run before any widget is used, because the listeners and SetSelectedATCCode act
 * on the stored current product. For each widget, the code's earlier listeners are removed and the
 * value is shown before the new listener is added, so filling the form does not fire its own
 * listeners. The form also serves the ATC search form as its IProductDatabasePopulator, and acts
 * only on ATC code selections.
 */
using EvleNor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using SydaNex;

namespace SydaNex
{
    /// <summary>
    /// Managed an instance of the edit product database form, which allows the user to 
    /// edit a given product and its various properties.
    /// </summary>
    public class EditProductForm : MonoBehaviour, IProductDatabasePopulator
    {
        public InputField idInput;
        public InputField nameInput;
        public InputField packSizeInput;
        public Toggle canAdministerToggle;
        public ProductSearchForm ATCproductSearchForm;
        public Dropdown formDropdown;
        public Dropdown shelfDropdown;
        public DrugComponentPopulator drugComponentPopulator;
        public Button deleteButton;
        public Button submitButton;
        public InputField reasonInput;
        public Button addDrugComponentButton;
        /// <summary>
        /// This is the product every listener and SetSelectedATCCode write into; it is replaced on
        /// each SetupForm call.
        /// </summary>
        protected TakeableProduct current;

        public void SetSelectedATCCode(KeyValuePair<string, string> kvp)
        {
            current.ATCcode = kvp.Key;
        }

        public void SetSelectedProduct(TakeableProduct tp)
        {
        }

        public void SetSelectedGeneric(string s)
        {
        }

        /// <summary>
        /// Earlier delete and submit listeners are removed before new ones are added, so a reused
        /// form sends one request per click.
        /// </summary>
        public void SetupForm(TakeableProduct tp)
        {
            current = tp;
            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(() =>
            {
                // Deletion needs a non-empty reason. Otherwise a localized error is shown and
                // nothing is sent.
                if (reasonInput.text != "")
                {
                    PharmacyGlobals.pharmacyWebserverManager.SuggestProductDeleteRequest(current.id, reasonInput.text);
                }
                else
                {
                    Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/You must enter a reason"), "Error", false);
                }
            });
            submitButton.onClick.RemoveAllListeners();
            submitButton.onClick.AddListener(() =>
            {
                // isNew is set on products created by the add buttons, and these go as add
                // requests. All others go as update requests. Either way, whatever reason text is
                // present is sent, even if empty.
                if (current.isNew)
                {
                    PharmacyGlobals.pharmacyWebserverManager.SuggestProductAddRequest(reasonInput.text, current);
                }
                else
                {
                    PharmacyGlobals.pharmacyWebserverManager.SuggestProductUpdateRequest(reasonInput.text, current);
                }
            });

            ATCproductSearchForm.SetupForm(this);
            // The search form is shown the product's current code, paired with the definition
            // ATCCode gives for it.
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(tp.ATCcode, ATCCode.GetDefinition(tp.ATCcode));
            ATCproductSearchForm.SetSelectedATCCode(kvp);
            //Set up id input field

            idInput.onValueChanged.RemoveAllListeners();
            idInput.text = tp.id;
            idInput.readOnly = true;
            // Any typing into the id field is undone by resetting the text to the product's id.
            idInput.onValueChanged.AddListener((s) =>
            {
                idInput.text = current.id;
            });//Force readonly

            nameInput.onValueChanged.RemoveAllListeners();
            nameInput.text = tp.productName;
            nameInput.onValueChanged.AddListener((s) =>
            {
                current.productName = s;
                // The display name is rebuilt from both fields. For example, name "Tablets" and
                // pack size "30" give "Tablets [30]". The pack size listener below does the same.
                current.objectName = current.productName + " [" + current.packSize + "]";
            });

            packSizeInput.onValueChanged.RemoveAllListeners();
            packSizeInput.text = tp.packSize;
            packSizeInput.onValueChanged.AddListener((s) =>
            {
                current.packSize = s;
                current.objectName = current.productName + " [" + current.packSize + "]";
            });

            canAdministerToggle.onValueChanged.RemoveAllListeners();
            canAdministerToggle.isOn = tp.canAdminister;
            canAdministerToggle.onValueChanged.AddListener((b) =>
            {
                current.canAdminister = b;
            });

            formDropdown.ClearOptions(); //Remove all previous entries.
            // The options are refilled by DrugForms, and the dropdown it returns is the one used
            // from here on.
            formDropdown = DrugForms.CreateDrugFormsDropdown(formDropdown);

            formDropdown.onValueChanged.RemoveAllListeners();

            // The shown option is the first one whose text equals the product's form.
            formDropdown.value = formDropdown.options.FindIndex(x => x.text == tp.form);
            formDropdown.onValueChanged.AddListener((i) =>
            {
                current.form = formDropdown.options[i].text;
            });
            formDropdown.RefreshShownValue();

            shelfDropdown.ClearOptions();
            //Generate the shelf options
            List<string> shelfOptions = new List<string>();
            //Find all the shelves
            InteractiveInventory[] shelves = GameObject.FindObjectsOfType<InteractiveInventory>();
            // Each shelf option is an inventory's GameObject name and its objectName joined by a
            // colon. The list is then sorted alphabetically.
            foreach(InteractiveInventory shelf in shelves)
            {
                shelfOptions.Add(shelf.gameObject.name + ":" + shelf.objectName);
            }
            shelfOptions.Sort();

            shelfDropdown.AddOptions(shelfOptions);

            shelfDropdown.onValueChanged.RemoveAllListeners();

            // The product's shelf is stored as an index into this sorted list, so which shelf it
            // names depends on the inventories found in the open scene.
            shelfDropdown.value = tp.shelf;
            shelfDropdown.onValueChanged.AddListener((i) =>
            {
                current.shelf = i;
            });
            shelfDropdown.RefreshShownValue();


            addDrugComponentButton.onClick.RemoveAllListeners();
            addDrugComponentButton.onClick.AddListener(() =>
            {
                drugComponentPopulator.AddNewDrugComponent();
            });

            // The drug components are rebuilt for this product. The add button above appends new
            // components through the same populator.
            drugComponentPopulator.Populate(current);

            //Set up reason
            reasonInput.onValueChanged.RemoveAllListeners();
            reasonInput.text = current.reason;
            reasonInput.onValueChanged.AddListener((s) =>
            {
                current.reason = s;
            });
        }
    }
}
