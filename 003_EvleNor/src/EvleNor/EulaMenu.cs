using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Shows the licence agreement after login. Globals.OnInitialAuthenticate sets the text and
    /// wires the buttons: accepting saves LatestAcceptedEula and goes on with the login chain,
    /// declining quits. The menu cannot be dismissed any other way.
    /// </summary>
    public class EulaMenu : Menu
    {
        [SerializeField] private Text licenseText;
        [SerializeField] private Button acceptButton;
        [SerializeField] private Button quitButton;

        public Button AcceptButton => acceptButton;
        public Button QuitButton => quitButton;

        protected override void Awake()
        {
            base.Awake();
            keyBack = false;
            keyCloses = false;
        }

        public void SetLicenseText(string text)
        {
            licenseText.text = text;
        }
    }
}
