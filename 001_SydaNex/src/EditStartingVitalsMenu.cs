using EvleNor;
using UnityEngine;
using SydaNex;
using I2.Loc;

namespace SydaNex
{
    /// <summary>
    /// Handles opening up the relevant patient's Starting Vitals.
    /// </summary>
    public class EditStartingVitalsMenu : EditScenarioMenu
    {
        public Conversationalist npc;
        public StartingVitalsForm form;

        /// <summary>
        /// Sets up the vitals form after the base open, from the assigned npc.
        /// </summary>
        public override void open(bool playSound = true)
        {
            base.open(playSound);

            if (form != null)
                form.SetupForm(npc);
        }    
    }
}
