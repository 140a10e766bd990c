/*
 * Sends a finished scenario's score to the server's "add_score" method and reacts to the reply.
 * Create turns the simulation id, scenario version id, score and time taken into a WWWForm and
 * passes them to the private constructor, which also keeps them for the success log line. The base
 * QueryServer, run as a coroutine, then calls HandleResponse. On a 200 the handler logs the action
 * and raises a local "scenariosCompleted" preference counter. In edit mode, when the server flags
 * a highest-ever score, it also offers MarkBest, which flags the score card's scores as best and
 * saves the scenario.
 */
using System;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;
using System.Globalization;

namespace EvleNor
{
    public class SaveScoreRequest : SimWebRequest
    {

        /// <summary>
        /// Kept only to build the "saved score" log entry after a 200; the request body comes from
        /// the form built in Create.
        /// </summary>
        private readonly int simulationId;
        private readonly int? scenarioVersionId;
        private readonly int scenarioScore;
        private readonly float timeTaken;

        /// <summary>
        /// Save score request. Make sure to call using StartCaroutine(result.QueryServer())
        /// </summary>
        /// <param name="url">Should be the webserverManager.ApiCallBaseUrl</param>
        /// <param name="simulationId">Equivalent to simID</param>
        /// <param name="scenarioVersionId">Equivalent to simv_id</param>
        
        private SaveScoreRequest(string url, WWWForm formData, int simulationId, int? scenarioVersionId, int scenarioScore, float timeTaken) 
            : base(url, "add_score", false, formData)
        {
            this.simulationId = simulationId;
            this.scenarioVersionId = scenarioVersionId;
            this.scenarioScore = scenarioScore;
            this.timeTaken = timeTaken;
        }
        
        /// <summary>
        /// A null simv_id is still sent, because Nullable&lt;int&gt;.ToString() returns an empty
        /// string when there is no value, so the field is posted empty.
        /// </summary>
        public static SaveScoreRequest Create(string url, int simulationId, int? simv_id, int score, float timeTaken)
        {
            var formData = new WWWForm();
        

            formData.AddField("simulationID", simulationId.ToString("G"));
            formData.AddField("simv_id", simv_id.ToString() );
            formData.AddField("scenario_score", score.ToString());
            // "f2" with the invariant culture always uses a dot and two decimals, e.g. 85.456f
            // becomes "85.46" whatever the player's locale is.
            formData.AddField("time_taken", timeTaken.ToString("f2", CultureInfo.InvariantCulture));

            return new SaveScoreRequest(
                url,
                formData,
                simulationId,
                simv_id,
                score, timeTaken
            );
        }
        
        protected override void HandleResponse(UnityWebRequest unityWebRequest)
        {
            // Runs first so the progress task, response logging and cookie handling happen for
            // every status before the switch.
            CompleteRequest(unityWebRequest);
            Debug.Log("Saving score");
            
            var jsonBody = unityWebRequest.downloadHandler.text;
            SaveScoreResponse response = null;
            try
            {
                // If parsing throws, response stays null, and the 200 branch checks for null
                // before reading isHighestEver.
                response = JsonUtility.FromJson<SaveScoreResponse>(jsonBody);
            }
            catch (Exception)
            {
                Debug.LogError("SaveScoreRequest::HandleResponse:: Could not parse, unexpected content: " + jsonBody);
            }
            
            switch (status)
            {
                case 200:
                    Debug.Log("Score saved");
                    responseMessage = LocalizationManager.GetTranslation("Score saved");
                    Globals.sessionManager.LogAction("saved score", simulationId.ToString() + "; " +  scenarioVersionId.ToString() + "; " + scenarioScore.ToString());
                    
                    //Track # of scenarios completed
                    int completed = 1;
                    if (Globals.sessionManager.HasPreference("scenariosCompleted"))
                    {
                        // The counter is stored as a string preference: absent gives "1", a stored
                        // "4" becomes "5"; int.Parse throws if the stored value is not an integer.
                        completed = int.Parse(Globals.sessionManager.GetPreference("scenariosCompleted")) + 1;
                    }
                    Globals.sessionManager.SavePreference("scenariosCompleted", completed.ToString());
                    
                    if (Scenario.editMode && response != null && response.isHighestEver)
                    {
                        // The "no" action is an empty lambda, so declining leaves the scores
                        // unchanged.
                        Menu.OpenConfirmBox("ConfirmBox/New High Score", "ConfirmBox/Mark this as best", "ConfirmBox/Yes Label", "ConfirmBox/No Label", MarkBest, () => { });
                    
                    }
                    
                    break;
                
                // 412 is handled here with a localized unknown-simulation message instead of going
                // to DefaultHandler.
                case 412:
                    Debug.Log("Invalid score posted");
                    responseMessage = SafeLocalize.Localize("ErrorMessage/Unknown Simulation");
                    break;
                
                default:
                    // Every other status, including errors, gets the shared handling in
                    // SimWebRequest.
                    DefaultHandler(unityWebRequest);
                    break;
            }
        }

        /// <summary>
        /// Sets isBest on every score event that has a score in the ScoreCardMenu, and saves the
        /// scenario only if at least one was changed; nothing happens if the menu component is
        /// missing.
        /// </summary>
        protected void MarkBest()
        {
            var menu = Globals.MenuGameObject.GetComponent<ScoreCardMenu>();
            if (menu != null)
            {
                bool anyChanged = false;
                foreach(var scoreEvent in menu.scoreEvents)
                {
                    if(scoreEvent.score != null)
                    {
                        scoreEvent.score.isBest = true;
                        anyChanged = true;
                    }
                }

                if(anyChanged)
                    Globals.scenario.Save();
            }
        }

        protected void LeaveReviewPrompt()
        {
            Menu.OpenConfirmBox("ConfirmBox/Submit review", "ConfirmBox/Would you like to submit a review", "ConfirmBox/Yes Label", "ConfirmBox/No Label", OpenReview, () => {});
        }

        /// <summary>
        /// Only records "HasRated" = 1 in PlayerPrefs.
        /// </summary>
        protected void OpenReview()
        {

            PlayerPrefs.SetInt("HasRated", 1);
           

        }


        protected void LeaveFeedbackPrompt()
        {
            Menu.OpenConfirmBox("ConfirmBox/Submit feedback?", "ConfirmBox/Would you like to submit feedback to the developers so they can improve Pharmacy Simulator in the future?", "ConfirmBox/Yes Label", "ConfirmBox/No Label", delegate() {
                // The "yes" action opens the FeedbackFormMenu on the menu object with false; the
                // "no" action does nothing.
                Globals.MenuGameObject.GetComponent<FeedbackFormMenu>().open(false);
            }, () => {});
        }

        /// <summary>
        /// JsonUtility matches JSON keys to these field names, so the names must stay as the server
        /// sends them.
        /// </summary>
        protected class SaveScoreResponse
        {
            public int simc_simv_id;
            public string simc_created_dt;
            public int simc_score;
            public int simc_usr_id;
            public int simc_id;
            public bool isHighestEver;
        }
    }
}
