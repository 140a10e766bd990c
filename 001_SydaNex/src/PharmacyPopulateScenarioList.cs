/*
 * Sends the base scenario list's purchase action to BuyNow on the PleaseBuyMenu of
 * Globals.MenuGameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using EvleNor;

namespace SydaNex
{
    public class PharmacyPopulateScenarioList : EvleNor.PopulateScenarioList
    {
        protected override void PurchaseNow()
        {
            Globals.MenuGameObject.GetComponent<PleaseBuyMenu>().BuyNow();
        }
    }
}
