using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Asks the server to send a password reset email ("iforgot") and shows the server's answer.
    /// </summary>
    public class ForgotPasswordMenu : Menu
    {
        [SerializeField] protected InputField emailInput;
        [SerializeField] protected Button submitButton;

        public Text feedbackText;

        protected override void Awake()
        {
            base.Awake();

            submitButton.onClick.AddListener(SubmitEmail);
        }

        public void SubmitEmail()
        {
            if (string.IsNullOrEmpty(emailInput.text))
            {
                feedbackText.text = I2.Loc.LocalizationManager.GetTranslation("Menus/ForgotPassword/Enter email");
                return;
            }

            feedbackText.text = I2.Loc.LocalizationManager.GetTranslation("Menus/ForgotPassword/Sending");
            StartCoroutine(SendRequest(ForgotPasswordRequest.Create(Globals.webserverManager.ApiCallBaseUrl, emailInput.text)));
        }

        private IEnumerator SendRequest(ForgotPasswordRequest request)
        {
            yield return request.QueryServer();

            // The request keeps the server's message for 200, 202 and 400; other statuses have
            // already been reported by its default handler.
            feedbackText.text = request.responseMessage;
        }
    }
}
