using EvleNor;
using UnityEngine;
using SydaNex;

namespace SydaNex
{
    /// <summary>
    /// Handles opening up the relevant patient's dispensing history.
    /// </summary>
    public class EditDispensingHistoryMenu : EditScenarioMenu
    {
        public Conversationalist npc;
        public EditDispensingHistoryPopulator populator;

        /// <summary>
        /// Populates after the base open, so the content is rebuilt every time the menu opens.
        /// </summary>
        public override void open(bool playSound = true)
        {
            base.open(playSound);

            if (populator != null)
                populator.Populate(npc);
        }
    }
}
