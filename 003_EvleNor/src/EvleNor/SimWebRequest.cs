/*
 * Base for every request the game sends to the web server API. A subclass supplies the API method
 * name, whether to show a progress bar and, optionally, form data. The form data decides between
 * POST and GET to serverUrl + apiMethod. QueryServer runs as a coroutine and updates progress each
 * frame. When the request is done, it handles a 404 itself or stores the HTTP code in status and
 * calls the virtual HandleResponse. Overrides call CompleteRequest first, which closes the
 * progress task, logs the body and stores session cookies. They then switch on status and pass the
 * codes they don't handle to DefaultHandler. status and responseMessage are public so a caller
 * holding the request object can read the outcome.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
    /// <summary>
    /// A work-in-progress parent class for all the different ways our game needs to communicate to the web server.
    /// </summary>
    public abstract class SimWebRequest
    {
        // Something about routing the output of JS console.log in the non-Editor builds causes UnityEngine.exe to place output in the Menu Debug overlay.
        // Since we don't want that there, we override the debug message and stay silent
        protected const string DebugMethod = "";
        
        /// <summary>
        /// 0 while the request is in flight, -1 after a 404, otherwise the HTTP response code.
        /// </summary>
        public long status = 0;
        public string responseMessage;
        public float progress = 0;
        public byte[] payload;
        
        /// <summary>
        /// Set only when useProgressBar is true; CompleteRequest and DefaultHandler complete it
        /// under the same condition.
        /// </summary>
        protected LoadTask requestTask = null;

        protected readonly string serverUrl;
        protected readonly string apiMethod = null;
        protected readonly WWWForm wwwFormPostData = null;
        private readonly bool useProgressBar;

        /// <summary>
        /// With no form data, QueryServer sends a GET.
        /// </summary>
        protected SimWebRequest(string url, string apiMethod, bool useProgressBar)
        {
            serverUrl = url;
            this.useProgressBar = useProgressBar;
            this.apiMethod = apiMethod;
            wwwFormPostData = null;
            
            progress = 0;
        }

        protected SimWebRequest(string url, string apiMethod, bool useProgressBar, WWWForm formData)
        {
            serverUrl = url;
            this.useProgressBar = useProgressBar;
            this.apiMethod = apiMethod;
            wwwFormPostData = formData;
            progress = 0;

        }
        
        /// <summary>
        /// Queries a webserver, shows an error message if no response is received from the server, and updates the progress bar
        /// </summary>
        public virtual IEnumerator QueryServer()
        {
            // Read only for the null warning below; the session travels in cookies.
            var sessionId = Globals.authenticationInfo?.sessionId;
            Debug.Log($"SimWebRequestWWW::QueryServer Sending request to {serverUrl}{apiMethod}");
            
            // Replaced by the stored form when there is one; when there isn't, the request is a
            // GET and this empty form is not used.
            var formData = new WWWForm();
            if (wwwFormPostData != null)
            {
                formData = wwwFormPostData;
            }
        
            // Reset so a reused request object reads as in flight again.
            status = 0;
            var request = wwwFormPostData != null
                ? UnityWebRequest.Post(serverUrl + apiMethod, formData)
                : UnityWebRequest.Get(serverUrl + apiMethod);
            // UnityWebRequest.timeout is in seconds, so a request is abandoned after 30 seconds
            // without completing.
            request.timeout = 30;
            if (sessionId == null)
            {
                SPDebug.Log(this, " sessionID was null!?");
            }

            if (useProgressBar)
            {
                requestTask = ProgressBarHUD.AddTask("Sending request", apiMethod, true);
            }
            var asyncOperation = request.SendWebRequest();
            // yield return null resumes on the next frame, so progress is sampled once per frame
            // until the operation is done.
            while (!asyncOperation.isDone)
            {
                progress = asyncOperation.progress;
                if (useProgressBar)
                {
                    requestTask.SetProgress(progress);
                }
                yield return null;
            }

            //Web requests returning error codes have _request.isNetworkError == true, but are handled by
            // the switch (http codes defined in Globals)
            var responseCode = request.responseCode;
            // A 404 bypasses HandleResponse, so subclasses never see it; CompleteRequest is
            // called for it directly.
            if (responseCode == 404)
            {
                // For a 404 the status is -1 rather than 404, so handlers that switch on 404 never
                // match it.
                status = -1;
                CompleteRequest(request);
                Debug.Log("Server did not respond! Check the url. [" + request.url + "]");
                Menu.DisplayErrorMessage("There was a webserver error - file not found:\n" + request.error);
            }
            else
            {
                status = responseCode;
                HandleResponse(request);
            }

        }

        /// <summary>
        /// Default response handling only finalises the request; overrides decide what each status
        /// means.
        /// </summary>
        protected virtual void HandleResponse(UnityWebRequest unityWebRequest)
        {
            CompleteRequest(unityWebRequest);
        }

        
        #region Utility Functions
        
        /// <summary>
        /// Closes the progress task, optionally logs the body, and reads Set-Cookie to keep the
        /// persistent login token in PlayerPrefs and the session id in Globals.authenticationInfo.
        /// </summary>
        protected void CompleteRequest(UnityWebRequest unityWebRequest, bool logOutput = true)
        {
            if (useProgressBar) {
                ProgressBarHUD.CompleteTask(requestTask);
            }
            
            if (logOutput)
            {
                Debug.Log("Response: " + unityWebRequest.downloadHandler.text); 
            }

            var cookieHeader = unityWebRequest.GetResponseHeader("Set-Cookie");
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                // If this cookie has been deleted, don't overwrite the saved session token
                var newToken = parseSetCookiesHeader(cookieHeader, "sg_persistent_login", 39);
                if (newToken != null && !newToken.Contains("deleted"))
                {
                    PlayerPrefs.SetString("persistent_login_token", newToken);
                    Debug.Log("Saved new persistent token");
                }

                // Session cookie values are read as exactly 32 characters.
                var newSessionId = parseSetCookiesHeader(cookieHeader, "ci_session_sg", 32);
                if (newSessionId != null)
                {
                    // The new session id is dropped if no authentication info exists yet.
                    if (Globals.authenticationInfo != null)
                    {
                        Globals.authenticationInfo.sessionId = newSessionId;
                        Debug.Log("Received new session Id");
                    }
                }
            }
        }

        /// <summary>
        /// Handles any response the specific request does not handle itself
        /// </summary>
        protected void DefaultHandler(UnityWebRequest unityWebRequest)
        {
            // Storing the raw body in responseMessage lets callers show or inspect it after an
            // error.
            responseMessage = unityWebRequest.downloadHandler.text;
            Debug.Log($"SimWebRequest::DefaultHandler::Was invoked response:[{responseMessage}] apiMethod:[{apiMethod}] status:[{status}]");
            if (useProgressBar)
            {
                ProgressBarHUD.CompleteTask(requestTask);
            }
            
            switch (status)
            {
                case 400:
                    Menu.DisplayErrorMessage(responseMessage);
                    break;
                
                case 401:
                    Debug.LogWarning($"Web request received response with code {status}");
                    // 401 and 403 both log the player out and reset the progress bar count; they
                    // differ only in the flag passed to Logout.
                    Globals.sessionManager.Logout(true);
                    ProgressBarHUD.ResetCount();
                    break;
                
                case 403:
                    Debug.LogWarning($"Web request received response with code {status}");
                    Globals.sessionManager.Logout(false);
                    ProgressBarHUD.ResetCount();
                    break;
                
                case 408:
                    Debug.Log("SimWebRequest::DefaultHandler::Request Timeout " + unityWebRequest.url);
                    Menu.DisplayErrorMessage("Request Timed Out - server did not respond in a timely fashion [" + status + "]");
                    break;

                case 410:
                    Debug.Log("SimWebRequest::DefaultHandler::Server is gone " + unityWebRequest.url);
                    Menu.DisplayErrorMessage("Server reports resource is gone - you probably need to update your client [" + status + "]");
                    break;
                
                case 500:
                    Debug.Log("SimWebRequest::DefaultHandler::Internal server error " + unityWebRequest.url);
                    Menu.DisplayErrorMessage("Server has suffered an error - if this error persists, please report this to the developers at support@support-desk.example\n[" + status + "]");
                    break;

                default:
                    Debug.Log("SimWebRequest::DefaultHandler::Generic error attempting " + unityWebRequest.url + " [" + status + "]");
                    // The message shown depends on whether the server sent a body: the body when
                    // there is one, otherwise the request URL.
                    if (!string.IsNullOrEmpty(responseMessage))
                    {
                        SPDebug.Log(this, "A web request error has occurred [" + status + "] " + responseMessage + " - " + unityWebRequest.url);
                        Menu.DisplayErrorMessage(I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Server not responding") + "\n" + responseMessage);
                        Globals.sessionManager.LogAction("[failure] " + unityWebRequest.url, "unknown error! " + responseMessage);
                    }
                    else
                    {
                        Debug.Log($"Something unexpected has occurred: null response message [{status} {unityWebRequest.error}] ");
                        Menu.DisplayErrorMessage(I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Server not responding") + "\n" + unityWebRequest.url);
                        Globals.sessionManager.LogAction("[failure] " + unityWebRequest.url, "unknown error! Null response message");
                    }

                    break;
            }
        }

        #endregion
        
        #region Protected Classes/Structs

        [System.Serializable]
        protected class Response
        {
            public string message;
        }

        #endregion
        
        #region Static Helper Methods

        /// <summary>
        /// Returns the fixed number of characters right after "key=", e.g. key "ci_session_sg",
        /// length 32 returns the 32 characters that follow "ci_session_sg=". Returns null when the
        /// key is absent, and Substring throws if fewer than length characters remain.
        /// </summary>
        public static string parseSetCookiesHeader(string setCookiesHeader, string key, int length)
        {
            if (setCookiesHeader.Contains(key))
            {
                int matchLocation = setCookiesHeader.IndexOf(key + "=");
                return setCookiesHeader.Substring(matchLocation + key.Length + 1, length);
            }

            return null;
        }
        
        #endregion
    }
}
