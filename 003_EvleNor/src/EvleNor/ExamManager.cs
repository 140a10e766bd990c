/*
 * Runs a fixed list of scenarios as one timed exam. CommenceExam resets all progress and asks for
 * confirmation. On yes, WaitForScenariosReady waits for the scenario manifest, then ContinueExam
 * loads the first scenario and the time-limit coroutine starts. Each later ContinueExam call
 * records the score, maximum and duration of the scenario just played, then OnExamReady loads the
 * next one, or clears Scenario.examMode once the list is exhausted. The static examDetails, the
 * index, and the parallel score lists are the shared state that GetTotalScore and GetMaxTotal sum
 * for the summary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvleNor.Helpers;

namespace EvleNor {
    public class ExamManager : MonoBehaviour {
        /// <summary>
        /// Static, so every ExamManager sees the same exam; while it is null, ExamInProgress
        /// reports false.
        /// </summary>
        public static ExamDetails examDetails;
        protected int currentScenarioIndex;
        public List<string> scenarioNames = new List<string>();
        public List<int> scoresAchieved = new List<int>();
        public List<int> maxScores = new List<int>();
        public float totalTimeTaken;
        public float examStartTime;
        /// <summary>
        /// Handle to the running time-limit coroutine, kept so a restarted exam can stop the
        /// previous timer.
        /// </summary>
        private Coroutine timeLimitTimer;

        public void CommenceExam(ExamDetails examDetails) {
            // Without stopping it, an earlier exam's timer could force-finish the new exam.
            if (timeLimitTimer != null) {
                StopCoroutine(timeLimitTimer);
                timeLimitTimer = null;
            }
            currentScenarioIndex = 0;
            scenarioNames.Clear();
            scoresAchieved.Clear();
            maxScores.Clear();
            totalTimeTaken = 0;
            examStartTime = 0;

            ExamManager.examDetails = examDetails;
            // A num_attempts of 0 is shown as the localized "unlimited" text rather than the
            // number.
            var attemptsText = examDetails.num_attempts != 0 ? examDetails.num_attempts.ToString() : SafeLocalize.Localize("Menus/Exam/Unlimited");
            var examIntro = SafeLocalize.Localize("Menus/Exam/Start Exam Intro")+"\n\n"+ SafeLocalize.Localize("Menus/Exam/Num Scenarios")+"\t"+ examDetails.scenario_list.Length +"\n"+SafeLocalize.Localize("Menus/Exam/Time Limit")+"\t"+examDetails.time_limit+"\n"+SafeLocalize.Localize("Menus/Exam/Num Attempts")+"\t\t"+attemptsText+"\n\n"+SafeLocalize.Localize("Menus/Exam/Ready to start");
            // Nothing is loaded until the yes callback runs; the no callback is empty, so
            // declining leaves the reset state with no scenario started.
            Menu.OpenConfirmBox("ConfirmBox/Commence Exam Title", examIntro, "ConfirmBox/Yes Label", "ConfirmBox/No Label", 
                delegate () {
                    StartCoroutine(WaitForScenariosReady());
                },
                delegate () {
                }
            );
        }

        public void ContinueExam() {

            // Results are recorded only when a scenario just ran in exam mode; the score card
            // totals are computed first so total and maxScore are current, and each entry lines up
            // with the same index in maxScores.
            if (Scenario.examMode) {
                var scoreCardMenu = Globals.MenuGameObject.GetComponent<ScoreCardMenu>();
                scoreCardMenu.CalculateTotals();

                Globals.examManager.scoresAchieved.Add(scoreCardMenu.total);
                Globals.examManager.maxScores.Add(scoreCardMenu.maxScore);

                Globals.examManager.totalTimeTaken += (Scenario.endTime - Scenario.startTime);
            } 

            
            StartCoroutine(OnExamReady());

        }
        

        /// <summary>
        /// True while the index points at an unplayed entry; with three scenarios, index 3 returns
        /// false.
        /// </summary>
        public bool ExamInProgress() {
            if (examDetails == null || examDetails.scenario_list == null) return false;
            return (currentScenarioIndex < examDetails.scenario_list.Length);
        }

        public ScenarioManifestItem NextScenario() {
            // Post-increment moves the index past this entry even when the lookup fails, which is
            // why OnExamReady's error log reads index - 1; Find returns null when no sims_id
            // matches the id's string form.
            int id = examDetails.scenario_list[currentScenarioIndex++];
            return ScenarioManager.allScenarios.Find((x) => x.sims_id == id.ToString());
        }

        // Wait until Scenario list is downloaded and then prepare the first exam scenario
        protected IEnumerator WaitForScenariosReady() {
            // Polls every 0.1 seconds until the manifest has downloaded, since NextScenario
            // searches allScenarios.
            while (!ScenarioManager.downloadedManifest)
                yield return new WaitForSeconds(0.1f);
            ContinueExam();
            // The clock starts after the first scenario has begun loading, so the time limit
            // counts from that point.
            examStartTime = Time.time;
            timeLimitTimer = StartCoroutine(ExamTimeLimitTimer());
        }

        protected IEnumerator ExamTimeLimitTimer() {
            // Wait for one second - and then check time limit has not been reached
            yield return new WaitForSeconds(1);
            // Checks once a second; it ends when exam mode is switched off or the elapsed time
            // exceeds time_limit (for example, with a limit of 600, after the first check past 600
            // seconds).
            while (Scenario.examMode && Time.time-examStartTime <= examDetails.time_limit)
                yield return new WaitForSeconds(1);
            if (!Scenario.examMode)
                yield break;
            // Force end to exam - and inform user
            for (int i = currentScenarioIndex; i <= examDetails.scenario_list.Length + 1; i++)
                ContinueExam();
            
            // Only an Ok label is given; confirming opens the exam summary menu.
            Menu.OpenConfirmBox("ErrorMessage/Out of time heading", "ErrorMessage/Ran out of time", "Menus/Ok" ,"", 
                delegate () {
                    var examSummmaryMenu = Globals.MenuGameObject.GetComponent<ExamSummaryMenu>();
                examSummmaryMenu.open(true);
            },
                delegate () {
                }
            );
        }
       

        /// <summary>
        /// All work happens before the single yield, in one frame: either the next scenario starts
        /// loading in exam mode, or exam mode is turned off because the list is finished or the
        /// scenario is missing.
        /// </summary>
        protected IEnumerator OnExamReady() {
            if (ExamInProgress()) {
                var scenario = NextScenario();

                if (scenario != null) {
                    Scenario.examMode = true;
                    Scenario.StartLoadingScenario(scenario);
                    // A missing scenario adds no name, so scenarioNames can be shorter than the
                    // exam's scenario list.
                    scenarioNames.Add(scenario.scenarioName);
                } else {
                    Scenario.examMode = false; 
                    Menu.DisplayErrorMessage("Could not load next scenario in exam - has the exam been setup correctly?", "Error", false);
                    Debug.LogError("ExamManager::OnExamReady::Could not load next scenario - does it exist? " + examDetails.scenario_list[currentScenarioIndex - 1]);
                }
            }
            else
            {
                
                    Scenario.examMode = false;
            }
            
            yield return null;

        }

        /// <summary>
        /// Sums the per-scenario scores; it is 0 before any scenario has been recorded.
        /// </summary>
        public int GetTotalScore() {
            int totalScore = 0;
            foreach (int newscore in scoresAchieved) {
                totalScore += newscore;
            }
            return totalScore;
        }
        public int GetMaxTotal() {
            int totalMax = 0;
            foreach (int maxscore in maxScores) {
                totalMax += maxscore;
            }
            return totalMax;
        }
    }
}
