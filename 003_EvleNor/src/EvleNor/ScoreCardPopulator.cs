using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using I2.Loc;

namespace EvleNor
{
	/// <summary>
	/// Fills the score card from a ScoreCardMenu: one row per score event, the points and
	/// percentage summary, a localized grade, the completion time and which follow-up buttons are
	/// shown.
	/// </summary>
	public class ScoreCardPopulator : MenuPopulator
	{
		// The parent of the Score items e.g. Content list in ScrollView
		protected Transform scoreItemsTransform;
		// The parent of the Summary Totals, Grades & Completion Time summary Items
		public Transform summaryTransform;
		
		// Reference to the menu component
		protected ScoreCardMenu menu;
		
		// The Score UI prefab
		public GameObject scoreItemPrefab;
		public GameObject followUpScenarioMessagePrefab;

		// The text gui element for the time taken to complete the scenario
		public Text timeTaken;
		// The play next scenario button
		public GameObject playNextButtonGO;

		public GameObject tryAgainButtonGO;

		public GameObject examSummaryButtonGO;

		public GameObject learningObjectivesButtonGO;
		public GameObject referencesButtonGO;

		public GameObject isBestHeader;
		
		protected void Awake()
		{
			// Score rows are parented directly to this object, so every child of it other than the
			// summary panel is treated as a score row and destroyed on each refresh.
			scoreItemsTransform = transform;
			if(summaryTransform == null)
				summaryTransform = transform.Find("SummaryPanel");

			if(scoreItemsTransform == null)
				Debug.LogError("ScoreCardPopulator::Awake::Could not find the ContentListPanel transform for the score items.");
			if(summaryTransform == null)
				Debug.LogError("ScoreCardPopulator::Awake::Could not find the SummaryPanel transform for the summary items.");
			if(scoreItemPrefab == null)
				Debug.LogError("ScoreCardPopulator::Awake::scoreItemPrefab is empty. You must set this in the inspector.");
			if(timeTaken == null)
				Debug.LogError("ScoreCardPopulator::Awake::timeTaken text field is empty. You must set this in the inspector.");
			if(playNextButtonGO == null)
				Debug.LogError("ScoreCardPopulator::Awake::PlayNextButtonGO is empty. You must set this in the inspector.");
			if(tryAgainButtonGO == null)
				Debug.LogError("ScoreCardPopulator::Awake::TryAgainButtonGO is empty. You must set this in the inspector.");
			if(examSummaryButtonGO == null)
				Debug.LogError("ScoreCardPopulator::Awake::examSummaryButtonGO is empty. You must set this in the inspector.");
		}
		
		public void SetupScoreCard(ScoreCardMenu menu)
		{
			// Keeps the menu for later use; the rows and summary are rebuilt from it on every
			// call, so this can be called again with fresh results.
			this.menu = menu;
			
			// Set up the data for the score card items and the total score & overall mark items
			referencesButtonGO.SetActive(false);
			learningObjectivesButtonGO.SetActive(false);

			// Rows are built before the summary; both read from the same menu, so their order only
			// matters for the rows cleared and recreated here.
			SetupScoreItems(menu.scoreEvents);
			SetupScoreSummary(menu.total, menu.maxScore);			
			
			// Setup the play next button
			if(ScoreCardMenu.loadScenarioID > 0 || Globals.examManager.ExamInProgress())
				playNextButtonGO.SetActive(true);
			else
				playNextButtonGO.SetActive(false);

			// Default set exam summary button to false
			examSummaryButtonGO.SetActive(false);
			
			// Get the ID for exam summary
			if(Scenario.examMode == true)
			{
				// The exam summary button is offered only in exam mode and once no exam is still
				// running, so it never appears mid-exam.
				if(Globals.examManager.ExamInProgress() == false)
				{
					examSummaryButtonGO.SetActive(true);
					// Needs to issue the close menu for score card and open exam summary
					var button = examSummaryButtonGO.GetComponent<Button>();
					// Listeners are cleared first so repeated setups never stack several
					// close/open handlers on the one button.
					button.onClick.RemoveAllListeners();
					button.onClick.AddListener(() => {
													// Close the score card and load the exam summary menu
													var score = Globals.MenuGameObject.GetComponent<ScoreCardMenu>();
													score.close();
													var summary = Globals.MenuGameObject.GetComponent<ExamSummaryMenu>();
													summary.open();
												});
				}
			}


			// Setup the try again button
			tryAgainButtonGO.SetActive(true);
			// Exam mode always hides try again, overriding the line above.
			if(Scenario.examMode == true)
				tryAgainButtonGO.SetActive(false);


			if(string.IsNullOrEmpty(Globals.scenario.references) == false)
			{
				referencesButtonGO.SetActive(true);
				// These listeners are added without clearing, so each repeated setup adds one more
				// handler and a click shows the message once per setup.
				referencesButtonGO.GetComponent<Button>().onClick.AddListener(()=>{
					Menu.DisplayErrorMessage(Globals.scenario.references, "Menus/Score/References");
				});
			}

			if(string.IsNullOrEmpty(Globals.scenario.learningObjectives) == false)
			{
				learningObjectivesButtonGO.SetActive(true);
				learningObjectivesButtonGO.GetComponent<Button>().onClick.AddListener(()=>{
					Menu.DisplayErrorMessage(Globals.scenario.learningObjectives, "Menus/Score/Learning Objectives");
				});
			}

		}
		
