/*
 * Tells the server to set a scenario version's moderated status, with a reason, through
 * "set_scenario_version_moderated". Create builds the form and the base QueryServer calls
 * HandleResponse. HandleResponse updates the loaded scenario's manifest item on success and
 * reports each outcome through Menu messages.
 */
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
    /// <summary>
    /// Used by dev to mark a scenario as moderated - .e.g proven to be not easily cheated. Requires a valid session with db set to use a dev user.
    /// </summary>
    public class ScenarioModeratedRequest : SimWebRequest
    {
        private ScenarioModeratedRequest(string url, WWWForm formPostData) 
            : base(url, "set_scenario_version_moderated", false, formPostData)
        {
        }

        public static ScenarioModeratedRequest Create(string url, int? simvId, bool isModerated, string reason)
        {
            var formData = new WWWForm();
            // A null simvId posts an empty string; bool.ToString() posts "True" or "False".
            formData.AddField("scenario_version_id", simvId.ToString());
            formData.AddField("moderated", isModerated.ToString());
            formData.AddField("reason", reason);
            
            return new ScenarioModeratedRequest(url, formData);
        }

        protected override void HandleResponse(UnityWebRequest request)
        {
            CompleteRequest(request);

            switch (status)
            {
                case 200:
                case 201:
                case 202:
                    Globals.sessionManager.LogAction("submitted scenario moderated request", "");
                    if(Globals.scenario != null && Globals.scenario.scenarioManifestItem != null)
                    {
                        // Flips the local flag instead of copying the requested isModerated value,
                        // and the message below reports the flipped state.
                        Globals.scenario.scenarioManifestItem.isModerated = !Globals.scenario.scenarioManifestItem.isModerated;
                        // This check runs only when a scenario and manifest item are loaded.
                        if (Globals.scenario.scenarioManifestItem.isModerated)
                        {
                            Menu.DisplayErrorMessage("Scenario marked as moderated.");
                        }
                        else
                        {
                            Menu.DisplayErrorMessage("Scenario marked as NOT moderated.");
                        }
                    }
                    break;
                
                case 400:
                    var errorBody = request.downloadHandler?.text;
                    // A 400 body is expected as JSON with a "message" key, which is shown after
                    // passing through SafeLocalize.
                    var errorObj = JsonUtility.FromJson<ErrorDto>(errorBody);
                    Menu.DisplayErrorMessage(SafeLocalize.Localize(errorObj.message));
                    break;
                
                case 401:
                case 403:
                    Menu.DisplayErrorMessage("You are not authorised to do that");
                    break;
                
                // 412: precondition failed 
                case 406:
                // 406 and 412 both get the same generic failure message.
                case 412:
                    Debug.Log("Scenario mdoerated request failed");
                    Menu.DisplayErrorMessage("Could not set moderated status");
                    break;
                
                default:
                    Debug.LogError("SimWebRequest: Unintended fallthrough to default handler");
                    // Statuses not listed above go to the base handler, after an error is logged.
                    DefaultHandler(request);
                    break;
            }
        }

        /// <summary>
        /// Its field name matches the "message" key in the server's 400 body.
        /// </summary>
        public class ErrorDto
        {
            public string message;
        }
    }
}
