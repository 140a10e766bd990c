/*
 * Builds a form POST carrying a simulation id and the build info, and sends it through the
 * SimWebRequest base. On reply it hands a parsed AuthenticationResponseDto to the caller's
 * callback. The constructor is private, so instances come only from Create, and the callback gets
 * null on any status other than OK.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor {
    public class AuthenticateCheckRequest : SimWebRequest
    {
        private const string FormFieldSimulationId = "simulationID";

        /// <summary>
        /// Called once per handled response, with the parsed DTO on OK or null otherwise. It may be
        /// null, in which case nobody is notified.
        /// </summary>
        private Action<AuthenticateCheckRequest, AuthenticationResponseDto> onComplete;


        private AuthenticateCheckRequest(string url, WWWForm formData, Action<AuthenticateCheckRequest, AuthenticationResponseDto> onComplete)
            : base(url, "auth_check", false, formData)
        {
            this.onComplete = onComplete;
        }


        public static AuthenticateCheckRequest Create(string url, int simId,
            Action<AuthenticateCheckRequest, AuthenticationResponseDto> onComplete)
        {
            var formData = new WWWForm();

            // The "D" format gives plain decimal digits, so 42 is sent as "42".
            formData.AddField(FormFieldSimulationId, simId.ToString("D"));

            BuildInfo.AddBuildInfoToFormData(formData);

            return new AuthenticateCheckRequest(url, formData, onComplete);
        }


        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            // CompleteRequest runs before status is read, so the check below sees the state it
            // leaves.
            CompleteRequest(unityWebRequest, true);

            var responseText = unityWebRequest.downloadHandler.text;
            if (status == SimWebRequestConsts.SuccessOk)
            {
                var responseDto = AuthenticationResponseDto.FromJson(responseText);

                onComplete?.Invoke(this, responseDto);
            }
            else
            {
                DefaultHandler(unityWebRequest);
                onComplete?.Invoke(this, null);
            }
        }
    }

}
