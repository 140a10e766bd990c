/*
 * Edits one drug component of a product in place: its generic, strength and unit are written
 * straight onto the component as the fields change. Deleting removes the component from the
 * product and has the populator rebuild every form.
 */
using System.Collections.Generic;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace SydaNex
{
    /// <summary>
    /// Shows data about a product's DrugComponents (which one)
    /// </summary>
    public class DrugComponentForm : MonoBehaviour, IProductDatabasePopulator
    {
        public Button deleteButton; 
        public ProductSearchForm genericComponentSearchForm;
        public InputField strength;
        public Dropdown unit;

        protected DrugComponent current;

        public void SetupForm(DrugComponent dc, TakeableProduct tp, DrugComponentPopulator populator) {
            current = dc;

            genericComponentSearchForm.SetupForm(this);
            genericComponentSearchForm.SetSelectedGeneric(dc.generic);
            deleteButton.onClick.AddListener(delegate {
                tp.components.Remove(dc);
                populator.Populate(tp);
            });

            strength.text = dc.strength;
            strength.onValueChanged.AddListener(delegate(string s) { dc.strength = s; });

            unit.ClearOptions();
            unit.AddOptions(DrugForms.units);

            // A unit that is not in the shared list is appended as an extra option so it still
            // shows. If the list holds 10 units and the component's unit is missing, it goes in at
            // index 10 and that option is selected.
            int unitIndex = unit.options.FindIndex(x => x.text == current.unit);
            if (unitIndex == -1) { unit.options.Add(new Dropdown.OptionData(current.unit)); unitIndex = unit.options.Count - 1; }
            unit.value = unitIndex;

            unit.onValueChanged.AddListener(i => {
                current.unit = unit.options[i].text;
            });
            unit.RefreshShownValue();
        }

        public void SetSelectedATCCode(KeyValuePair<string, string> kvp) {
        }

        public void SetSelectedProduct(TakeableProduct tp) {
        }

        /// <summary>
        /// Called back by the search form once a generic is picked.
        /// </summary>
        public void SetSelectedGeneric(string generic) {
            current.generic = generic;
        }
    }
}
