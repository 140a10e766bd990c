/*
 * Sends a rating for the current scenario to the rating endpoint. The scenario version is taken
 * from the latest_simv_id of Globals.scenario's manifest item. On success it logs the simulation
 * id, rating and version together; an unknown simulation sets a localized error message.
 */
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class SaveRatingRequest : SimWebRequest
	{
		private readonly int simulationId;
		private readonly int scenarioVersionId;
		private readonly int rating;
		
		private SaveRatingRequest(string url, WWWForm formData, int simulationId, int scenarioVersionId, int rating) : base(url, "rating", false, formData)
		{
			this.simulationId = simulationId;
			this.scenarioVersionId = scenarioVersionId;
			this.rating = rating;
		}

		public static SaveRatingRequest Create(string url, int simulationId, int rating)
		{
			var formData = new WWWForm();
			formData.AddField("simulationID", simulationId.ToString("G"));
			// Read from global state, so a scenario must be loaded before Create is called.
			formData.AddField("simv_id", Globals.scenario.scenarioManifestItem.latest_simv_id);
			formData.AddField("rating", rating.ToString());
			
			// The same id is parsed to an int for logging. int.Parse throws a FormatException if
			// it is not a whole number, before any request object exists.
			return new SaveRatingRequest(url, formData, simulationId, int.Parse(Globals.scenario.scenarioManifestItem.latest_simv_id), rating);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);

			switch (status)
			{
				case SC.OK:
					Debug.Log("Rating saved");
					// The localized text is left in responseMessage for the caller to show.
					responseMessage = LocalizationManager.GetTranslation("Score Card/Rating saved");
					Globals.sessionManager.LogAction("saved rating", simulationId.ToString() + "; " + rating.ToString() + "; " + scenarioVersionId.ToString());
					break;
				case SC.PRECONDITION_FAILED:
					Debug.Log("Simulation not recognised");
					responseMessage = LocalizationManager.GetTranslation("Menus/Login/Unknown Simulation");
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}
			// Runs for every status and logs whatever responseMessage holds at that point.
			Debug.Log("SaveScoreRequest::HandleResponse Score save attempt complete: " + responseMessage);
		}
	}
}
