using UnityEngine;
namespace EvleNor
{
    //Special menu for handling the "in-app" (via website) purchasing of various character options
    //Draws inspiration from shop menus found in many video games
    public class BuyMenu : Menu
    {
        public BuyPopulator populator;
        //When opened, call its populator to fill itself in with options
        public override void open(bool playSound = true)
        {
            base.open(playSound);
            populator.Populate();
        }
    }
}
