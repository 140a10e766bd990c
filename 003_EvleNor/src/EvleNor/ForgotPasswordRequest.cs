/*
 * Posts an email address to ask for a password reset and exposes the server's reply text as
 * responseMessage.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor {
    public class ForgotPasswordRequest : SimWebRequest
    {
        private readonly string email;
        public string playerID;


        private ForgotPasswordRequest(string url, WWWForm formData, string email)
            : base(url, "iforgot", false, formData)
        {
            this.email = email;
        }


        public static ForgotPasswordRequest Create(string url, string email)
        {
            var formData = new WWWForm();
            formData.AddField("email", email);

            return new ForgotPasswordRequest(url, formData, email);
        }


        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            CompleteRequest(unityWebRequest, true);

            var responseText = unityWebRequest.downloadHandler.text;
            // Used for every status, with the surrounding double quotes stripped: a body of "Email
            // sent" in quotes becomes Email sent.
            responseMessage = responseText.TrimStart('"').TrimEnd('"');
            
            // Logged before status is checked, so failed attempts are recorded too.
            Globals.sessionManager.LogAction("password reset attempt", email);

            // Statuses 200, 202 and 400 all count as handled, with the server text left in
            // responseMessage; only other statuses reach DefaultHandler.
            if (status != SimWebRequestConsts.SuccessOk &&
                status != SimWebRequestConsts.SuccessAccepted &&
                status != SimWebRequestConsts.ClientErrorBadRequest)
            {
                DefaultHandler(unityWebRequest);
            }
        }
    }
}
