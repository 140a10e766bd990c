/*
 * Lets a player open the dispensing computer menu, a browser, an attached patient chart and, in
 * edit mode, the dispensing history editor. Start looks up the shared DispensingComputerMenu.
 * Before opening it, use passes this station's drop-off point, robot waypoint and shelf flags into
 * that menu, so several computers can share one menu. HospitalPatientNPC calls SetPatientChart to
 * point the attached chart at its patient.
 */
using EvleNor;
using EvleNor.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SydaNex
{
    public class InteractiveDispensingComputer : TouchableObject
    {
        protected DispensingComputerMenu menu;
        public GameObject boxDropOffPosition;
        public string RobotWaypointName;
        // This is only relevant to a pharmacy, not used in a random sim
        public InteractivePatientChart patientChart;

        /// <summary>
        /// One flag per shelf, passed as shelvesToUse to the product search; by default the first
        /// six of eleven shelves are searched. The array reference itself is handed over, so later
        /// changes to it show through the menu.
        /// </summary>
        public bool[] shelvesToSearch = { true, true, true, true, true, true, false, false, false, false, false };
        protected void Start()
        {
            if (menu == null)
            {
                // Skipped when the menu is already set; otherwise every computer takes the one
                // component on the shared menus object.
                menu = Globals.MenuGameObject.GetComponent<DispensingComputerMenu>();
            }

            if (menu == null)
            {
                Debug.LogError("InteractiveDispensingComputer::Start::No DispensingComputerMenu found on Menus Game Object");
            }
        }

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, Func<InteractiveObject, string>> tempDict = new Dictionary<string, Func<InteractiveObject, string>>();
            tempDict = base.getMenuOptions(fetchAll); // Existing menu options selected in Unity inspector

            // These are added on top of the inspector options; Dictionary.Add throws if a base
            // option already uses the same label.
            tempDict.Add("use computer", use);
            tempDict.Add("open browser", browser);
            if (patientChart != null)
            {
                tempDict.Add("review patient data", patient_chart);
            }
            // Offered only in edit mode, and only while the shared menu currently has a patient.
            if (Scenario.editMode && menu.GetPatient() != null)
            {
                tempDict.Add("edit dispensing history", edit_history);
            }
            return tempDict;
        }

        public string use(InteractiveObject target = null)
        {
            // Opening is skipped while the menu is open or set to ignore reopening, but the action
            // is still logged and the event fired on every use.
            if (menu.isOpen == false && menu.ignoreReopen == false)
            {
                if (boxDropOffPosition != null)
                    menu.robotDispensaryDropOffPoint = boxDropOffPosition.transform;
                else
                    Debug.LogError("InteractiveDispensingComputer::use::No box drop off position assigned.");
                menu.robotDispensaryWaypointName = RobotWaypointName;
                menu.productSearchForm.shelvesToUse = shelvesToSearch;
                menu.open(true);
            }
            Globals.sessionManager.LogAction("used dispensing computer", objectName);
            Globals.scenario.NotifyEvents("player.use computer");
            return "";
        }

        private string browser(InteractiveObject target = null)
        {
            menu.OpenBrowser();
            return "";
        }

        private string patient_chart(InteractiveObject target = null)
        {
            // Bit of a hack, but it needs to find the last patient who called on this
            if (patientChart != null && patientChart.npc != null)
            {
                patientChart.reviewchart(target);
                return "";
            }

            return SafeLocalize.Localize("Messages/No patient data");
        }

        /// <summary>
        /// A non-hospital patient is not passed on, as SetHospitalPatient cannot take null.
        /// </summary>
        public void SetPatientChart(Conversationalist c)
        {
            HospitalPatientNPC hospitalPatient = c as HospitalPatientNPC;
            if (patientChart != null && hospitalPatient != null)
            {
                patientChart.SetHospitalPatient(hospitalPatient);
            }
        }

        private string edit_history(InteractiveObject target = null)
        {
            // This local variable hides the field, so this.menu is used to reach the dispensing
            // menu's current patient.
            EditDispensingHistoryMenu menu = Globals.MenuGameObject.GetComponent<EditDispensingHistoryMenu>();
            menu.npc = this.menu.GetPatient();
            menu.open(true);
            return "";
        }
    }

}
