/*
 * Sends an access code to the get_exam_details endpoint. On success it unwraps a JSON envelope
 * whose response field holds a second JSON document with the exam details, and hands those to the
 * exam manager to start the exam. The access code and an attempt counter are static and shared by
 * every instance, so a server error can trigger a new request with the same code through the
 * webserver manager.
 */
using System;
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class GetExamDetailsRequest : SimWebRequest
	{
		/// <summary>
		/// Shared by every instance. HandleResponse adds one after each response, whatever its
		/// status.
		/// </summary>
		public static int downloadAttempts = 0;
		protected static string accessCode = "";

		public GetExamDetailsRequest(string url, WWWForm formData) : base(url, "get_exam_details", true, formData)
		{
			
		}

		public static GetExamDetailsRequest Create(string url, string accessCode)
		{
			// Kept statically so the 500 branch below can resend the same code without a reference
			// to this instance.
			GetExamDetailsRequest.accessCode = accessCode;

			var formData = new WWWForm();
			formData.AddField("access_code", accessCode);

			return new GetExamDetailsRequest(url, formData);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, false);
			
			var content = unityWebRequest.downloadHandler.text;

			switch (status)
			{
				case SC.OK:
					Debug.Log("Exam Details Received");
					Debug.Log(content);
					var response = JsonUtility.FromJson<SuccessfulResponse>(content);
					// The envelope's response field is itself a JSON string, so it is parsed a
					// second time into ExamDetails.
					var examDetails = JsonUtility.FromJson<ExamDetails>(response.response);
					Globals.examManager.CommenceExam(examDetails);
					break;
				case SC.PRECONDITION_FAILED:
					Debug.Log("Access code not recognised");
					responseMessage = LocalizationManager.GetTranslation("ErrorMsg/Access code not recognised");
					Globals.sessionManager.LogAction("get exam details failure", "access code not recognised");
					break;
				case 500: // attempt retry download on internal server error
					// The counter is read before this response's increment. Trace: the first 500
					// sees 0 and retries, then the counter becomes 1. The second sees 1 and
					// retries, then 2. The third sees 2 and falls to DefaultHandler.
					if (downloadAttempts < 2)
					{
						Globals.webserverManager.GetExamDetails(accessCode);
						break;
					}
					DefaultHandler(unityWebRequest);
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}
			downloadAttempts++;
		}

		[Serializable]
		protected class SuccessfulResponse
		{
			public string message;
			public string response;
		}
	}
}
