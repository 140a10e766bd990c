using EvleNor;
using UnityEngine;
using SydaNex;
using I2.Loc;

namespace SydaNex
{
    public class EditProductProvisionMenu : EditScenarioMenu
    {
        public Conversationalist npc;
        public ProductProvisionPopulator populator;

        /// <summary>
        /// Populates after the base open, each time the menu opens.
        /// </summary>
        public override void open(bool playSound = true)
        {
            base.open(playSound);

            if (populator != null)
                populator.Populate(npc);
        }
    }
}
