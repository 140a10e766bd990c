/*
 * Exposes the main menu's EULA, email confirmation and login menus and its UI camera through a
 * static instance assigned in Awake. A copy that awakes later replaces the reference, and code
 * reading instance before any Awake sees null.
 */
using UnityEngine;

namespace EvleNor
{
    public class SimMainMenuSingleton : MonoBehaviour
    {
        public static SimMainMenuSingleton instance;

        [SerializeField]
        private EulaMenu eulaMenu;
        [SerializeField]
        private EmailConfirmationMenu emailConfirmationMenu;
        [SerializeField]
        private WebLoginMenu loginMenu;


        public Camera uiCamera;
        
        public EulaMenu EulaMenu => eulaMenu;
        public EmailConfirmationMenu EmailConfirmationMenu => emailConfirmationMenu;
        public WebLoginMenu LoginMenu => loginMenu;

        private void Awake()
        {
            instance = this;
        }
    }
}
