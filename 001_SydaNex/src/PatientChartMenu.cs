using UnityEngine;
using UnityEngine.UI;
using EvleNor;

namespace SydaNex
{
    /*
     * Houses the patient chart (the set of tabs the user can use to see what is going on with the patient)
     * Note that Prescriptions based on the patient are not stored here (see PrescriptionMenu)
     */
    public class PatientChartMenu : Menu
    {
        public PatientChartForm form;
        public HospitalPatientNPC npc;
        /// <summary>
        /// Holds the chosen tab name. Changing it does not switch tabs here.
        /// </summary>
        public string selectedTab = "Admission";

        public override void open(bool playSound = true)
        {
            // The form is rebuilt from npc on every open, so npc must be set first.
            base.open(playSound);

            // sets up the PatientChartForm
            if (form != null)
            {
                form.SetupForm(npc);
            }
        }

        public void SetSelectedTab(string s)
        {
            selectedTab = s;
        }
    }
}
