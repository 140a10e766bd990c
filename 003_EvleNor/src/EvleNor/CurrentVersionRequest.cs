/*
 * Compares the server's current build for a simulation and platform with BuildInfo.buildNumber and
 * stores the result in public fields that the caller can read once the request completes. On a 200
 * reply it records the server build and its download url, and it opens the NewVersionMenu when the
 * server build is higher. Replies 400 and 412 set a localized responseMessage and log a failure.
 * Any other status goes to DefaultHandler.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;

namespace EvleNor {
	public class CurrentVersionRequest : SimWebRequest
    {
		
		[Serializable]
		protected class SuccessfulResponse
		{
			public string currentBuild;
			public string url;
		}
		
		/// <summary>
		/// Reset to false on each 200 reply before the comparison, so it is true only when the
		/// latest check found a higher build.
		/// </summary>
		public bool newVersionAvailable;
		public string newVersion;
		public string newVersionURL;

		private CurrentVersionRequest(string url, WWWForm formData)
            : base(url, "current_version", false, formData) { }


		public static CurrentVersionRequest Create(string url, int simulationId, string platform)
        {
            var formData = new WWWForm();

            // Unlike the login requests, the id is sent with a plain ToString and no build info is
            // added.
            formData.AddField("simulationID", simulationId.ToString());
            formData.AddField("platform", platform);

            return new CurrentVersionRequest(url, formData);
        }
		
		protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            CompleteRequest(unityWebRequest, true);

            var responseText = unityWebRequest.downloadHandler.text;
			switch (status)
            {
				case SimWebRequestConsts.SuccessOk:
					var response = JsonUtility.FromJson<SuccessfulResponse>(responseText);
					newVersion = response.currentBuild;
					newVersionURL = response.url;
					Debug.Log("CurrentVersionRequest::Server build number received [" + newVersion + "] - build in use is [" + BuildInfo.buildNumber.ToString() + "]");
					Globals.sessionManager.LogAction("Received version check",newVersion);
					
					newVersionAvailable = false;
					
					// Both sides are compared as integers. A server value of "120" against a local
					// build of 118 gives 120 > 118, so the flag is set and the menu opens, while
					// "118" leaves the flag false. A currentBuild that is not numeric makes
					// Int32.Parse throw.
					if (Int32.Parse(response.currentBuild) > BuildInfo.buildNumber)
					{
						newVersionAvailable = true;
						Globals.MenuGameObject.GetComponent<NewVersionMenu>().open(true);
						Globals.sessionManager.LogAction("Found new version available","current version is " + Application.version);
					}
					break;
				case SimWebRequestConsts.ClientErrorBadRequest:
					Debug.LogError("CurrentVersionRequest::HandleResponse::Simulation or platform not recognised. Have you added Windows as a platform on the website?");
					responseMessage = I2.Loc.LocalizationManager.GetTranslation("Menus/Errors/Unknown Simulation or Platform");
					Globals.sessionManager.LogAction("get version failure", "unknown simulation or platform!");
					break;

				case SimWebRequestConsts.ClientErrorPreconditionFailed:
					Debug.Log("Simulation not recognised");
					responseMessage = I2.Loc.LocalizationManager.GetTranslation("Menus/Login/Unknown Simulation");
					Globals.sessionManager.LogAction("get version failure", "unknown simulation!");
					break;

				default:
					DefaultHandler(unityWebRequest);
					break;
			}
		}
    }
}
