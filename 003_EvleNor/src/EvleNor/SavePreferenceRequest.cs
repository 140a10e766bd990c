/*
 * Saves one named preference value to save_preference. The name and value are also kept on the
 * instance so the saved pair can be logged once the server confirms it. A forbidden reply is
 * logged as not being signed in, and other failures go to DefaultHandler.
 */
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class SavePreferenceRequest : SimWebRequest
	{
		private readonly string name;
		private readonly string value;
		
		private SavePreferenceRequest(string url, WWWForm formData, string name, string value) : base(url, "save_preference", false, formData)
		{
			this.name = name;
			this.value = value;
		}

		public static SavePreferenceRequest Create(string url, string name, string value)
		{
			var formData = new WWWForm();
			formData.AddField("name", name);
			formData.AddField("value", value);
			
			return new SavePreferenceRequest(url, formData, name, value);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);

			switch (status)
			{
				case SC.OK:
					// Logged only on SC.OK, so the session log records only values the server
					// accepted.
					Debug.Log("SavePreferenceRequest::HandleResponse Preference saved: " + name + ": " + value);
					Globals.sessionManager.LogAction("saved preference", name + ": " + value);
					break;
				case SC.FORBIDDEN:
					Debug.Log("Not logged in: could not save preference");
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}
		}
	}
}
