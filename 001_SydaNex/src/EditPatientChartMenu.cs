/*
 * Opens the menu, then fills its chart form from the npc field. When no form is assigned, only the
 * menu opens.
 */
using UnityEngine;
using UnityEngine.Serialization;
using EvleNor;
using SydaNex;

namespace SydaNex
{
    public class EditPatientChartMenu : Menu
    {
        public EditPatientChartForm form;
        public HospitalPatientNPC npc;
        public override void open(bool playSound = true)
        {
            base.open(playSound);
            if(form != null)
            {
                form.SetupForm(npc);
            }
        }
    }

}
