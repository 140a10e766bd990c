/*
 * Edit-mode menu for one Conversationalist's dialog options. The caller sets npc first, and open
 * asks the populator to build forms for that npc after the base open.
 */
using UnityEngine.UI;

namespace EvleNor
{
    public class DialogOptionsMenu : EditScenarioMenu
    {
        #region No Animator Implementation

        #region PUBLIC MEMBER VARIABLES
        public Conversationalist npc;
        public DialogOptionsPopulator populator;
        #endregion // PUBLIC MEMBER VARIABLES


        #region PUBLIC METHODS
        public override void open(bool playSound=true)
        {
            base.open(playSound);
            if (populator != null) {
                populator.Populate(npc);
            }
        }
        #endregion // PUBLIC METHODS

        #endregion // No Animator Implementation
    }
}
