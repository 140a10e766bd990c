using UnityEngine;

namespace EvleNor
{
    //Activated when player selects its respective character. Makes buy button visible if user is a free trial user
    //Activates the PleaseBuyMenu when clicked
    public class BuyButtonActivator : MenuActivatorNode
    {
        public static BuyButtonActivator instance;
        //When activated, check if the user should still get the button
        public override void Activated()
        {
            if (Globals.sessionManager.username == null || !Globals.sessionManager.isFreeTrial)
            {
                gameObject.SetActive(false);
            }
        }

        //Initialize button listener
        void Awake()
        {
            instance = this;
            UnityEngine.UI.Button b = this.GetComponent<UnityEngine.UI.Button>();
            // Listeners are cleared first so a repeated Awake does not stack duplicate purchase
            // handlers.
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(() => Globals.MenuGameObject.GetComponent<PleaseBuyMenu>().BuyViaWebsite(false));
        }


    }
}
