/*
 * Sends a username/password login for a simulation as a form POST and maps each reply status to a
 * localized responseMessage, a session log entry and a callback. Create assembles the fields,
 * including a fixed "Windows" platform, an optional persistent flag and the build info.
 * HandleResponse then branches on status. Only a 200 reply gives the callback a DTO. Password
 * reset, forbidden, unauthorised, unknown-simulation and all other statuses pass null.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using Object = System.Object;

namespace EvleNor
{
	public class AuthenticateRequest : SimWebRequest
	{
		private const string FormFieldUsername = "player_name";
		private const string FormFieldSimulationId = "simulationID";
		private const string FormFiledPassword = "password";
		private const string FormFieldPlatform = "platform";
		private const string FormFieldPersistent = "persistent";


		/// <summary>
		/// Kept only so that the reset and failure log entries can name the account.
		/// </summary>
		private readonly string username;

		private readonly Action<AuthenticateRequest, AuthenticationResponseDto> onComplete;

		/// <summary>
		/// Static and public, so one value is shared by every request; nothing in this class writes
		/// it.
		/// </summary>
		public static float sessionStartTime;

		private AuthenticateRequest(string url, WWWForm formData, string username,
			Action<AuthenticateRequest, AuthenticationResponseDto> onComplete)
			: base(url, "player_login", false, formData)
		{
			this.username = username;
			this.onComplete = onComplete;
		}


		public static AuthenticateRequest Create(string url, string username, string password, bool persistent,
			int simulationId, Action<AuthenticateRequest, AuthenticationResponseDto> onComplete)
		{
			var formData = new WWWForm();

			formData.AddField(FormFieldUsername, username);
			formData.AddField(FormFieldSimulationId, simulationId.ToString("D"));
			formData.AddField(FormFiledPassword, password);
			formData.AddField(FormFieldPlatform, "Windows");
			// When persistent is false the field is left out entirely rather than sent as "false".
			if (persistent)
			{
				formData.AddField(FormFieldPersistent, "true");
			}

			BuildInfo.AddBuildInfoToFormData(formData);

			return new AuthenticateRequest(url, formData, username, onComplete);
		}


		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			// CompleteRequest runs before status is read, so the switch sees the state it leaves.
			CompleteRequest(unityWebRequest, true);

			var responseText = unityWebRequest.downloadHandler.text;
			switch (status)
			{
				case SimWebRequestConsts.SuccessOk:
					var responseDto = AuthenticationResponseDto.FromJson(responseText);

					responseMessage = LocalizationManager.GetTranslation("Menus/Login/Logged in");
					onComplete?.Invoke(this, responseDto);
					break;

				// A 202 means the server did a password reset instead of a login, so the callback
				// gets null even though the request succeeded.
				case SimWebRequestConsts.SuccessAccepted:
					Debug.Log("Password reset.");
					responseMessage = LocalizationManager.GetTranslation("Menus/Login/Password Reset");
					Globals.sessionManager.LogAction("password reset", username);
					onComplete?.Invoke(this, null);
					break;

				case SimWebRequestConsts.ClientErrorForbidden:
					Debug.Log("Login failed");
					responseMessage = LocalizationManager.GetTranslation("Menus/Login/Login Failure");
					Globals.sessionManager.LogAction("login failure", username);
					onComplete?.Invoke(this, null);

					break;

				case SimWebRequestConsts.ClientErrorUnauthorised:
					Debug.Log("Did not supply enough information");
					responseMessage = LocalizationManager.GetTranslation("Menus/Login/Login Failure");
					Globals.sessionManager.LogAction("login failure", username);
					onComplete?.Invoke(this, null);

					break;

				case SimWebRequestConsts.ClientErrorPreconditionFailed:
					Debug.Log("Simulation not recognised");
					responseMessage = LocalizationManager.GetTranslation("Menus/Login/Unknown Simulation");
					// Logs a fixed text instead of the username, because this failure is about the
					// simulation id, not the account.
					Globals.sessionManager.LogAction("login failure", "unknown simulation!");
					onComplete?.Invoke(this, null);

					break;

				// Statuses not listed above go to the shared DefaultHandler. The callback still
				// runs with null, so a caller waiting on it is notified on every path.
				default:
					DefaultHandler(unityWebRequest);
					onComplete?.Invoke(this, null);
					break;
			}
		}
	}
}
