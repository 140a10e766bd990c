/*
 * Zips a local scenario folder and uploads it, with its manifest metadata, as a new scenario or as
 * an update to an existing one. Create builds the form, replaces any old zip, compresses the
 * scenario directory and reads the bytes. A scenario with no derivesFromVersionId goes to
 * "upload_new_scenario", any other to "update_scenario". The overridden QueryServer attaches the
 * zip and drives its own progress task. On 200 HandleResponse writes the server's ids back into
 * the scenario, saves it, shows share links when requested and refreshes the manifest.
 */
using System;
using System.Collections;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
    public class UploadScenarioRequest : SimWebRequest
    {
        /// <summary>
        /// Read from disk in Create, so the upload sends the zip as it was at that moment.
        /// </summary>
        private readonly byte[] file;
        private readonly string filename;
        private readonly Scenario _scenario;

        private UploadScenarioRequest(string url, WWWForm formData, byte[] file, string filename, Scenario scenario, string apiMethod)
            : base(url, apiMethod, true, formData)
        {
            this.file = file;
            this.filename = filename;
            this._scenario = scenario;
        }

        public static UploadScenarioRequest Create(string url, int simulationId, Scenario scenario)
        {
            Debug.Log("UploadScenarioRequest::Create");

            var manifestItem = scenario.scenarioManifestItem;

            var formData = new WWWForm();
            formData.AddField("simulationID", simulationId.ToString("G"));
            formData.AddField("simv_description", manifestItem.desc);
            formData.AddField("sims_language", manifestItem.language);
            formData.AddField("sims_region", manifestItem.region);
            formData.AddField("simv_authors", manifestItem.authors);
            formData.AddField("sims_name", manifestItem.scenarioName);
            formData.AddField("sims_difficulty", manifestItem.difficulty);
            // A scenario with no derivesFromVersionId posts an empty string here.
            formData.AddField("from_version_id", scenario.derivesFromVersionId.ToString());
            formData.AddField("sims_role", manifestItem.role);
            
            // This reads the passed scenario like the rest of the form; "N/A"
            // marks a version that was never uploaded.
            if (manifestItem.latest_simv_id != "N/A")
            {
                formData.AddField("simv_id", manifestItem.latest_simv_id);
            }

            // E.g. scenarioName "Cough", language "en", region "UK" gives localScenarioFolder +
            // "Cough_en_UK.zip".
            var filename = ScenarioManager.localScenarioFolder + manifestItem.scenarioName + "_" + manifestItem.language + "_" + manifestItem.region + ".zip";
        
            //delete prospective old zip file if it exists
            if (System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
                Debug.Log("UploadScenarioRequest::Create::Deleted existing zip file");
            }
            
            Debug.Log("UploadScenarioRequest::Create::Calling CompressDir");
            // A result of 0 counts as success; any other value makes Create return null, so
            // callers must check for null before running the request.
            int result = scenario.fullDirectory.CompressDir(filename, true);
        
            if (result == 0) {
                var bytes = System.IO.File.ReadAllBytes(filename);
                bool isNewScenario = !scenario.derivesFromVersionId.HasValue;
                return new UploadScenarioRequest(
                    url, 
                    formData, 
                    bytes, 
                    manifestItem.scenarioName + "_" + manifestItem.language + "_" + manifestItem.region + ".zip", 
                    scenario,
                    isNewScenario ? "upload_new_scenario" : "update_scenario"
                );
            }
            else {
                Debug.LogError("UploadScenarioRequest::Could not compress " + scenario.fullDirectory);
                return null;
            }
        }


        protected override void HandleResponse(UnityWebRequest unityWebRequest) {
            CompleteRequest(unityWebRequest);
            var jsonBody = unityWebRequest.downloadHandler.text;

            Debug.Log(jsonBody);
            
            ScenarioUploadResponse response = null;
            try {
                // response stays null if the body is not valid JSON; the 400 branch checks for
                // that.
                response = JsonUtility.FromJson<ScenarioUploadResponse>(jsonBody);
            } catch (Exception) {
                Debug.LogError("UploadScenarioRequest::HandleResponse:: Could not parse, unexpected content: " + jsonBody);
            }

            switch (status) {
                case 200:
                    // success
                    Debug.Log("Scenario uploaded");
                    responseMessage =
                        I2.Loc.LocalizationManager.GetTranslation("Editor/Scenario uploaded");
                    Globals.sessionManager.LogAction("scenario uploaded", jsonBody);

                    Menu.DisplayErrorMessage(responseMessage, "ErrorMessage/Success");
                    
                    // The 200 branch reads response without a null check, and int.Parse needs a
                    // numeric scenario_version_id. Setting derivesFromVersionId makes the next
                    // Create for this scenario choose "update_scenario".
                    _scenario.derivesFromVersionId = int.Parse(response.scenario_version_id);
                    _scenario.scenarioManifestItem.latest_simv_id = response.scenario_version_id;
                    _scenario.scenarioManifestItem.sims_id = response.scenario_id;

                    _scenario.Save();

                    // The static flag is cleared after the links are shown, so they appear only
                    // for the upload that requested sharing.
                    if (EditScenarioMenu.isTryingToShare) {
                        Menu.OpenCopyableTextfieldBox(
                            $"<a href='pharmsim://?scenarioID={_scenario.scenarioManifestItem.sims_id}'>Load scenario in Pharmacy Simulator</a>\n" +
                            $"<a href='https://www.product-site.example/webgl?scenarioID={_scenario.scenarioManifestItem.sims_id}'>Load scenario in Web Browser</a>\n"
                        );
                        EditScenarioMenu.isTryingToShare = false;
                    }


                    // Refreshes the scenario manifest so it reflects the new version ids.
                    Globals.scenarioManager.GetManifest(true);
           

                    break;
                case 400:
                    Debug.Log("Scenario upload failed: " + responseMessage);
                    // Uses the server's message when the body parsed and has one, otherwise a
                    // fixed fallback.
                    var errorMessage = (response != null && response.message != null)
                        ? response.message
                        : "An error occured while uploading";
                    Menu.DisplayErrorMessage(errorMessage, "ErrorMessage/Upload failed");
                    break;

                case 408:
                  
                    Debug.Log("Scenario upload failed: " + responseMessage);
                    // A timeout gets an upload-specific localized message rather than
                    // DefaultHandler's generic one.
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Upload Failed Timeout"));
                        
                  
                    break;
                
                default:
                    DefaultHandler(unityWebRequest);
                    break;
            }
            
            Debug.Log("Scenario upload attempt complete: " + responseMessage);
        }

        
        // /*
        //  * Responses:
        //  * 200 success web request
        //  * 400 file transfer failed
        //  *
        //  */
        public override IEnumerator QueryServer() {
            Debug.Log($"SimWebRequestWWW::QueryServer Sending request to {serverUrl}{apiMethod}");
            
            // formData becomes the same object as wwwFormPostData, so AddBinaryData appends the
            // zip to the stored form on each call.
            var formData = new WWWForm();
            if (wwwFormPostData != null) {
                formData = wwwFormPostData;
                Debug.Log("POSTing\n" + formData.data);
            }
            formData.AddBinaryData("scenario_file", file  , filename, "application/zip");


            status = 0;
            
            // This override always shows its own task named after the zip file, separate from
            // requestTask.
            LoadTask task = ProgressBarHUD.AddTask("Upload scenario", filename, true);
            var request = wwwFormPostData != null
                ? UnityWebRequest.Post(serverUrl + apiMethod, formData)
                : UnityWebRequest.Get(serverUrl + apiMethod);
            if (Globals.authenticationInfo.sessionId == null) {
                SPDebug.Log(this, " sessionID was null!?");
            }

            var asyncOperation = request.SendWebRequest();
            while (!asyncOperation.isDone) {
                progress = asyncOperation.progress;
                task.SetProgress(asyncOperation.progress);

                // Unity treats a yielded bool as a one-frame wait, so this polls once per frame
                // like the base loop.
                yield return request.isDone;
            }

            // Completed before the status check, so the task also closes on the 404 path.
            ProgressBarHUD.CompleteTask(task);

                
            //Web requests returning error codes have _request.isNetworkError == true, but are handled by
            // the switch (http codes defined in Globals)
            var responseCode = request.responseCode;
                // Unlike the base QueryServer, this 404 path doesn't call CompleteRequest, so no
                // cookies are read for it.
                if (responseCode == 404) {
                    status = -1;
                    Debug.Log("Server did not respond! Check the url. [" + request.url + "]");
                    Menu.DisplayErrorMessage("There was a webserver error - file not found:\n" + request.error);
                } else {
                    status = responseCode;
                    HandleResponse(request);
                }
                
            

        }
        
    }

    /// <summary>
    /// Ids arrive as strings; on success scenario_version_id is parsed to an int and both are
    /// stored in the manifest item.
    /// </summary>
    internal class ScenarioUploadResponse
    {
        public string message;
        public string scenario_version_id;
        public string scenario_id;
    }
}
