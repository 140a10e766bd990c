/*
 * Streams a scenario from stream_scenario, passing simv_id and sim_id in the endpoint's query
 * string, and keeps the raw downloaded bytes in payload on success. A forbidden reply and an
 * unknown simulation are both shown to the user as errors; for the unknown simulation the main
 * menu is reopened first and the failure is logged.
 */
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class GetScenarioRequest : SimWebRequest
	{
		public GetScenarioRequest(string url, string simv_id, string sim_id) : base(url, "stream_scenario?simv_id=" + simv_id + "&sim_id=" + sim_id, true)
		{
			
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			switch (status)
			{
				case SC.OK:
					Debug.Log("Scenario Received");
					// Raw bytes rather than text, so whoever reads payload decodes the scenario
					// itself.
					payload = unityWebRequest.downloadHandler.data;
					break;
				case SC.FORBIDDEN:
					Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Scenario Unauthorized"), "Error");
					break;
				case SC.PRECONDITION_FAILED:
					Debug.Log("Simulation not recognised");
					responseMessage = LocalizationManager.GetTranslation("Unknown simulation");
					Menu.mainMenu.open(true);
					Menu.DisplayErrorMessage(responseMessage, "Error");
					Globals.sessionManager.LogAction("login failure", "unknown simulation!");
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}
		}
	}
}
