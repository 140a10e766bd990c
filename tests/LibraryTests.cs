using System.IO;
using System.Linq;
using EvleNor;
using Xunit;

namespace Tests
{
    // The scenario library, driven as a user drives the pharmacy game against the server's scenarios.
    public class LibraryTests : GameTest
    {
        static string ScenarioXml(string folder) => Path.Combine(ScenarioManager.scenarioFolder, folder, "scenario.xml");

        [Fact]
        public void TheManifestListsTheSimulationsScenariosAndOnlyAPaidAccountMayPlayThePaidOne()
        {
            var account = LoggedIn();
            WaitFor(() => ScenarioManager.allScenarios.Count == 3, "the pharmacy scenarios");
            Assert.Equal(new[] { "Cough and Cold", "Hospital Tutorial Scenario", "Tutorial Scenario" }, ScenarioManager.allScenarios.Select(s => s.scenarioName).OrderBy(n => n));
            Assert.False(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Cough and Cold").canPlay);
            Assert.True(ScenarioManager.allScenarios.Where(s => s.scenarioName != "Cough and Cold").All(s => s.canPlay && !s.canEdit));

            account.SetPaidForTest();
            Do("call \"Main Menu\" LoadScenarioMenu.Refresh");
            WaitFor(() => ScenarioManager.allScenarios.Count == 3 && ScenarioManager.allScenarios.All(s => s.canPlay), "every scenario playable");
        }

        [Fact]
        public void AFreeScenarioDownloadsAndUnzipsWithItsVersionRewritten()
        {
            LoggedIn();
            WaitFor(() => ScenarioManager.allScenarios.Count == 3, "the pharmacy scenarios");
            Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Tutorial Scenario"));
            WaitFor(() => File.Exists(ScenarioXml("Tutorial Scenario_en_au")), "the unzipped scenario");
            Assert.True(Called("stream_scenario"));
            Assert.Contains("<version>1.00</version>", File.ReadAllText(ScenarioXml("Tutorial Scenario_en_au")));
        }
    }
}
