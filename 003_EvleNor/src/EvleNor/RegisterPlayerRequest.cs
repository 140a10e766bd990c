/*
 * Registers a named player with username, names, email, password and simulation id, plus build
 * information. On SC.CREATED it signs the user in through Globals using the account details from
 * the reply, which stay available in deserializedResponse. The optional callback gets the status
 * and responseMessage at the end of each branch. Callers therefore learn the outcome whether
 * registration succeeded, failed a precondition or went through DefaultHandler.
 */
using System;
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class RegisterPlayerRequest : SimWebRequest
	{
		public string playerID;
		public AuthenticationResponseDto deserializedResponse;

		private readonly string username;
		private readonly string password;
		/// <summary>
		/// Optional and may be null; every call goes through ?.Invoke.
		/// </summary>
		private readonly Action<long, String> callback;
		
		private RegisterPlayerRequest(string url, WWWForm formData, string username, string password, Action<long, String> callback) : base(url, "register_player", true, formData)
		{
			this.username = username;
			this.callback = callback;
			this.password = password;
		}

		public static RegisterPlayerRequest Create(string url, string username, string firstName, string lastName, string email,
			string password, int simulationId, Action<long, String> callback = null)
		{
			var formData = new WWWForm();
			// A fixed request name sent with every registration.
			formData.AddField("request", "createuser");
			formData.AddField("player_name", username);
			formData.AddField("email", email);
			formData.AddField("simulationID", simulationId.ToString());
			formData.AddField("first_name", firstName);
			formData.AddField("last_name", lastName);
			formData.AddField("password", password);
			BuildInfo.AddBuildInfoToFormData(formData);

			return new RegisterPlayerRequest(url, formData, username, password, callback);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			
			var content = unityWebRequest.downloadHandler.text;
			
			switch (status)
			{
				case SC.CREATED:
					deserializedResponse = AuthenticationResponseDto.FromJson(content);
					
					SimMainMenuSingleton.instance.LoginMenu.close(true);
					// Uses the username given to Create, not the one in the reply.
					responseMessage = LocalizationManager.GetTranslation("Menus/Register/Account") + " " +
					                  username + " " + LocalizationManager.GetTranslation("Menus/Register/created") + "!";

					Globals.instance.OnInitialAuthenticate(deserializedResponse.username, deserializedResponse.email_address,
						deserializedResponse.session_id, deserializedResponse.player_id, deserializedResponse.confirmed_email, new Preference[0],
						deserializedResponse.is_free_trial);
					
					Globals.sessionManager.LogAction("registered new player", username);
					Debug.Log("User " + username + " registered!");
					// Invoked after sign-in, so the callback sees the user already authenticated.
					callback?.Invoke(status, responseMessage);
					break;
				case SC.PRECONDITION_FAILED:
					var fail = JsonUtility.FromJson<Response>(content);
					responseMessage = fail.message;
					Debug.Log("User registration failed: " + responseMessage);
					callback?.Invoke(status, responseMessage);
					break;
				default:
					DefaultHandler(unityWebRequest);
					// Runs after DefaultHandler, so it receives whatever responseMessage
					// DefaultHandler left.
					callback?.Invoke(status, responseMessage);
					break;
			}
			Debug.Log("RegisterPlayerRequest::HandleResponse Account registration attempt complete: " + responseMessage);
			
		}
	}
}
