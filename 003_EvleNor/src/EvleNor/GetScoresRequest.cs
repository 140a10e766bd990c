/*
 * Requests a page of high scores for a scenario, copies the totals, scenario name and score array
 * from the JSON reply into public fields, then tells the requesting HighScoresMenu that scores
 * arrived. Optional form fields are sent only when given: scenario_version when non-empty, paging
 * values when above zero. Any status other than SC.OK goes to DefaultHandler, and the menu is not
 * notified.
 */
using System;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class GetScoresRequest : SimWebRequest
	{
		public int total_rows;
		public int total_filtered_rows;
		public string scenario_name;
		public int results_per_page;
		public HighScore[] highScores;
		/// <summary>
		/// The menu that receives ReportScoresReceived once the fields are filled.
		/// </summary>
		protected HighScoresMenu requesting;

		[Serializable]
		protected class SuccessfulResponse
		{
			public string total_rows;
			public string total_filtered_rows;
			public string scenario_name;
			public string results_per_page;
			public HighScore[] scores;
		}
		
		private GetScoresRequest(string url, WWWForm formData, HighScoresMenu requesting) : base(url, "get_scores", true, formData)
		{
			this.requesting = requesting;
		}

		public static GetScoresRequest Create(string url, int simulationId, string scenarioName, string scenarioVersion,
			int resultsPerPage, int resultsPage, HighScoresMenu requesting)
		{
			var formData = new WWWForm();
			formData.AddField("simulationID", simulationId.ToString("G"));
			formData.AddField("scenario_name", scenarioName);
			if (!string.IsNullOrEmpty(scenarioVersion))
			{
				formData.AddField("scenario_version", scenarioVersion);
			}
			// Zero or a negative value leaves the field out of the form entirely.
			if (resultsPerPage > 0)
			{
				formData.AddField("results_per_page", resultsPerPage.ToString());
			}
			if (resultsPage > 0)
			{
				formData.AddField("results_page", resultsPage.ToString());
			}
			
			return new GetScoresRequest(url, formData, requesting);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			var content = unityWebRequest.downloadHandler.text;

			if (status == SC.OK)
			{
				Debug.Log("Scores retrieved");
				var response = JsonUtility.FromJson<SuccessfulResponse>(content);

				// Re-reads the scores array from the raw text. The index of the quoted key plus 8
				// lands after its closing quote, and plus 1 skips the colon. So for
				// ..."scores":[{...}]} the substring starts at [, and TrimEnd strips the trailing
				// } characters, leaving the bare array for JsonHelper.
				response.scores = JsonHelper.getJsonArray<HighScore>(content.Substring(content.IndexOf("\"scores\"") + 9).TrimEnd('}'));

				// The reply carries counts as strings; int.Parse throws a FormatException if one
				// is not a whole number.
				this.total_rows = int.Parse(response.total_rows);
				this.total_filtered_rows = int.Parse(response.total_filtered_rows);
				this.scenario_name = response.scenario_name;
				this.highScores = response.scores;

				Globals.sessionManager.LogAction("retrieved high scores", this.scenario_name);
				Debug.Log("total_rows: " + this.total_rows + " total_filtered_rows: " + this.total_filtered_rows + "scenario_name: " + this.scenario_name + "highScores.Length: " + this.highScores.Length);

				// Called only after every field is set, so the menu can read them right away.
				requesting.ReportScoresReceived();
			}
			else
			{
				DefaultHandler(unityWebRequest);
			}
			
			Debug.Log("GetScoresRequest::HandleResponse Get Scores attempt complete: " + responseMessage);
		}
	}
}
