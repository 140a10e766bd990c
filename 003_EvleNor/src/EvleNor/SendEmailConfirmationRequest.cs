/*
 * Asks the server to resend the account confirmation email through "send_confirmation_email", sent
 * as a GET because no form data is given, with a progress bar. On 200 it reads the email address
 * from the reply and shows a localized notice with that address and a product URL filled in. Other
 * statuses go to DefaultHandler.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{

    public class SendEmailConfirmationRequest : SimWebRequest
    {
        public SendEmailConfirmationRequest(string url) 
            : base(url, "send_confirmation_email", true)
        {
            
        }

        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            CompleteRequest(unityWebRequest);
            var responseBody = unityWebRequest.downloadHandler.text;
            
            switch (status)
            {
                case 200:
                    // Only a 200 body is parsed; its "email" value fills the EMAIL parameter of
                    // the notice.
                    var noticeDto = JsonUtility.FromJson<SuccessfulResponse>(responseBody);
                    Menu.DisplayErrorMessage(
                        LocalizationHelper.GetParameterizedTranslation("Menus/Feedback/Unconfirmed Email", 
                            new []{ 
                                new System.Collections.Generic.KeyValuePair<string, string>("EMAIL", noticeDto.email),
                                new System.Collections.Generic.KeyValuePair<string, string>("URL", "www.product-site.example"),
                            }),             
                            I2.Loc.LocalizationManager.GetTranslation("Menus/Feedback/Unconfirmed Email Header"), false);
                    break;
                
                default:
                    DefaultHandler(unityWebRequest);
                    break;
            }
        }
    }

    /// <summary>
    /// Namespace-level reply shape; WebsiteLoginRequest declares its own nested SuccessfulResponse,
    /// which hides this one inside that class.
    /// </summary>
    internal class SuccessfulResponse
    {
        public string message;
        public string email;
    }
}
