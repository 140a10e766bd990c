/*
 * Drives the login screen. Awake wires the buttons and the toggle, OnEnable prefills the
 * remembered username, and pressing Submit while the password field is focused triggers login.
 * Login sends an authentication request, clears the password field and shows a logging-in message.
 * On success it passes the account details to Globals and closes. Guest registration asks for
 * confirmation first and offers the free-trial registration menu instead.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class WebLoginMenu : Menu
    {
        [SerializeField] protected InputField usernameInput;
        [SerializeField] protected InputField passwordInput;
        [SerializeField] protected Toggle rememberMeToggle;
        [SerializeField] protected Button loginButton;
        [SerializeField] protected Button registerButton;
        [SerializeField] protected Button forgotPasswordButton;
        [SerializeField] protected Button guestLoginButton;

        public Text errorText;
        public GameObject registerAsGuestButton;

        protected override void Awake()
        {
            base.Awake();

            // Listeners are added once in Awake, so repeated enables do not duplicate them.
            loginButton.onClick.AddListener(Login);

            guestLoginButton.onClick.AddListener(RegisterGuest);

            registerButton.onClick.AddListener(() => { openSubMenu(Globals.MenuGameObject.GetComponent<RegisterAccountMenu>()); });
            forgotPasswordButton.onClick.AddListener(() => { openSubMenu(Globals.MenuGameObject.GetComponent<ForgotPasswordMenu>()); });

            // Unticking remember-me deletes the stored user and the persistent login token at
            // once; ticking it stores nothing here.
            rememberMeToggle.onValueChanged.AddListener((bool value) => {
                Debug.Log("Toggle remember me");
                if (!value)
                {
                    PlayerPrefs.DeleteKey("user");
                    PlayerPrefs.DeleteKey("persistent_login_token");
                }
            });

            usernameInput.onValueChanged.AddListener((string value) =>
            {
                // The register-as-guest button shows only while the username field is empty.
                if (registerAsGuestButton != null)
                    registerAsGuestButton.SetActive(string.IsNullOrEmpty(value));
            });

        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Prefills from the saved "user" key, or an empty string if it is absent.
            usernameInput.text = PlayerPrefsHelper.GetStringOrDefault("user", "");
        }

        /// <summary>
        /// Whether the password field had focus at the end of the previous Update.
        /// </summary>
        private bool _passwordInputFocused;
        protected override void Update()
        {
            base.Update();

            // use onsubmit when that is appropriat
            if (_passwordInputFocused && Input.GetButtonDown("Submit"))
            {
                Login();
            }

            // has to be after the request on submit or will have lost focus by then
            _passwordInputFocused = passwordInput.isFocused;
        }

        public void Login()
        {
            var rememberMe = rememberMeToggle.isOn;

            AuthenticateRequest authenticateRequest = AuthenticateRequest.Create(
                Globals.webserverManager.ApiCallBaseUrl,
                usernameInput.text,
                passwordInput.text,
                rememberMe,
                Globals.webserverManager.simulationID,
                (request, response) =>
                {
                    // A null response means the request failed, and the request's message is shown
                    // as the error.
                    if (response == null)
                    {
                        errorText.text = request.responseMessage;
                        return;
                    }

                    errorText.text = "";
                    Globals.instance.OnInitialAuthenticate(response.username, response.email_address, response.session_id, response.player_id, response.confirmed_email, response.preferences, response.is_free_trial);
                    close();
                }
            );
            WebserverManager.RunWebRequest(authenticateRequest);

            // The request already holds the entered password, so the field can be emptied right
            // after queueing.
            passwordInput.text = "";

            if (errorText != null)
            {
                // Shown while waiting; the callback later replaces it with an error or an empty
                // string.
                errorText.text = I2.Loc.LocalizationManager.GetTranslation("Menus/Login/Logging in");
            }
        }


        [UsedImplicitly]
        public void RegisterGuest()
        {
            // Confirming runs guest registration, and the alternative opens the account
            // registration menu for a free trial.
            OpenConfirmBox("ConfirmBox/Are You Sure Title", "ConfirmBox/Guest Access Limitations",
                "ConfirmBox/Register As Guest", "ConfirmBox/Register Free Trial",
                RegisterGuestConfirm, RegisterFreeTrial);
        }

        public void RegisterGuestConfirm()
        {
            WebserverManager.RunWebRequest(RegisterGuestRequest.Create(Globals.webserverManager.ApiCallBaseUrl, Globals.webserverManager.simulationID));
        }

        public void RegisterFreeTrial()
        {
            openSubMenu(Globals.MenuGameObject.GetComponent<RegisterAccountMenu>());
        }
    }
}
