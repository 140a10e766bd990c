using UnityEngine;
using EvleNor;

namespace SydaNex
{
    public class PharmacyScoreCardMenu : EvleNor.ScoreCardMenu
    {

        public override void close(bool playSound = true, bool immediately = false)
        {
            base.close(playSound, immediately);

            // When the close button is pushed and the scenario has ended,
            // Go back to the main menu.
            if (Globals.scenario == null || Globals.scenario != null && Globals.scenario.scenarioEnded )
            {
                Globals.MenuGameObject.GetComponent<MainMenu>().open();
            }
        }
    }
}
