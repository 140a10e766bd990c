/*
 * Logs in again with a stored persistent login token instead of a password. Create packs the
 * token, the simulation id, a caller-supplied platform and the build info into a form.
 * HandleResponse turns a 200 reply into an AuthenticationResponseDto for the callback. Any other
 * status goes to DefaultHandler, and the callback receives null.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor {
	public class AuthenticateTokenRequest : SimWebRequest
    {
        private const string FormFieldLoginToken = "persistent_login_token";
        private const string FormFieldSimulationId = "simulationID";
        private const string FormFieldPlatform = "platform";

        private readonly Action<AuthenticateTokenRequest, AuthenticationResponseDto> onComplete;


        private AuthenticateTokenRequest(string url, WWWForm formData,
            Action<AuthenticateTokenRequest, AuthenticationResponseDto> onComplete)
            : base(url, "login_token", false, formData)
        {
            this.onComplete = onComplete;
        }


        public static AuthenticateTokenRequest Create(string url, string platform, int simId, string token,
            Action<AuthenticateTokenRequest, AuthenticationResponseDto> onComplete)
        {
            var formData = new WWWForm();

            formData.AddField(FormFieldLoginToken, token);
            formData.AddField(FormFieldSimulationId, simId.ToString("D"));
            // Unlike the password login, which always sends "Windows", this platform value comes
            // from the caller.
            formData.AddField(FormFieldPlatform, platform);

            BuildInfo.AddBuildInfoToFormData(formData);

            return new AuthenticateTokenRequest(url, formData, onComplete);
        }


        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            // CompleteRequest must run first, because status is only read after it.
            CompleteRequest(unityWebRequest, true);

            var responseText = unityWebRequest.downloadHandler.text;
            if (status == SimWebRequestConsts.SuccessOk)
            {
                var responseDto = AuthenticationResponseDto.FromJson(responseText);

                onComplete?.Invoke(this, responseDto);
            }
            else
            {
                // The callback runs after DefaultHandler, so the caller hears of the failure only
                // once the default handling is done.
                DefaultHandler(unityWebRequest);
                onComplete?.Invoke(this, null);
            }
        }
    }

}
