/*
 * Calls logout, clears the cookie cache kept by UnityWebRequest, then logs the outcome.
 * SC.UNAUTHORIZED and SC.FORBIDDEN only raise warnings, and other non-OK statuses go to
 * DefaultHandler.
 */
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class LogoutRequest : SimWebRequest
	{
		public string playerID;
		
		public LogoutRequest(string url) : base(url, "logout", false)
		{
			
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			
			// Runs before the status check, so local cookies are cleared even when the server
			// reports an error.
			UnityWebRequest.ClearCookieCache();
			
			var content = unityWebRequest.downloadHandler.text;

			switch (status)
			{
				case SC.OK:
					Debug.Log("Logged out successfully");
					Debug.Log(content);
					break;
				case SC.UNAUTHORIZED:
					Debug.LogWarning($"LogoutRequest request received response with code {status} !!! HOW?");
					break;
				case SC.FORBIDDEN:
					Debug.LogWarning($"Web request received response with code {status} !!! HOW?");
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}
		}
	}
}
