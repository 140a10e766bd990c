/*
 * Asks the server's "website_login" method for a one-time login token with a GET request and opens
 * urlToOpen in the browser. On 200 the token is appended as a loginToken query parameter. On 412
 * the URL is opened without a token. Other statuses go to DefaultHandler.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
    public class WebsiteLoginRequest : SimWebRequest
    {
        private string loginToken;
        private readonly string urlToOpen;

        public WebsiteLoginRequest(string url, string urlToOpen)
        :base(url, "website_login", false)
        {
            this.urlToOpen = urlToOpen;
        }

        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            CompleteRequest(unityWebRequest);
            var body = unityWebRequest.downloadHandler.text;

            switch (status)
            {
                case 200:
                    var dto = JsonUtility.FromJson<SuccessfulResponse>(body);
                    loginToken = dto.token;
                    Debug.Log("Received login token");
                    // With no urlToOpen the token is kept in loginToken and nothing is opened.
                    if (!string.IsNullOrEmpty(urlToOpen))
                    {
                        var extraArgJoiner = "?loginToken=";
                        // Chooses the joiner from an existing query string: "page" becomes
                        // "page?loginToken=abc", while "page?x=1" becomes
                        // "page?x=1&loginToken=abc".
                        if (urlToOpen.Contains("?"))
                        {
                            extraArgJoiner = "&loginToken=";
                        }
                        Application.OpenURL(urlToOpen + extraArgJoiner + loginToken);
                        
                    }
                    
                    break;
                    
                case 412:
                    Application.OpenURL(urlToOpen);

                    break;
                
                default:
                    DefaultHandler(unityWebRequest);
                    break;
            }
        }

        /// <summary>
        /// Hides the namespace-level SuccessfulResponse in this class and adds the token to the
        /// inherited message field.
        /// </summary>
        [Serializable]
        protected class SuccessfulResponse : Response
        {
            public string token;
        }
    }
}
