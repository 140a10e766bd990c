/*
 * Binds one Prescription to a row of UI fields so that editing writes back into it. SetupForm
 * stores the prescription and wires the delete button, the region dropdown, the product search and
 * the text inputs, each of which copies its text into the matching field when editing ends. The
 * product search form calls back through IProductDatabasePopulator: SetSelectedProduct updates the
 * product and the heading, while ATC code and generic selections are ignored.
 */
using EvleNor;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SydaNex
{
    // NB: this form will have its SetupForm Called from multiple places,
    // with differing NPCs, make sure that the listeners on the text boxes
    // are removed both on the populating and reactivation of the form
    // otherwise there will be strange behaviour
    // ie call RemoveAllListeners before setting up the form
    public class PrescriptionForm : MonoBehaviour, IProductDatabasePopulator
    {
        // Delete button
        public Button deleteButton;
        // PrescriptionID #] Product [productName]
        public Text headingId;

        /// <summary>
        /// Its options are RegionSettingsMenu.regions in order, so an option index is also an index
        /// into that list.
        /// </summary>
        public Dropdown regionDropdown;

        // Usage directions
        public InputField usageDirectionsInput;
        // days since issued
        public InputField daysSinceIssuedInput;
        // quantity
        public InputField quantityInput;
        // repeats
        public InputField repeatsInput;
        // patient name
        public InputField patientNameInput;
        // patient noInput
        public InputField patientNoInput;
        // patient address 1
        public InputField patientAddress1Input;
        // patient address 2
        public InputField patientAddress2Input;
        // prescriber name
        public InputField prescriberNameInput;
        // prescriber no
        public InputField prescriberNoInput;
        // prescriber address 1
        public InputField prescriberAddress1Input;
        // prescriber address 2
        public InputField prescriberAddress2Input;
        // shuffle order up
        public Button moveUpButton;
        // shuffle order down
        public Button moveDownButton;

        // product selection
        public ProductSearchForm productSearchForm;

        // Private, keep track of what's being set
        protected Prescription current;

        /// <summary>
        /// npc is used only by the delete handler, which removes p from npc.prescriptions and
        /// destroys this row.
        /// </summary>
        public void SetupForm(Prescription p, PharmacyPatientNPC npc)
        {
            // Stored before the product search form is set up, because its callback
            // SetSelectedProduct changes current.
            current = p;

            // Remove the prescription on a delete click
            deleteButton.onClick.AddListener(
                delegate ()
                {
                    npc.prescriptions.Remove(p);
                    Destroy(gameObject);
                }
            );

            SetHeading(p);

            // set the text boxes
            regionDropdown.ClearOptions();
            regionDropdown.AddOptions(RegionSettingsMenu.regions);
            // Cleared before adding, so repeated SetupForm calls leave a single region handler,
            // bound to the newest prescription.
            regionDropdown.onValueChanged.RemoveAllListeners();
            regionDropdown.onValueChanged.AddListener(delegate(int i)
            {
                p.prescription_class = RegionSettingsMenu.regions[i];
                Debug.Log("PrescriptionForm::SetupForm::Set prescription_class to " + RegionSettingsMenu.regions[i]);
            });

            // An empty class selects the option matching the scenario manifest region; otherwise
            // the option matching the prescription's own class is selected.
            if (string.IsNullOrEmpty(p.prescription_class))
            {
                regionDropdown.value = regionDropdown.options.FindIndex((x) => x.text == Globals.scenario.scenarioManifestItem.region); 
            }
            else
            {
                regionDropdown.value = regionDropdown.options.FindIndex((x) => x.text == p.prescription_class);
            }

            // The form registers this object as the receiver of picks, then SetSelectedProduct
            // shows the current product.
            productSearchForm.SetupForm(this);
            productSearchForm.SetSelectedProduct(p.product);

            // usage directions
            usageDirectionsInput.text = p.directions;
            // Directions are stored only when editing ends, not on every keystroke; the same holds
            // for every text field below.
            usageDirectionsInput.onEndEdit.AddListener(delegate(string s)
            {
                p.directions = s;
            });

            // Days Since Issued
            daysSinceIssuedInput.text = p.days_since_script_issued.ToString();
            daysSinceIssuedInput.onEndEdit.AddListener(delegate(string s)
            {
                int temp;
                // -1 doubles as the failure marker. For example, "12" stores 12, while "abc" fails
                // parsing and "-1" matches the marker; both put the stored value back in the box.
                if (!int.TryParse(s, out temp)) temp = -1;
                if(temp != -1)
                {
                    p.days_since_script_issued = temp;
                }
                else
                {
                    // Restores the last accepted value, so the box never shows text the
                    // prescription does not hold.
                    daysSinceIssuedInput.text = p.days_since_script_issued.ToString();
                }
            });

            // Quantity
            quantityInput.text = p.quantity.ToString();
            quantityInput.onEndEdit.AddListener(delegate (string s)
            {
                int temp;
                // Same rule as days since issued: an unparsable entry or -1 reverts the box to the
                // stored quantity.
                if (!int.TryParse(s, out temp)) temp = -1;
                if (temp != -1)
                {
                    p.quantity = temp;
                }
                else
                {
                    quantityInput.text = p.quantity.ToString();
                }
            });

            // Repeats
            repeatsInput.text = p.repeats.ToString();
            repeatsInput.onEndEdit.AddListener(delegate (string s)
            {
                int temp;
                // Same rule again for repeats.
                if (!int.TryParse(s, out temp)) temp = -1;
                if (temp != -1)
                {
                    p.repeats = temp;
                }
                else
                {
                    repeatsInput.text = p.repeats.ToString();
                }
            });

            // Patient Name
            patientNameInput.text = p.patient_name;
            patientNameInput.onEndEdit.AddListener(delegate (string s)
            {
                p.patient_name = s;
            });

            // patient address
            patientAddress1Input.text = p.patient_address1;
            patientAddress1Input.onEndEdit.AddListener(delegate (string s)
            {
                p.patient_address1 = s;
            });

            // patient address2
            patientAddress2Input.text = p.patient_address2;
            patientAddress2Input.onEndEdit.AddListener(delegate (string s)
            {
                p.patient_address2 = s;
            });

            // patient ID
            patientNoInput.text = p.patient_medicare;
            // The patient number box reads and writes patient_medicare.
            patientNoInput.onEndEdit.AddListener(delegate (string s)
            {
                p.patient_medicare = s;
            });

            // prescriber name
            prescriberNameInput.text = p.prescriber;
            prescriberNameInput.onEndEdit.AddListener(delegate (string s)
            {
                p.prescriber = s;
            });

            // prescriber id
            prescriberNoInput.text = p.prescriber_no;
            prescriberNoInput.onEndEdit.AddListener(delegate (string s)
            {
                p.prescriber_no = s;
            });

            // prescriber address 1
            prescriberAddress1Input.text = p.address1;
            // address1 and address2 hold the prescriber's address; the patient's address is stored
            // in patient_address1 and patient_address2.
            prescriberAddress1Input.onEndEdit.AddListener(delegate (string s)
            {
                p.address1 = s;
            });

            // prescriber address 2
            prescriberAddress2Input.text = p.address2;
            prescriberAddress2Input.onEndEdit.AddListener(delegate (string s)
            {
                p.address2 = s;
            });
        }

        /// <summary>
        /// The id appears only once a product is set; a prescription without a product shows "New
        /// Prescription".
        /// </summary>
        protected void SetHeading(Prescription p)
        {
            if (p.product != null)
            {
                headingId.text = "PrescriptionID: [" + p.id.ToString() + "] Product: [" + p.product.objectName + "]";
            } else
            {
                headingId.text = "New Prescription";
            }
        }

        /// <summary>
        /// Called by the product search form; it relies on current having been set by SetupForm.
        /// </summary>
        public void SetSelectedProduct(TakeableProduct tp)
        {
            current.product = tp;
            SetHeading(current);
        }

        /// <summary>
        /// ATC code selections from the search form have no effect on this form.
        /// </summary>
        public void SetSelectedATCCode(KeyValuePair<string, string> kvp)
        {
            return;
        }

        /// <summary>
        /// Generic name selections are likewise ignored.
        /// </summary>
        public void SetSelectedGeneric(string s)
        {
            return;
        }
    }
}
