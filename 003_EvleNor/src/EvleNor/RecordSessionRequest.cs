/*
 * Uploads a SessionLog as JSON, keyed by its uid, to record_session. On success the session
 * manager's log store marks that uid as received, which deletes the stored log file. A static
 * isFinished flag is cleared whenever an instance is constructed and set whenever a response is
 * handled, so it reflects only the most recent request.
 */
using System;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class RecordSessionRequest : SimWebRequest
	{
		public static bool isFinished = true; 
		private readonly SessionLog sessionData;
		
		private RecordSessionRequest(string url, WWWForm formData, SessionLog sessionData) : base(url, "record_session", false, formData)
		{
			this.sessionData = sessionData;
			isFinished = false;
		}
		
		public static RecordSessionRequest Create(string url, SessionLog sessionData)
		{
			var formData = new WWWForm();

			formData.AddField("uid", sessionData.uid);
			// The whole log is serialized with JsonUtility into one payload field, and uid is also
			// sent on its own.
			formData.AddField("payload", JsonUtility.ToJson(sessionData));

			return new RecordSessionRequest(url, formData, sessionData);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			// Set before the status is inspected, so it is true after failures too.
			isFinished = true;
			var content = unityWebRequest.downloadHandler.text;

			Debug.Log("RecordSessionRequest::HandleResponse Log save returned with " + status.ToString());

			switch (status)
			{
				case SC.OK:
					Debug.Log("Session logs saved");
					var response = JsonUtility.FromJson<Response>(content);
					responseMessage = response.message;
					Globals.sessionManager.logStore.MarkAsReceived(sessionData.uid);
					break;
				case SC.FORBIDDEN:
					Debug.Log("Not logged in: could not save logs");
					break;
				default:
					// A failure body that cannot be parsed is logged raw, and DefaultHandler runs
					// in either case.
					try
					{
						var failure = JsonUtility.FromJson<Response>(content);
						responseMessage = failure.message;
						Debug.Log("Something unexpected has occurred: " + responseMessage);
					}
					catch (Exception)
					{
						Debug.Log("RecordSessionrequest::HandleResponse::Failed to read response: " + content);
					}
					DefaultHandler(unityWebRequest);
					break;
			}
		}
	}
}
