/*
 * Posts an empty form and, on a 200 reply, passes the two flags from the JSON body to the callback
 * in order: confirmed first, then bouncy.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor {
    public class CheckEmailConfirmationRequest : SimWebRequest
    {
        [Serializable]
        private class ResponseDto
        {
            public bool email_confirmed;
            public bool email_bouncy;
        }

        /// <summary>
        /// The first argument is email_confirmed and the second is email_bouncy. It is not called
        /// on any other status; there only DefaultHandler runs.
        /// </summary>
        protected readonly Action<bool, bool> callback;

        public CheckEmailConfirmationRequest(string url, Action<bool, bool> callback) 
            : base(url, "check_email_confirmation", false, new WWWForm())
        {
            this.callback = callback;
        }

        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            // Runs before status is read, so the status check below sees the state CompleteRequest
            // leaves.
            CompleteRequest(unityWebRequest, true);

            var responseText = unityWebRequest.downloadHandler.text;
            if (status == SimWebRequestConsts.SuccessOk)
            {
                var response = JsonUtility.FromJson<ResponseDto>(responseText);

                callback?.Invoke(response.email_confirmed, response.email_bouncy);
            }
            else
            {
                DefaultHandler(unityWebRequest);
            }
        }
    }
}
