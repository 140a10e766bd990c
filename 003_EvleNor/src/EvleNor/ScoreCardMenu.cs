/*
 * Shows the end-of-scenario score card. Opening it copies the current scenario's score events into
 * a list, sums their scores and divides by the scenario's maximum to get a percentage. It then
 * plays a win or lose track once and hands itself to a populator that fills the UI. From the card
 * the player can retry the same scenario, continue a running exam or jump to a scenario by ID, and
 * a rating can be sent to the web server.
 */
using System;
using System.Collections.Generic;
using EvleNor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvleNor {
	/// <summary>
	/// Score card menu.
	/// This menu sits as a subclass of the Menu class.
	/// </summary>
	public class ScoreCardMenu : Menu {
		// ------ VARIABLES ------

		public int total;
		public int maxScore;
		public float percentage;
		public List<ScoreEvent> scoreEvents;
		protected ScenarioManifestItem scenarioFile;
		protected Vector2 scScrollPosition = new Vector2 (0, 0);

		public ScoreCardPopulator scoreCardPopulator;

		/// <summary>
		/// This is a static variable to track whether music has already been played.
		/// This resets when the scene changes.
		/// </summary>
		public static bool hasPlayedMusic = false;
		public static int loadScenarioID = 0;

		/// <summary>
		/// Try again.
		/// This function restarts the current scenario.
		/// </summary>
		public void TryAgain () {
			close ();
			// In edit mode the player is first asked about saving: the first action runs the
			// editor preview, and the second reloads the stored scenario file.
			if (Scenario.editMode) {
				Action s = () => {
					Globals.MenuGameObject.GetComponent<EditScenarioMenu>().Preview();
				};
				Action s2 = () => {
					Scenario.StartLoadingScenario(scenarioFile);
				};
				Menu.OpenConfirmBox ("ConfirmBox/Save Before Loading Title", "ConfirmBox/Save Before Loading Message",
					"ConfirmBox/Yes Label", "ConfirmBox/No Label", s, s2);
				Menu.mainMenu.close(false, true); // forcibly close the main menu
			} else {
				Scenario.StartLoadingScenario (scenarioFile);
			}
		}

		public void ContinueToNext() {
			if (Globals.examManager.ExamInProgress() && Scenario.examMode) {
				Globals.examManager.ContinueExam();
			} else {
				// loadScenarioID is static; 0 or below means there is no follow-on scenario, and
				// the method does nothing.
				if (loadScenarioID > 0) {
					// sims_id is held as a string, so the numeric ID is converted before
					// comparing.
					ScenarioManifestItem scenarioFile2 = ScenarioManager.allScenarios.Find(x => x.sims_id == loadScenarioID.ToString());
					if (scenarioFile2 != null) {
						Scenario.StartLoadingScenario(scenarioFile2);
					} else {
						Menu.DisplayErrorMessage("Could not find scenario ID " + loadScenarioID, "Error", false);
					}
				}
			}
		}

		public override void open (bool playSound = true) {
			// A fresh list on each open, because CalculateTotals appends to scoreEvents rather
			// than replacing it.
			scoreEvents = new List<ScoreEvent> ();
			
			CalculateTotals ();

			scenarioFile = Globals.scenario.scenarioManifestItem;
			// Example: total 45 and maxScore 50 give 0.9. A negative total is clamped to 0 just
			// below.
			percentage = (float)((float)total / (float)maxScore);
			
			if (percentage < 0) {
				percentage = 0;
			}

			// hasPlayedMusic is static, so the result track plays only on the first open until the
			// flag is reset.
			if (!hasPlayedMusic) {
				// Strictly above 0.8 plays the win track. Exactly 80% plays the lose track.
				if (percentage > 0.8f) {
					Globals.musicPlayer.Play ("Win1");
				} else {
					Globals.musicPlayer.Play ("Lose1");
				}
				hasPlayedMusic = true;
			}
            base.open();
            if (scoreCardPopulator!=null) {
    			scoreCardPopulator.SetupScoreCard(this);    
            } else {
                Debug.LogError("ScoreCardMenu::open::No ScoreCardPopulator on the scorecard canvasUI!");
            }
		}

		/// <summary>
		/// Sends the rating together with the current simulation ID to the configured API base URL.
		/// </summary>
		public void SaveRating(int r) {
			WebserverManager.RunWebRequest(SaveRatingRequest.Create(Globals.webserverManager.ApiCallBaseUrl, Globals.webserverManager.simulationID, r));
		}

		public void CalculateTotals() {
			total = 0;
			if (Globals.scenario.scoreEvents != null && Globals.scenario.scoreEvents.Count > 0) {
				foreach (KeyValuePair<string, ScoreEvent> entry in Globals.scenario.scoreEvents) {
					scoreEvents.Add(entry.Value);
					total = total + entry.Value.score.score;
				}
			}
			// The maximum is read straight from the scenario, not summed from the events.
			maxScore = Globals.scenario.maxScore;
		}
	}
}
