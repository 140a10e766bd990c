/*
 * Fetches the collaborators of one simulation version and publishes them through
 * CollaboratorPopulator's static state. Create sends the version id as a form field. On any 2xx
 * reply, HandleResponse parses the JSON into a CollaboratorListDto, stores it in
 * CollaboratorPopulator.collaboratorList and, if a populator instance exists, asks it to rebuild.
 * Error replies are shown through Menu.DisplayErrorMessage or passed to DefaultHandler. The add
 * and delete requests create this request after they succeed.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor {
	public class CollaboratorsListRequest : SimWebRequest
	{
        #region PublicVariables

        /// <summary>
        /// Error DTO for error handling
        /// </summary>
        public class ErrorDto
        {
            public string message;
        }

        [Serializable]
        public class CollaboratorListDto
        {
            /// <summary>
            /// JsonUtility cannot read a top-level JSON array, so the reply must be an object whose
            /// collaboratorItems key holds the array.
            /// </summary>
            public CollaboratorItemDto[] collaboratorItems;
        }

        [Serializable]
        public class CollaboratorItemDto
        {
            /// <summary>
            /// JsonUtility maps by name, so each field must match its JSON key exactly.
            /// </summary>
            public string ssed_id;
            public string usr_id;
            public string usr_name_user;
            public string usr_email;
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        private CollaboratorsListRequest(string url, WWWForm formPostData) : 
			base(url, "get_collaborators", false,formPostData)
        {
        }

        /// <summary>
        /// Create the list collaborator request
        /// </summary>
        public static CollaboratorsListRequest Create(string url, int? derivesFromSimvId)
        {
			var formData = new WWWForm();
            // A null id is sent as an empty string, which is what Nullable ToString gives when
            // there is no value.
            formData.AddField("simulation_version_id", derivesFromSimvId.ToString());

            return new CollaboratorsListRequest(url, formData);
        }

        /// <summary>
        /// Handle the web request response
        /// </summary>
        protected override void HandleResponse(UnityWebRequest request)
        {
            CompleteRequest(request, true);

            switch (status)
            {
                case SimWebRequestConsts.SuccessOk:
                case SimWebRequestConsts.SuccessAccepted:
                case SimWebRequestConsts.SuccessCreated:
                    var successDto = JsonUtility.FromJson<CollaboratorListDto>(request.downloadHandler.text);

                    // The list is stored before Populate is called, so a populator created later
                    // can still read the latest result. With no instance, the data is kept and
                    // nothing is redrawn.
                    CollaboratorPopulator.collaboratorList = successDto;
                    CollaboratorPopulator.instance?.Populate();
                    
                    break;

                case SimWebRequestConsts.ClientErrorBadRequest:
                    var errorDto = JsonUtility.FromJson<ErrorDto>(request.downloadHandler.text);
                    // The server's message is localized through SafeLocalize before it is shown.
                    Menu.DisplayErrorMessage(EvleNor.Helpers.SafeLocalize.Localize(errorDto.message), "Error");
                    break;

                case SimWebRequestConsts.ClientErrorNotAcceptable:
                case SimWebRequestConsts.ClientErrorPreconditionFailed:
                    Debug.Log("List collaborator request failed");
                    Menu.DisplayErrorMessage("Could not list collaborators", "Error");
                    break;

                default:

                    Debug.LogError("SimWebRequest: Unintended fallthrough to default handler");
                    DefaultHandler(request);

                    break;
            }
        }
	}
}
