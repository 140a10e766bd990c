/*
 * Sends the client's known EULA version. On a 200 reply it passes the server's latest version and
 * the EULA text to the success callback. Any other status goes to DefaultHandler and the callback
 * is not called.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor {
	public class EulaCheckRequest : SimWebRequest
    {
        public const string FormFieldCurrentEulaVersion = "current_eula_version";

        /// <summary>
        /// Called without a null check, so Create must be given an action that is not null.
        /// </summary>
        private readonly Action<SuccessfulResponse> onSuccess;

        [Serializable]
        public class SuccessfulResponse
        {
            public string latest;
            public string eula_content;
        }

        protected EulaCheckRequest(string url, WWWForm formData, Action<SuccessfulResponse> onSuccess)
            : base(url, "check_eula", false, formData)
        {
            this.onSuccess = onSuccess;
        }


        public static EulaCheckRequest Create(string url, string currentEulaVersion,
            Action<SuccessfulResponse> onSuccess)
        {
            var formData = new WWWForm();

            // A null version is sent as an empty string, so the field is always present in the
            // form.
            formData.AddField(FormFieldCurrentEulaVersion, currentEulaVersion ?? "");

            return new EulaCheckRequest(url, formData, onSuccess);
        }


        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            var responseText = unityWebRequest.downloadHandler.text;
            if (status == SimWebRequestConsts.SuccessOk)
            {
                var response = JsonUtility.FromJson<SuccessfulResponse>(responseText);
                onSuccess.Invoke(response);
            }
            else
            {
                DefaultHandler(unityWebRequest);
            }
        }
    }
}
