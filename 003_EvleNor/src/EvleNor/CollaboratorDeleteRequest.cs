/*
 * Removes a collaborator by posting its ssed_id and then follows the same flow as the add request.
 * Any 2xx reply logs the action and, when the current scenario has a version id, queues a
 * CollaboratorsListRequest to redraw the list. A 400 reply shows the server's localized message,
 * 406 and 412 show a fixed error, and any other status is logged as unexpected before
 * DefaultHandler runs.
 */
using UnityEngine;
using UnityEngine.Networking;
using EvleNor;
using EvleNor.Helpers;

namespace EvleNor
{
	public class CollaboratorDeleteRequest : SimWebRequest
	{
		public class ErrorDto
		{
			public string message;
		}
		
		private CollaboratorDeleteRequest(string url, WWWForm formPostData)
			: base(url, "delete_collaborator", false, formPostData)
		{
		}

		public static CollaboratorDeleteRequest Create(string url, string ssedId)
        {
			var formData = new WWWForm();
			// Sent exactly as given. It has the same name as the ssed_id field carried by each
			// CollaboratorItemDto in the list reply.
			formData.AddField("ssed_id", ssedId);

            return new CollaboratorDeleteRequest(url,formData);
        }

		protected override void HandleResponse(UnityWebRequest request)
        {
            CompleteRequest(request, true);

            switch (status)
            {
                case SimWebRequestConsts.SuccessOk:
				case SimWebRequestConsts.SuccessAccepted:
                case SimWebRequestConsts.SuccessCreated:
					Globals.sessionManager.LogAction("submitted collaborator delete request", "");

					//After deleting a collaborator, refresh the collaborator list
					if (Globals.scenario.derivesFromVersionId.HasValue)
					{
						// The refresh is built from the scenario's version id, so a scenario with
						// no id gets no redraw after a delete.
						WebserverManager.RunWebRequest(CollaboratorsListRequest.Create(Globals.webserverManager.ApiCallBaseUrl, Globals.scenario.derivesFromVersionId));
					}
					break;

                case SimWebRequestConsts.ClientErrorBadRequest:
					// The 400 body is parsed as ErrorDto, and its message goes through
					// SafeLocalize before it is shown.
					var errorDto = JsonUtility.FromJson<ErrorDto>(request.downloadHandler.text);
                    Menu.DisplayErrorMessage(SafeLocalize.Localize(errorDto.message), "Error");
					break;

				case SimWebRequestConsts.ClientErrorNotAcceptable:
                case SimWebRequestConsts.ClientErrorPreconditionFailed:
                    Debug.Log("Delete collaborator request failed");
					Menu.DisplayErrorMessage("Could not delete collaborator.", "Error");
                    break;

                default:
					Debug.LogError("SimWebRequest: Unintended fallthrough to default handler");
					DefaultHandler(request);
                    break;
            }
        }
	}
}
