/*
 * Posts a collaborator's username or email together with a simulation version id. On any 2xx reply
 * it logs the action and queues a new CollaboratorsListRequest so the shown list reflects the
 * change. A 400 reply carries a JSON message that is localized and shown. Replies 406 and 412 show
 * a fixed error, and every other status is logged as unexpected and passed to DefaultHandler.
 */
using UnityEngine;
using UnityEngine.Networking;
using EvleNor;
using EvleNor.Helpers;

namespace EvleNor
{
	public class CollaboratorAddRequest : SimWebRequest
	{
		/// <summary>
		/// Matches the body of a 400 reply; JsonUtility fills message by matching the field name.
		/// </summary>
		public class ErrorDto
        {
            public string message;
        }

		private CollaboratorAddRequest(string url, WWWForm formPostData)
			: base(url, "add_collaborator", false, formPostData)
		{
		}

		public static CollaboratorAddRequest Create(string url, string usernameOrEmail, int? derivesFromSimvId)
        {
			var formData = new WWWForm();
			formData.AddField("username_or_email", usernameOrEmail);
			// For a null id, Nullable ToString returns an empty string, so the field is sent empty
			// instead of being left out.
			formData.AddField("simulation_version_id", derivesFromSimvId.ToString());

            return new CollaboratorAddRequest(url,formData);
        }

		protected override void HandleResponse(UnityWebRequest request)
        {
            CompleteRequest(request, true);

            switch (status)
            {
                case SimWebRequestConsts.SuccessOk:
				case SimWebRequestConsts.SuccessAccepted:
                case SimWebRequestConsts.SuccessCreated:
					Globals.sessionManager.LogAction("submitted collaborator add request", "");

					//After adding a collaborator, refresh the collaborator list
					if (Globals.scenario.derivesFromVersionId.HasValue)
					{
						// The refresh uses the current scenario's version id, not the id passed to
						// Create, and it is skipped when the scenario has none.
						WebserverManager.RunWebRequest(CollaboratorsListRequest.Create(Globals.webserverManager.ApiCallBaseUrl, Globals.scenario.derivesFromVersionId));
					}
					break;

                case SimWebRequestConsts.ClientErrorBadRequest:
					// Read only for 400, since that is the one status whose body is parsed as an
					// error message.
					var errorDto = JsonUtility.FromJson<ErrorDto>(request.downloadHandler.text);
                    Menu.DisplayErrorMessage(SafeLocalize.Localize(errorDto.message), "Error");
                    break;

				case SimWebRequestConsts.ClientErrorNotAcceptable:
                case SimWebRequestConsts.ClientErrorPreconditionFailed:
                    Debug.Log("Add collaborator request failed");
					Menu.DisplayErrorMessage("Could not add collaborator.", "Error");
                    break;

                default:
					Debug.LogError("SimWebRequest: Unintended fallthrough to default handler");
					DefaultHandler(request);
                    break;
            }
        }
	}
}
