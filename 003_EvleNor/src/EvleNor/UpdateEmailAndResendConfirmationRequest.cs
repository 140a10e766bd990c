/*
 * Posts a new email address to "update_email_and_resend_confirmation". On a 200 it parses the JSON
 * reply into ResponseDto and passes it to the callback given to Create. Any other status goes to
 * DefaultHandler and the callback is not called.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
    /// <summary>
    /// Allows a user to change their email address and have a confirmation email sent to their new address at the same
    /// time.
    /// </summary>
    public class UpdateEmailAndResendConfirmationRequest : SimWebRequest
    {
        private const string FormFieldNewEmail = "new_email";
        
        private const string EndpointPath = "update_email_and_resend_confirmation";

        /// <summary>
        /// May be null; the ?.Invoke below then skips it.
        /// </summary>
        protected readonly Action<ResponseDto> callback;

        protected UpdateEmailAndResendConfirmationRequest(string url, WWWForm formData, Action<ResponseDto> callback)
            : base(url, EndpointPath, false, formData)
        {
            this.callback = callback;
        }
        
        public static UpdateEmailAndResendConfirmationRequest Create(string url, string newEmail, Action<ResponseDto> callback)
        {
            var formData = new WWWForm();
        
            formData.AddField(FormFieldNewEmail,  newEmail);
            
            return new UpdateEmailAndResendConfirmationRequest(url, formData, callback);
        }

        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            CompleteRequest(unityWebRequest);
            if (status == 200)
            {
                var responseBody = unityWebRequest.downloadHandler.text;
                var responseDto = JsonUtility.FromJson<ResponseDto>(responseBody);
            
                // Only reached on 200, so callers get no callback on failure and must rely on
                // DefaultHandler's messages.
                callback?.Invoke(responseDto);
            }
            else
            {
                DefaultHandler(unityWebRequest);
            }
        }

        /// <summary>
        /// Field names match the JSON keys of the 200 reply so JsonUtility can fill them.
        /// </summary>
        [Serializable]
        public class ResponseDto
        {
            public bool successful;
            public bool email_changed;
            public string message = "";
        }
    }
}
