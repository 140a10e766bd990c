using UnityEngine;
using EvleNor;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SydaNex
{
    // used by EditStringEncapsulatedHistoryPopulator
    public class EditStringEncapsulatorForm : MonoBehaviour
    {
        public InputField medicineInput;
        public InputField dependency;
        public Button deleteButton;

        /// <summary>
        /// Rebuilds all listeners each time so a reused row never writes into an item it showed
        /// before.
        /// </summary>
        public void SetupForm(StringEncapsulator item, HospitalPatientNPC npc, bool canEdit, List<StringEncapsulator> listToEdit)
        {
            deleteButton.onClick.RemoveAllListeners();
            medicineInput.onValueChanged.RemoveAllListeners();

            // set the text of these fields to what they hold; they can only be edited
            // via the PatientChartMenu
            medicineInput.text = item.s;
            medicineInput.interactable = canEdit;

            // only editable if in PatientChartMenu, not in any dialog
            if (!canEdit && dependency != null)
            {
                dependency.gameObject.SetActive(false);
            }

            if (dependency != null)
            {
                dependency.onValueChanged.RemoveAllListeners();
                // An item with no dependency shows an empty field.
                if (item.dependency == null)
                {
                    dependency.text = "";
                }
                else
                {
                    dependency.text = item.dependency.original;
                }
                dependency.interactable = canEdit;
                if (canEdit)
                {
                    // An item without a dependency gets an empty one before the text is stored.
                    dependency.onValueChanged.AddListener(delegate (string s)
                    {
                        if (item.dependency == null) item.dependency = ScriptableObject.CreateInstance<Expression>();
                        item.dependency.original = s;
                    });
                }
            }

            // The delete handler removes the item from the list that was shown, then destroys this
            // row.
            deleteButton.onClick.AddListener(delegate () {
                listToEdit.Remove(item);
                Destroy(gameObject);
            });
            deleteButton.gameObject.SetActive(canEdit);

            // save the data if it can be edited
            if (canEdit)
            {
                medicineInput.onValueChanged.AddListener(delegate (string s) {
                    // save the text to medicineItem
                    item.s = s;
                });
            }
        }
    }
}
