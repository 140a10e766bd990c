/*
 * Opens the scenario-editing menu, then fills the prescriptions populator from the pharmacy
 * patient held in npc. Without a populator, only the menu opens.
 */
using EvleNor;
using UnityEngine;
using SydaNex;
using I2.Loc;

namespace SydaNex
{
    /// <summary>
    /// Handles opening up the relevant patient's prescriptions.
    /// </summary>
    public class EditPrescriptionsMenu : EditScenarioMenu
    {
        public PharmacyPatientNPC npc;
        public PrescriptionsPopulator populator;

        public override void open(bool playSound = true)
        {
            base.open(playSound);

            if (populator != null)
                populator.Populate(npc);
        }
    }
}