		/// <summary>
		/// Rebuilds the score rows. The best column header is shown only when at least one event is
		/// marked best.
		/// </summary>
		protected void SetupScoreItems(List<ScoreEvent> scoreEvents)
		{
			// Destroy any previous score elements
			for(int i = scoreItemsTransform.childCount-1 ; i >= 0 ; i--)
			{
				// Children are removed from the last index down so that removing one never shifts
				// the indices still to be visited.
				Transform child = scoreItemsTransform.GetChild(i);
				if(summaryTransform == null || !summaryTransform.IsChildOf(child))
					Destroy(child.gameObject);
			}
			
			// Create the score card elements based on the players' score events:
			bool foundBest = false;
			isBestHeader?.SetActive(true);
			foreach(ScoreEvent scoreEvent in scoreEvents)
			{
				GameObject scoreItem = Instantiate(scoreItemPrefab) as GameObject;
				scoreItem.transform.SetParent(scoreItemsTransform, false);
				
				scoreItem.transform.Find("Action").GetComponent<Text>().text = scoreEvent.context;
				scoreItem.transform.Find("Feedback").GetComponent<Text>().text = scoreEvent.score.rationale;
				scoreItem.transform.Find("Score").GetComponent<Text>().text = scoreEvent.score.score.ToString();
				Toggle t = scoreItem.transform.Find("IsBestToggle").GetComponent<Toggle>();
				t.isOn = scoreEvent.score.isBest;
				if (scoreEvent.score.isBest) foundBest = true;
				// The toggle only reports the isBest flag; the player can't change it.
				t.interactable = false;
			}
			if (! foundBest) {
				isBestHeader?.SetActive(false);
			}
			
			// A positive loadScenarioID means a follow-up scenario exists; its message is added as
			// the last row.
			if(ScoreCardMenu.loadScenarioID > 0)
				Instantiate(followUpScenarioMessagePrefab).transform.SetParent(scoreItemsTransform, false);
		}
		
		/// <summary>
		/// Shows points as "total / max", a rounded percentage, a grade and the elapsed time.
		/// Example: 35 of 40 is 87.5, rounded to 88, which gives grade "B plus".
		/// </summary>
		protected void SetupScoreSummary(int total, int max)
		{
			// Set the total score e.g. 35 / 40
			summaryTransform.Find("Points").GetComponent<Text>().text = total.ToString() + " / " + max.ToString();
			
			// Calculate the percentage
			float overallPercentage = Mathf.Round(((float)total) / ((float)max) * 100.0f);
			// A max of zero divides by zero, giving an infinite or NaN percentage.
			summaryTransform.Find("Percentage").GetComponent<Text>().text = overallPercentage.ToString() + "%";
			
			// Set the grade
			string grade = "Score Card/Grades/A plus";
			// A negative total takes the lowest grade whatever the percentage. NaN fails every
			// comparison and keeps the initial "A plus" key.
			if(total < 0)
				grade = "Score Card/Grades/F minus minus";
			else if(overallPercentage < 20)
				grade = "Score Card/Grades/F minus";
			else if(overallPercentage < 50)
				grade = "Score Card/Grades/F";
			else if(overallPercentage < 60)
				grade = "Score Card/Grades/D";
			else if(overallPercentage < 70)
				grade = "Score Card/Grades/C";
			else if(overallPercentage < 80)
				grade = "Score Card/Grades/B";
			else if(overallPercentage < 90)
				grade = "Score Card/Grades/B plus";
			else if(overallPercentage < 95)
				grade = "Score Card/Grades/A";
			else if(overallPercentage < 100)
				grade = "Score Card/Grades/A plus";
			else if(overallPercentage >= 100.0f)
				grade = "Score Card/Grades/Perfect";
			
			// Grade strings are localization keys and are only translated here.
			grade = LocalizationManager.GetTranslation(grade);			
			summaryTransform.Find("OverallMark").GetComponent<TextMeshProUGUI>().SetText(grade);
				
			// Calculate the time taken
			TimeSpan t = TimeSpan.FromSeconds(Scenario.endTime - Scenario.startTime);
			// Only minutes and seconds are shown, so whole hours are dropped. For example, 3725
			// seconds displays as 02:05.
			string answer = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
			timeTaken.text = answer;
		}
	}
}
