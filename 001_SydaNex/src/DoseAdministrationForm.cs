using System.Collections.Generic;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace SydaNex
{
    /// <summary>
    /// The trainee-facing form for giving the chosen product to a patient.
    /// </summary>
    public class DoseAdministrationForm : MonoBehaviour
    {
        public Dropdown routeAdminDropdown;
        public InputField doseInput;
        public Text formText;
        public Button administerButton;

        protected TakeableProduct product;
        protected Conversationalist npc;

        public void SetupForm(TakeableProduct tp, Conversationalist npc, Menu requestingMenu)
        {
            product = tp;
            this.npc = npc;

            if (formText != null)
                formText.text = DrugForms.GetNoun(product.form);

            // Listeners are removed first because the form is reused, and old delegates would
            // otherwise still change an earlier product.
            routeAdminDropdown.onValueChanged.RemoveAllListeners();
            // The current dropdown value is copied now, because onValueChanged fires only when the
            // value changes.
            product.administeringRoute = routeAdminDropdown.value;
            routeAdminDropdown.onValueChanged.AddListener(delegate (int i)
            {
                product.administeringRoute = i;
            });
			
            doseInput.onValueChanged.RemoveAllListeners();
            // The text is cleared after the listeners are removed, so the clearing does not
            // disable the button through a stale listener.
            doseInput.text = "";
            doseInput.onValueChanged.AddListener(
                delegate(string s)
                {
                    float val;
                    bool success = FormValidation.ValidateAsFloat(s, out val, float.MinValue, float.MaxValue);
                    if (success)
                    {
                        product.administeringDose = val;
                        if (formText != null)
                            formText.text = DrugForms.GetNoun(product.form, val > 1f);
                        administerButton.interactable = true;
                    }
                    else
                    {
                        administerButton.interactable = false;
                    }
                });

            //Hacky - needed because unity will lose track of which button exactly was pressed to open the DoseAdministrationMenu
            //  if eventsystem is not aware of a pointer stil over the factorMenuButton.
            Globals.scenarioManager.StartCoroutine(FocusDoseField());

            administerButton.onClick.RemoveAllListeners();
            // The button stays disabled until a value passes the float validation.
            administerButton.interactable = false;
            administerButton.onClick.AddListener(
                delegate()
                {
                    // Zero and negative values pass the validation but are refused here.
                    if (product.administeringDose > 0)
                    {
                        product.AdministerTo(npc);
                        requestingMenu.openLastMenu();
                    }
                    else
                    {
                        doseInput.placeholder.GetComponent<Text>().text = "invalid dose";
                    }
                }
            );
        }

        /// <summary>
        /// Wait for the DoseAdministrationMenu to load, then focus on the input field so the user doesn't have to click it
        /// </summary>
        protected IEnumerator FocusDoseField()
        {
            //wait for the next frame as the element is inactive
            yield return new WaitForEndOfFrame();

            //wait for the next ui update as the EventSystem isn't aware of the field
            yield return new WaitForEndOfFrame();

            doseInput.ActivateInputField();
            doseInput.Select();
        }
    }
}
