/*
 * Menu for the scenario's used-event log. Each open rebuilds the list through the populator after
 * the base open.
 */
using UnityEngine.UI;

namespace EvleNor
{
    public class EventLogMenu : Menu
    {
        #region No Animator Implementation

        #region PUBLIC MEMBER VARIABLES

        public EventLogPopulator populator;

        #endregion // PUBLIC MEMBER VARIABLES


        #region PUBLIC METHODS

        public override void open(bool playSound=true)
        {
            base.open(playSound);
            populator.Populate();
        }

        #endregion // PUBLIC METHODS

        #endregion // No Animator Implementation
    }
}
