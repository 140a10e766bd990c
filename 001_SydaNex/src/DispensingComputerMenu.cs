/*
 * Drives the dispensing computer screen: the player picks a patient and a product, the
 * instructions label form turns entered directions into label text, and FetchProduct writes that
 * text and the patient's name onto the selected product before sending the robot to fetch it. The
 * menu holds the selected patient and product between these calls, and Reset clears both. Awake
 * connects the two forms to this menu. Both Awake and open look up a robot in the scene when none
 * is assigned, because FetchProduct needs one.
 */
using System.Collections.Generic;
using UnityEngine;
using EvleNor.Helpers;
using UnityEngine.UI;
using System.Linq;
using I2.Loc;

using SydaNex.Helpers;

namespace SydaNex
{
    public class DispensingComputerMenu : EvleNor.Menu, IProductDatabasePopulator
    {
        /// <summary>
        /// Null until SetPatient is called; FetchProduct then labels the product with a localized
        /// "no patient" text instead of a name.
        /// </summary>
        private PharmacyPatientNPC selectedPatient;
        public TakeableProduct selectedProduct;
        
        public DispensingRobot robot;
        public string robotDispensaryWaypointName;
        public Transform robotDispensaryDropOffPoint;

        public DispensingHistoryPopulator dispensingHistoryPopulator;
        public PatientHistoryPopulator patientHistoryPopulator;
        public ProductSearchForm productSearchForm;
        public InstructionsLabelForm instructionsLabelForm;
        public Button fetchAndLabelButton;

        protected override void Awake()
        {
            base.Awake();

            if (this.robot == null) {
                // Falls back to the first DispensingRobot found in the scene when the inspector
                // leaves it empty.
                this.robot = GameObject.FindObjectOfType<DispensingRobot>();
            }

            if (this.productSearchForm == null)
            {
                this.productSearchForm = this.canvasUI.GetComponentInChildren<ProductSearchForm>();
            }

            if (this.productSearchForm == null)
            {
                Debug.LogError("DispensingComputerMenu::Awake::No productSearchForm set in inspector.");
            }
            else
            {
                // Passing this menu as the IProductDatabasePopulator gives the search form a
                // target for the selections it makes.
                this.productSearchForm.SetupForm(this);
            }
            if (this.instructionsLabelForm == null)
            {
                Debug.LogError("DispensingComputerMenu::Awake::No instructionsLabelForm set in inspector.");
            }
            else
            {
                // Runs the form's Awake directly before SetupForm, so the setup does not depend on
                // Unity having already run that Awake.
                this.instructionsLabelForm.Awake();
                this.instructionsLabelForm.SetupForm(null, null);
            }
            if (this.robotDispensaryDropOffPoint == null)
            {
                Debug.LogError("DispensingComputerMenu::Awake::No robotDispensaryDropOffPoint set Dispensing Computer will be broken!", this.gameObject);
            }
        }

        public void SetPatient(PharmacyPatientNPC npc)
        {
            this.selectedPatient = npc;
            // Both history panels are rebuilt for the new patient on every call.
            this.patientHistoryPopulator.PopulatePatientHistory(this.selectedPatient);
            this.dispensingHistoryPopulator.PopulateDispensingHistory(this.selectedPatient);
        }

        public PharmacyPatientNPC GetPatient()
        {
            return this.selectedPatient;
        }

        public override void open(bool playSound=true)
        {
            // FetchProduct does nothing while robot is null, so each opening tries the scene
            // lookup again.
            if (this.robot == null) { // if robot has deactivated
                this.robot = GameObject.FindObjectOfType<DispensingRobot>();
            }
            base.open(playSound);
        }

        public void SetSelectedProduct(TakeableProduct tp)
        {
            Debug.Log("DispensingComputerMenu::SetSelectedProduct::Selected product with form " + tp.form);
            // The label form gets the product first, so the directions it builds match the product
            // that FetchProduct will send.
            this.instructionsLabelForm.SetProduct(tp);
            this.selectedProduct = tp;
        }

        // required by IProductDatabasePopulator (implemented from ProductSearchForm)
        public void SetSelectedGeneric(string s)
        {
            // Only logs; product choices reach this menu through SetSelectedProduct.
            Debug.Log("DispensingComputerMenu::SetSelectedGeneric:: This should never be called.");
        }

        public void FetchProduct()
        {
            // With no robot or no selected product, the call does nothing and the menu stays open.
            if (this.robot != null && this.selectedProduct != null)
            {
                // These values are written onto the selected TakeableProduct object itself, and
                // the robot later copies that object into the box it spawns.
                this.selectedProduct.instructions = this.instructionsLabelForm.BuildInstructions();
                this.selectedProduct.instructionsLabel = this.instructionsLabelForm.instructionsLabel;

                // An empty givenNames counts the same as having no patient.
                if (this.selectedPatient != null && this.selectedPatient.givenNames != "")
                { // if we selected a patient with a name
                    this.selectedProduct.patientName = this.selectedPatient.givenNames + " " + this.selectedPatient.lastName;
                }
                else // if we didn't select a patient or typed one in
                {
                    this.selectedProduct.patientName = LocalizationManager.GetTranslation("Menus/Dispensing Computer/No patient selected");
                }

                // The robot is sent before the menu closes and the confirmation text appears.
                this.robot.FetchProduct(this.selectedProduct, this.robotDispensaryWaypointName, this.robotDispensaryDropOffPoint);
                this.openLastMenu();
                EvleNor.Globals.gameText.SetText(SafeLocalize.Localize("Menus/Dispensing Computer/Robot Command Received"));
            }
        }

        public void Reset()
        {
            // Clears both selections and runs the search form's setup again; the instructions
            // label form keeps the last product it was given.
            this.selectedPatient = null;
            this.selectedProduct = null;
            if (this.productSearchForm != null)
            {
                this.productSearchForm.SetupForm(this);
            } else
            {
                Debug.LogError("DispensingComputerMenu::Reset::Product search form has not been set!");
            }
        }

        public void SetSelectedATCCode(KeyValuePair<string, string> kvp)
        {
            Debug.Log("DispensingComputerMenu::SetSelectedATCCode:: This should never be called.");
        }

        public void OpenBrowser()
        {
            Application.OpenURL("https://www.google.com");
        }
    }
}
