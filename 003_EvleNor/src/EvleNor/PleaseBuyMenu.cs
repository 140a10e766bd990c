/*
 * Sends the user to the purchase page through the web server manager's website login, where isOrg
 * true gives ServerUrl + "buy/organisation". EmailUs opens a mail link, and BuyViaStore hands over
 * to the in-app BuyMenu.
 */
using UnityEngine;

namespace EvleNor
{
    public class PleaseBuyMenu : Menu
    {
        public void BuyNow()
        {
            BuyViaWebsite();
        }

        public void BuyViaWebsite(bool isOrg = false)
        {
            string urlAddition = "";

            if (isOrg)
                urlAddition = "/organisation";

            Globals.webserverManager.WebsiteLogin(Globals.webserverManager.ServerUrl + "buy"+urlAddition);
        }

        private void BuyViaStore()
        {
            close(true, false);
            Globals.MenuGameObject.GetComponent<BuyMenu>()?.open();
        }

        public void EmailUs()
        {
			Application.OpenURL("mailto:sales@vendor.example");
        }
    }
}
