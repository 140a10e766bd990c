/*
 * Abstract MonoBehaviour that holds the player and simulation ids and builds the API base URL from
 * the server URL a subclass provides. Its convenience methods create a request with
 * ApiCallBaseUrl, start its QueryServer coroutine and return the request, so callers can poll
 * status and responseMessage. SavePreference and SaveScore return null without sending anything
 * when the username or version id is missing. SetScenarioModerated shows an error and returns null
 * when the version id is missing.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace EvleNor
{
    public abstract class WebserverManager : MonoBehaviour
    {
        // Platform variable used for logging info on web DB at login
        public const string Platform = "Windows";
        public string playerID;
        public int simulationID;

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool offline = true;
        
        #region URL Properties
        
        // Main server url
        protected abstract string ProductionServerUrl { get; }
        

        // The url from which we build all requests to server API; Derived from ProductionServerUrl
        public string ServerUrl => ProductionServerUrl; 
        /// <summary>
        /// "api/" is appended directly, so ServerUrl needs its own trailing slash; each request
        /// then appends its method name, e.g. "api/add_score".
        /// </summary>
        public string ApiCallBaseUrl => ServerUrl + "api/";
        
        #endregion URL Properties

        #region Methods to Call Webserver
        
        /// <summary>
        /// Runs the given web request as a coroutine on the webserver manager
        /// </summary>
        public static void RunWebRequest(SimWebRequest webRequest)
        {
            // Static, so the coroutine always runs on Globals.webserverManager, not on the
            // instance the call came through.
            Globals.webserverManager.StartCoroutine(webRequest.QueryServer());
        }

        // Convenience methods not relying on the webRequest to pass itself in.
        
        /// <summary>
        /// Query the Webserver to save a user preference
        /// </summary>
        public SavePreferenceRequest SavePreference(string name, string value)
        {
            // Preferences are only sent for a logged-in username; otherwise no request is made and
            // null is returned.
            if (string.IsNullOrEmpty(Globals.sessionManager.username))
            {
                return null;
            }
        
            var request = SavePreferenceRequest.Create(ApiCallBaseUrl, name, value);
            RunWebRequest(request);

            return request;
        }
        
        public SaveScoreRequest SaveScore(int? simv_id, int score)
        {
            // Unuploaded scenarios have no version id, so no score is sent and null is returned.
            if (!simv_id.HasValue)
            {
                return null;
            }
            
            // Time taken is the difference of the two Scenario timestamps, e.g. start 10.0 and end
            // 95.5 give 85.5, posted as "85.50".
            var request = SaveScoreRequest.Create(ApiCallBaseUrl, simulationID, simv_id, score, Scenario.endTime - Scenario.startTime );
            StartCoroutine(request.QueryServer());
            
            return request;
        }

        public ScenarioModeratedRequest SetScenarioModerated(int? simv_id, bool isModerated, string reason)
        {
            if (!simv_id.HasValue)
            {
                // Unlike SaveScore, this case also tells the player why nothing was sent.
                Menu.DisplayErrorMessage("Cannot moderate scenario that has not been uploaded to the server.");
                return null;
            }
            
            var request = ScenarioModeratedRequest.Create(ApiCallBaseUrl, simv_id, isModerated, reason);

            StartCoroutine(request.QueryServer());
            
            return request;
        }

        /// <summary>
        /// The remaining methods are virtual so a subclass can replace how each request is built or
        /// run.
        /// </summary>
        public virtual WebsiteLoginRequest WebsiteLogin(string urlToOpen)
        {
            var request = new WebsiteLoginRequest(ApiCallBaseUrl, urlToOpen);

            StartCoroutine(request.QueryServer());

            return request;
        }
        
        public virtual LicenseRedemptionRequest RedeemLicense(Product product)
        {
            var request = LicenseRedemptionRequest.Create(ApiCallBaseUrl, simulationID, product);
            
            StartCoroutine(request.QueryServer());

            return request;
        }
        
        public virtual GetExamDetailsRequest GetExamDetails(string accessCode)
        {
            var request = GetExamDetailsRequest.Create(ApiCallBaseUrl, accessCode);
            
            StartCoroutine(request.QueryServer());

            return request;
        }
        
        #endregion Methods to Call Webserver
    }
}
