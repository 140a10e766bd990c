/*
 * Edits one dose administration entry of a product provision. Each field's listener writes
 * straight onto the DoseAdministration held as the entry's value, so no save step is needed.
 * Delete removes the entry by key and destroys the form. When one form is dragged onto another,
 * MoveTo reorders the entries in the provision's ordered collection and moves the form to match in
 * the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{
    public class EditDoseAdministrationForm : MonoBehaviour, IDraggableFormItem
    {
        public Button deleteButton;
        public Text headingText;
        public Dropdown routeDropdown;
        public InputField minDoseInput;
        public InputField maxDoseInput;
        public Text doseFormText;
        public InputField scoreInput;
        public InputField reasonInput;
        public Button editResponsesButton;

        /// <summary>
        /// The provision and the entry this form shows. MoveTo uses both to find this form's
        /// position.
        /// </summary>
        protected ProductProvision currentProductProvision;
        protected System.Collections.DictionaryEntry currentDictionaryEntry;
        protected EditResponsesMenu editResponsesMenu;

        /// <summary>
        /// The responses menu is looked up once and reused by every click of the edit responses
        /// button.
        /// </summary>
        private void Awake()
        {
            editResponsesMenu = Globals.MenuGameObject.GetComponent<EditResponsesMenu>();
        }

        public void SetupForm(ProductProvision pp, System.Collections.DictionaryEntry kvp, TakeableProduct p)
        {
            currentProductProvision = pp;
            currentDictionaryEntry = kvp;
            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(delegate {
                // The entry's key is the one it was stored under; MoveTo puts it back under the
                // same key.
                pp.doseAdministration.Remove(kvp.Key);
                Destroy(this.gameObject);
            });

            // The heading shows the entry's ToString at setup and is not refreshed as the fields
            // change.
            headingText.text = kvp.Value.ToString();
            DoseAdministration da = (DoseAdministration)kvp.Value;
            if (da == null)
            {
                Debug.LogError("EditDoseAdministrationForm::SetupForm::DoseAdministration was null, this shouldn't happen.");
                return;
            }

            routeDropdown.onValueChanged.RemoveAllListeners();
            routeDropdown.value = da.route;
            routeDropdown.onValueChanged.AddListener(delegate {
                da.route = routeDropdown.value;
            });

            minDoseInput.onValueChanged.RemoveAllListeners();
            minDoseInput.text = da.minDose.ToString();
            // Keeps minDose at or below maxDose. Typing 5 while maxDose is 2 raises maxDose to 5
            // as well, though the max field still shows 2.
            minDoseInput.onValueChanged.AddListener(
                delegate (string s) {
                    float val;
                    bool success = FormValidation.ValidateAsFloat(s, out val, float.MinValue, float.MaxValue);
                    if (success) {
                        da.minDose = val;
                        if (da.maxDose < val) {
                            da.maxDose = val;
                        }
                    }
                });

            maxDoseInput.onValueChanged.RemoveAllListeners();
            maxDoseInput.text = da.maxDose.ToString();
            maxDoseInput.onValueChanged.AddListener(
                delegate (string s) {
                    float val;
                    bool success = FormValidation.ValidateAsFloat(s, out val, float.MinValue, float.MaxValue);
                    if (success) {
                        da.maxDose = val;
                        if (da.minDose > val) {
                            da.minDose = val;
                        }

                        // The noun switches to plural only while maxDose exceeds 1. Lowering it to
                        // 1 or below leaves the last noun shown.
                        if (da.maxDose > 1) {
                            doseFormText.text = DrugForms.GetNoun(p.form, da.maxDose > 1);
                        }
                    }
                });

            doseFormText.text = DrugForms.GetNoun(p.form, da.maxDose > 1);

            scoreInput.onValueChanged.RemoveAllListeners();
            scoreInput.text = da.score.score.ToString();
            scoreInput.onValueChanged.AddListener(
                delegate (string s) {
                    float val;
                    // A lone minus sign or an empty field is skipped while typing. Other values
                    // are rounded, so 2.6 becomes a score of 3.
                    if (s != "-" && s != "") {
                        bool success = FormValidation.ValidateAsFloat(s, out val, float.MinValue, float.MaxValue);
                        if (success) {
                            da.score.score = Mathf.RoundToInt(val);
                        }
                    }
                });

            reasonInput.onValueChanged.RemoveAllListeners();
            reasonInput.text = da.score.rationale;
            reasonInput.onValueChanged.AddListener(
                delegate (string s) {
                    da.score.rationale = s;
                });

            editResponsesButton.onClick.RemoveAllListeners();
            editResponsesButton.onClick.AddListener(delegate {
                // The menu gets the entry's own response list, so edits made there change this
                // dose administration directly.
                editResponsesMenu.SetResponses(da.responses);
                Menu.currentlyOpen.openSubMenu(editResponsesMenu);
            });
        }

        /// <summary>
        /// Take entries A, B, C. Dragging A (index 0) onto C (index 2) removes A, which leaves B,
        /// C, then inserts A at index 2, giving B, C, A. Dragging C onto A gives C, A, B. The
        /// sibling index is set to the same position so the shown order matches.
        /// </summary>
        public void MoveTo(IDraggableFormItem f)
        {
            int a = -1;
            int b = -1;

            EditDoseAdministrationForm edaf = f as EditDoseAdministrationForm;

            int idx = 0;
            foreach (System.Collections.DictionaryEntry kvp in currentProductProvision.doseAdministration)
            {
                // DictionaryEntry is a struct, so Equals compares its key and value rather than a
                // reference.
                if (kvp.Equals(currentDictionaryEntry))
                {
                    a = idx;
                }
                if (kvp.Equals(edaf.currentDictionaryEntry))
                {
                    b = idx;
                }
                idx++;
            }

            // Nothing moves when the target entry is not found in the collection.
            if (b > -1)
            {
                currentProductProvision.doseAdministration.RemoveAt(a);
                currentProductProvision.doseAdministration.Insert(b, currentDictionaryEntry.Key, currentDictionaryEntry.Value);
                transform.SetSiblingIndex(b);
            }
        }
    }
}
