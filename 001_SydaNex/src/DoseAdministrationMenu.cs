/*
 * Stores the patient and product chosen elsewhere and passes both to the dose administration form
 * each time the menu opens. SetPatient and SetSelectedProduct therefore have to run before open,
 * and Reset clears both values for the next use.
 */
using UnityEngine;
using EvleNor;

namespace SydaNex { 
    public class DoseAdministrationMenu : Menu
    {
        PharmacyPatientNPC selectedPatient;
        public TakeableProduct selectedProduct;

        public DoseAdministrationForm doseAdministrationForm;

        protected override void Awake()
        {
            base.Awake();
            if(doseAdministrationForm == null)
            {
                Debug.LogError("DoseAdministrationMenu::Awake::No doseAdministrationForm set in inspector.");
            }
        }

        public override void open(bool playSound = true)
        {
            // The form is set up from whatever is stored at this moment, which is null for
            // anything not selected since construction or since Reset.
            doseAdministrationForm.SetupForm(selectedProduct, selectedPatient, this);
            base.open(playSound);
        }

        public void SetPatient(PharmacyPatientNPC npc)
        {
            selectedPatient = npc;
        }

        public void SetSelectedProduct(TakeableProduct tp)
        {
            Debug.Log("DispensingComputerMenu::SetSelectedProduct::Selected product with form " + tp.form);
            selectedProduct = tp;
        }

        public void Reset()
        {
            selectedPatient = null;
            selectedProduct = null;
        }
    }
}
