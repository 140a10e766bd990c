using System.IO;
using System.Linq;
using EvleNor;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The play jobs, driven as a user drives the pharmacy game: load a scenario, talk, interact, end
    // and score, high scores, exams, deep links.
    public class PlayTests : GameTest
    {
        // A scenario saved under LocalScenarios: a patient at the counter, a greeting that scores and
        // a goodbye, offered once greeted, that ends the scenario.
        const string Scenario = @"<scenario><meta><region>au</region><language>en</language><authors>Training team</authors>
  <name>Play Test Scenario</name><description>Talk to the patient at the counter.</description><scene>Pharmacy</scene>
  <version>1.00</version><spawn></spawn><max_score>10</max_score><learning_objectives>Greet the patient.</learning_objectives>
  <references></references><difficulty>0</difficulty><role>4</role><timeLimit>LIMIT</timeLimit><roles><role name='Pharmacist' difficulty='0'/></roles></meta>
  <actions><interact_response npcid='player' command='take' object='Pen' explicit='' target=''>
    <response id='pen1'><score modifier='2'>Picked up the pen</score></response></interact_response></actions>
  <NPCs><NPC id='patient1' name='Pat' class='patient' avatar='middle_aged_man'><examine>A man waiting at the counter.</examine>
    <spawn atLoad='True'>Counter</spawn><voice name='en-AU-Standard-B' ssmlGender='MALE' naturalSampleRateHertz='24000' languageCode='en-AU'/>
    <dialog>
      <option id='greet'><class>Greeting</class><text>Hello, how can I help?</text><dependencies></dependencies><roles><pharmacist/></roles>
        <response id='greet1'><speech npcid='patient1'><line><text>I have a headache.</text></line></speech><score modifier='5'>Greeted the patient</score></response></option>
      <option id='bye'><class>Greeting</class><text>Goodbye.</text><dependencies>player.patient1.greet</dependencies><roles><pharmacist/></roles>
        <response id='bye1'><event>end_scenario</event></response></option>
    </dialog></NPC></NPCs></scenario>";

        const string Options = "Main Menu/PharmacyDialogMenu/Scroll View/Viewport/Options";

        // Logs in and loads the local scenario, as its item in the scenario list does.
        void Play(int timeLimit = 0, bool gamerControls = true)
        {
            Registered("secret1").preferences["gamerControls"] = gamerControls ? "1" : "0";
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            var dir = ScenarioManager.localScenarioFolder + "Play Test Scenario_en_au";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "/scenario.xml", Scenario.Replace("LIMIT", timeLimit.ToString()));
            EvleNor.Scenario.SetEditMode(false);
            EvleNor.Scenario.StartLoadingScenario(Globals.scenarioManager.FindLocalScenarios().Single());
            WaitFor(() => EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the scenario loaded");
            if (Menu<ErrorMenu>().isOpen) Do("click \"Main Menu/ErrorMenu/okButton\""); // no product database for the region yet
        }

        static Conversationalist Patient => Conversationalist.allConversationalists["patient1"];

        [Fact]
        public void LoadAndPlayAScenarioThenReloadItsScene()
        {
            Play();
            Assert.Equal("Pharmacy", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("Counter Spawn Point", Patient.spawnPoint + " Spawn Point");
            Assert.Equal("Female Pharmacist(Clone)", Globals.playerManager.avatar.name);
            Assert.NotNull(EvleNor.Scenario.scenarioTimeManager);

            Patient.gameObject.transform.position = new Vector3(40, 0, 40);
            var patient = Patient.gameObject;
            EvleNor.Scenario.StartLoadingScenario(Globals.scenario.scenarioManifestItem);
            WaitFor(() => Conversationalist.allConversationalists.ContainsKey("patient1") && Patient.gameObject != patient, "the patient again");
            Assert.Equal(new Vector3(5, 0, 8), Patient.transform.position);
        }

        [Fact]
        public void TalkToThePatientThroughTheDialogMenu()
        {
            Play();
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.True(Menu<DialogMenu>().isOpen);
            var screen = Actions.Show();
            Assert.Contains("Tab Greeting", screen);
            Assert.Contains("Hello, how can I help?", screen);
            Assert.DoesNotContain("Goodbye.", screen);

            Do("click \"" + Options + "/Dialog Option greet\"");
            Assert.Equal("I have a headache.", Patient.npcText.textRenderer.text);
            Assert.Equal(5, Globals.scenario.runningScoreTotal);
            Assert.Contains("Goodbye.", Actions.Show());
        }

        [Fact]
        public void InteractWithAnObjectThroughTheContextMenu()
        {
            Play(gamerControls: false);
            Do("click Pen");
            Assert.True(Globals.contextMenu.isOpen);
            var menu = Actions.Show();
            foreach (var action in new[] { "examine", "take", "use", "look at" }) Assert.Contains(": Functions/" + action, menu);

            Do("click \"Context Menu\" Functions/take");
            Assert.True(EvleNor.Scenario.usedEvents.ContainsKey("player.pen.take"));
            Assert.Equal(2, Globals.scenario.runningScoreTotal);
            Assert.Contains(Globals.playerManager.inventory, o => o.objectName == "Pen");
        }

        [Fact]
        public void EndTheScenarioSeeTheScoreCardAndTryAgain()
        {
            Play();
            Do("click \"" + Patient.gameObject.name + "\"");
            Do("click \"Main Menu/PharmacyDialogMenu\" \"Hello, how can I help?\"");
            Do("click \"Main Menu/PharmacyDialogMenu\" Goodbye.");
            WaitFor(() => Menu<ScoreCardMenu>().isOpen, "the score card");
            var card = Actions.Show();
            Assert.Contains("Points: 5 / 10", card);
            Assert.Contains("Feedback: Greeted the patient", card);
            WaitFor(() => Account().preferences.TryGetValue("scenariosCompleted", out var n) && n == "1", "scenariosCompleted counted");
            lock (server.accounts) Assert.Contains(server.scores, s => s["user"] == Account().id && s["scenario_score"] == "5");

            Do("call \"Main Menu\" PharmacyScoreCardMenu.TryAgain");
            WaitFor(() => !Globals.scenario.scenarioEnded && EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the scenario again");
            Assert.Equal(0, Globals.scenario.runningScoreTotal);
        }

        [Fact]
        public void TheTimeLimitEndsTheScenario()
        {
            Play(timeLimit: 2);
            Assert.False(Globals.scenario.scenarioEnded);
            actions.Settle(3);
            Assert.True(Globals.scenario.scenarioEnded);
            WaitFor(() => Menu<ScoreCardMenu>().isOpen, "the score card");
        }
    }
}
