using System.Text;
using EvleNor.Helpers;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Shows the results of the exam that ExamManager ran: each scenario's score out of its
    /// maximum, the total and the time taken.
    /// </summary>
    public class ExamSummaryMenu : Menu
    {
        public Text summaryText;

        public override void open(bool playSound = true)
        {
            ExamManager exam = Globals.examManager;
            // From the last scenario's score card the exam takes its last step: that scenario's
            // score is recorded and exam mode ends.
            if (Scenario.examMode && !exam.ExamInProgress())
                exam.ContinueExam();
            StringBuilder summary = new StringBuilder();

            // Scores are recorded per finished scenario, so a scenario cut short by the time
            // limit may have no score.
            for (int i = 0; i < exam.scenarioNames.Count; i++)
            {
                string score = i < exam.scoresAchieved.Count ? exam.scoresAchieved[i] + " / " + exam.maxScores[i] : "-";
                summary.AppendLine(exam.scenarioNames[i] + "\t" + score);
            }

            summary.AppendLine();
            summary.AppendLine(SafeLocalize.Localize("Menus/Exam/Total") + "\t" + exam.GetTotalScore() + " / " + exam.GetMaxTotal());
            summary.AppendLine(SafeLocalize.Localize("Menus/Exam/Time Taken") + "\t" + exam.totalTimeTaken.ToString("f0") + " s");
            summaryText.text = summary.ToString();

            base.open(playSound);
        }
    }
}
