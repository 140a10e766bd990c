/*
 * Registers a guest account for a simulation id and sends build information with the form. On
 * SC.CREATED it builds a localized account-created message, closes the login menu, and signs the
 * user in through Globals with the returned account details, an empty preference list and the
 * free-trial flag. A failed precondition puts the server's message in responseMessage. Other
 * statuses go to DefaultHandler.
 */
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class RegisterGuestRequest : SimWebRequest
	{
		public string playerID;

		private RegisterGuestRequest(string url, WWWForm formData) : base(url, "register_guest", true, formData)
		{
			
		}

		public static RegisterGuestRequest Create(string url, int simulationId)
		{
			var formData = new WWWForm();
			formData.AddField("simulationID", simulationId.ToString());
			BuildInfo.AddBuildInfoToFormData(formData);
			
			return new RegisterGuestRequest(url, formData);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			var content = unityWebRequest.downloadHandler.text;
			
			switch (status)
			{
				case SC.CREATED:
					var response = AuthenticationResponseDto.FromJson(content);
					// The username in the message comes from the server's reply, since a guest
					// supplies none.
					responseMessage = LocalizationManager.GetTranslation("Menus/Register/Account") + " " +
					                  response.username + " " + LocalizationManager.GetTranslation("Menus/Register/created") + "!";
					SimMainMenuSingleton.instance.LoginMenu.close(true);

					// A new guest has no saved preferences, so an empty array is passed.
					Globals.instance.OnInitialAuthenticate(response.username, response.email_address, response.session_id,
						response.player_id, response.confirmed_email, new Preference[0], response.is_free_trial);
					
					Globals.sessionManager.LogAction("registered new guest", response.username);
					Debug.Log("User " + response.username + " registered!");
					break;
				case SC.PRECONDITION_FAILED:
					var fail = JsonUtility.FromJson<Response>(content);
					responseMessage = fail.message;
					Debug.Log("User registration failed: " + responseMessage);
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}

			Debug.Log("RegisterPlayerRequest::HandleResponse Account registration attempt complete: " + responseMessage);
		}
	}
}
