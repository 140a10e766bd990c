/*
 * Drives the game end to end through text commands: Do clicks, calls, picks and presses keys,
 * WaitFor polls until a condition holds, and Actions.Show returns the visible screen as text for
 * assertions. Most tests start with Play, which writes the gamerControls preference to a
 * registered account before logging in, loads the tutorial from the scenario list and closes the
 * objectives popup. Other tests store their own simulations and set simulationID before logging
 * in, or start scenarios from deep links that the separate LinkReader process writes into the
 * config directory named by XDG_CONFIG_HOME. Reads and writes of the shared server's scores,
 * ratings and library happen under lock (server.accounts).
 */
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
        /// <summary>
        /// The scroll view that holds the dialog's option buttons; tests append "/Dialog Option
        /// &lt;id&gt;" to click one option by its id.
        /// </summary>
        const string Options = "Main Menu/PharmacyDialogMenu/Scroll View/Viewport/Options";

        // Logs in and loads the server's free tutorial from the scenario list; the learning
        // objectives show first.
        void Play(bool gamerControls = true)
        {
            // The preference goes on the server's account record before LogIn, so the game already
            // has it when the session starts; tests that click objects, the floor and context
            // menus pass false.
            Registered("secret1").preferences["gamerControls"] = gamerControls ? "1" : "0";
            LogIn("secret1", false);
            // The manifest arrives after login, so the scenario list is only opened once it
            // contains the tutorial.
            WaitFor(() => ScenarioManager.allScenarios.Any(s => s.scenarioName == "Tutorial Scenario"), "the manifest");
            Do("click \"Main Menu/MainMenu/LoadScenarioButton\"");
            // Filters the list first, because the next click's path names a ScenarioItem clone and
            // not a particular scenario.
            Do("call \"Main Menu\" LoadScenarioMenu.SetSearchTerm community");
            Do("click \"Main Menu/LoadScenarioMenu/ScenarioList/ScenarioItem(Clone)/HeaderLine/LoadScenarioButton\"");
            // The "scenario.loaded" event marks the end of loading; tests wait for it before they
            // touch the scene's objects.
            WaitFor(() => EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the scenario loaded");
            Assert.Contains("Greet the customer, ask about the symptoms", Actions.Show());
            // Closes the popup that shows the learning objectives, so later clicks reach the
            // scene.
            Do("click \"Main Menu/ErrorMenu/okButton\"");
        }

        /// <summary>
        /// Looked up on every use rather than cached, because reloading a scenario replaces the
        /// patient's object, as the reload test checks.
        /// </summary>
        static Conversationalist Patient => Conversationalist.allConversationalists["patient1"];

        [Fact]
        public void LoadAndPlayAScenarioThenReloadItsScene()
        {
            Play();
            Assert.Equal("Pharmacy", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // spawnPoint holds the name without its " Spawn Point" suffix; the suffix is added to
            // compare with the scene object's full name.
            Assert.Equal("Counter Spawn Point", Patient.spawnPoint + " Spawn Point");
            Assert.Equal("Female Pharmacist(Clone)", Globals.playerManager.avatar.name);
            Assert.NotNull(EvleNor.Scenario.scenarioTimeManager);

            // The pen is moved away before the reload; afterwards the same object is back at (5,
            // 1, 7), so reloading resets its position without recreating it.
            var pen = GameObject.Find("Pen");
            pen.transform.position = new Vector3(40, 0, 40);
            var patient = Patient.gameObject;
            EvleNor.Scenario.StartLoadingScenario(Globals.scenario.scenarioManifestItem);
            // The key check guards the lookup while the NPC table is rebuilt, and the reference
            // check tells the new patient from the one held before the reload.
            WaitFor(() => Conversationalist.allConversationalists.ContainsKey("patient1") && Patient.gameObject != patient, "the patient again");
            Assert.Same(pen, GameObject.Find("Pen"));
            Assert.Equal(new Vector3(5, 1, 7), pen.transform.position);
        }

        [Fact]
        public void TalkToThePatientThroughTheDialogMenu()
        {
            Play();
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.True(Menu<DialogMenu>().isOpen);
            var screen = Actions.Show();
            Assert.Contains("Tab Greeting", screen);
            Assert.Contains("Hello, how can I help you today?", screen);
            // The questions tab is not yet offered, so its option must not show before the
            // greeting.
            Assert.DoesNotContain("Do you have any other symptoms?", screen);

            Do("click \"" + Options + "/Dialog Option greet\"");
            Assert.Equal("Hi. I have had a headache since this morning.", Patient.npcText.textRenderer.text);
            // The greeting alone takes the score from 0 to 4.
            Assert.Equal(4, Globals.scenario.runningScoreTotal);
            Assert.Contains("Tab Questions", Actions.Show());
            Do("click \"Main Menu/PharmacyDialogMenu/TabGroupLayout/Tab Questions\"");
            Assert.Contains("Do you have any other symptoms?", Actions.Show());
            Do("click \"" + Options + "/Dialog Option symptoms\"");
            WaitFor(() => Menu<ImageMenu>().isOpen, "the response's image");
            // The image's width and credit text are compared as one tuple, so a failure shows both
            // values.
            Assert.Equal((64, "EvleNor"), (Menu<ImageMenu>().uiImage.texture.width, Menu<ImageMenu>().CC_AuthorName.text));
        }

        [Fact]
        public void InteractWithAnObjectThenFindItInTheInventoryAndLookAtIt()
        {
            Play(gamerControls: false);
            Do("click Pen");
            Assert.True(Globals.contextMenu.isOpen);
            var menu = Actions.Show();
            // Context menu entries appear on screen as ": Functions/<name>"; all four must be
            // offered for the pen.
            foreach (var action in new[] { "examine", "take", "use", "look at" }) Assert.Contains(": Functions/" + action, menu);

            Do("click \"Context Menu\" Functions/take");
            Assert.True(EvleNor.Scenario.usedEvents.ContainsKey("player.pen.take"));
            // Taking the pen scores 1 point and puts the pen in the inventory.
            Assert.Equal(1, Globals.scenario.runningScoreTotal);
            Assert.Contains(Globals.playerManager.inventory, o => o.objectName == "Pen");

            Do("call \"Main Menu\" InventoryMenu.open true");
            // A filter that does not match the pen must leave no inventory button; the "pen"
            // filter then leaves the clone that the next click targets.
            Do("call \"Main Menu\" InventoryMenu.Filter cup");
            Assert.DoesNotContain("inventoryButtonPrefab(Clone)", Actions.Show());
            Do("call \"Main Menu\" InventoryMenu.Filter pen");
            Do("click \"Main Menu/InventoryMenu/populator/inventoryButtonPrefab(Clone)\"");
            Assert.True(Globals.contextMenu.isOpen);
            Do("click \"Context Menu\" \"Functions/look at\"");
            Assert.True(Menu<ImageMenu>().isOpen);
            // Assert.Same checks that the menu shows the very texture the pen's component holds,
            // not merely an equal one.
            Assert.Same(GameObject.Find("Pen").GetComponent<TakeableObject>().visualInspectionImage, Menu<ImageMenu>().uiImage.texture);
        }

        [Fact]
        public void ClickTheFloorToWalkAlsoFromTheNavigationMenu()
        {
            Play(gamerControls: false);
            var player = Globals.playerManager.avatar.transform;
            Do("click Floor");
            // The floor starts at (10, 0, 10), and the player must walk there; a distance under 1
            // allows for the player stopping near the point.
            WaitFor(() => Vector3.Distance(player.position, new Vector3(10, 0, 10)) < 1, "the player at the clicked point");

            GameObject.Find("Floor").transform.position = new Vector3(14, 0, 6); // another point of the floor: the earlier target is not it
            Do("call \"Main Menu\" WaypointNavigationMenu.open true");
            // Opening the navigation menu enables its own camera, so the next floor click goes
            // through the menu's view.
            Assert.True(GameObject.Find("NavMenu Camera").GetComponent<Camera>().enabled);
            Do("click Floor");
            WaitFor(() => Vector3.Distance(player.position, new Vector3(14, 0, 6)) < 1, "the player at the clicked point again");
        }

        [Fact]
        public void CallATelephoneNPCFromThePhone()
        {
            // Stores simulation 6 with one scenario whose only NPC is a telephone caller, spawned
            // at load, with a single greeting option.
            LibraryTests.Stored(6, "Phone Call", npcs: "<NPC id=\"caller1\" name=\"Dr Lee\" class=\"telephone\" avatar=\"telephone\"><examine>A doctor on the phone.</examine><spawn atLoad=\"True\">telephone</spawn><dialog>"
                + "<option id=\"hello\"><class>Greeting</class><text>Pharmacy, how can I help?</text><dependencies></dependencies><roles><pharmacist /></roles>"
                + "<response id=\"hello1\"><speech npcid=\"caller1\"><line><text>It is Dr Lee, about a prescription.</text></line></speech></response></option></dialog></NPC>");
            Globals.webserverManager.simulationID = 6;
            Registered("secret1").preferences["gamerControls"] = "0";
            LogIn("secret1", false);
            // Simulation 6 holds only the stored scenario, so the manifest is complete once it
            // lists one scenario.
            WaitFor(() => ScenarioManager.allScenarios.Count == 1, "the manifest");
            EvleNor.Scenario.StartLoadingScenario(ScenarioManager.allScenarios[0]);
            WaitFor(() => EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the scenario loaded");
            Do("click Phone");
            // Console output is captured while the call builds the dialog; the finally restores
            // the runner's console even if Do fails.
            var log = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(log);
            // The half-second wait keeps the dialog's build inside the captured output.
            try { Do("click \"Context Menu\" \"Functions/call Dr Lee\""); Do("wait 0.5"); }
            finally { System.Console.SetOut(console); }
            Assert.DoesNotContain("Exception", log.ToString()); // the dialog's tabs are selected as built
            Assert.True(Menu<DialogMenu>().isOpen);
            Assert.Contains("Pharmacy, how can I help?", Actions.Show());
        }

        [Fact]
        public void TutorialMessagesShowWhileTutorialModeIsOn()
        {
            Play(gamerControls: false);
            // Tutorial messages show as "[tutorial] Tutorial/<text>"; using the sink clears the
            // first and shows the next.
            Assert.Contains("[tutorial] Tutorial/Wash your hands here", Actions.Show());
            Do("click Sink");
            Assert.DoesNotContain("Wash your hands", Actions.Show());
            Assert.Contains("[tutorial] Tutorial/Take the pen to make notes", Actions.Show());

            Do("call \"Main Menu\" AccessibilitySettingsMenu.TutorialOff");
            Assert.DoesNotContain("[tutorial]", Actions.Show());
            // Turning tutorial mode off also saves "0" to the account's tutorialMode preference;
            // turning it on again shows the first message again.
            Assert.Equal("0", Account().preferences["tutorialMode"]);
            Do("call \"Main Menu\" AccessibilitySettingsMenu.TutorialOn");
            Assert.Contains("[tutorial] Tutorial/Wash your hands here", Actions.Show());
        }

        [Fact]
        public void EndTheScenarioSeeTheScoreCardAndPlayTheFollowUp()
        {
            Play();
            Do("click \"" + Patient.gameObject.name + "\"");
            // Options are clicked by their visible text here rather than by path.
            Do("click \"Main Menu/PharmacyDialogMenu\" \"Hello, how can I help you today?\"");
            Do("click \"Main Menu/PharmacyDialogMenu\" \"Thank you, goodbye.\"");
            WaitFor(() => Menu<ScoreCardMenu>().isOpen, "the score card");
            var card = Actions.Show();
            // The 4 points come from the greeting; the goodbye option ends the scenario.
            Assert.Contains("Points: 4 / 20", card);
            Assert.Contains("Feedback: Greeted the customer", card);
            // The completed count and the score reach the server after the score card opens, so
            // they are polled.
            WaitFor(() => Account().preferences.TryGetValue("scenariosCompleted", out var n) && n == "1", "scenariosCompleted counted");
            lock (server.accounts) Assert.Contains(server.scores, s => s["user"] == Account().id && s["scenario_score"] == "4");

            Assert.Contains("button Main Menu/PharmacyScoreCardMenu/PlayNextButton", card);
            Do("call \"Main Menu\" PharmacyScoreCardMenu.SaveRating 5");
            // The rating is polled until the server's library holds 5 for this account.
            WaitFor(() => { lock (server.accounts) return server.store.WithVersion(1).ratings.TryGetValue(Account().id, out var r) && r == 5; }, "the rating saved");
            lock (server.accounts) server.store.WithVersion(1).ratings.Remove(Account().id); // the shared server's library as the other tests see it

            Do("call \"Main Menu\" PharmacyScoreCardMenu.ContinueToNext");
            // ContinueToNext loads the follow-up scenario, which plays in the Hospital scene.
            WaitFor(() => Globals.scenario.scenarioManifestItem.scenarioName == "Hospital Tutorial Scenario" && EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the follow-up scenario");
            Assert.Equal("Hospital", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void HighScoresOfAScenarioAndItsVersion()
        {
            // A simulation of the test's own: a second scenario with scores of two versions.
            LibraryTests.Stored(5, "Unscored");
            // Storing "Scored" twice adds a "2.00" version to the same scenario; Latest gives each
            // version's record, whose simvId ties a score to that version.
            var versions = new[] { LibraryTests.Stored(5, "Scored").Latest, LibraryTests.Stored(5, "Scored", "2.00").Latest };
            Globals.webserverManager.simulationID = 5;
            var account = LoggedIn();
            lock (server.accounts)
                foreach (var (version, points) in new[] { (versions[0], "7"), (versions[1], "5") })
                    server.scores.Add(new System.Collections.Generic.Dictionary<string, string> { ["simulationID"] = "5", ["simv_id"] = version.simvId.ToString(), ["scenario_score"] = points, ["time_taken"] = "60", ["user"] = account.id, ["created_dt"] = "2026-01-01 10:00:00" });
            WaitFor(() => ScenarioManager.allScenarios.Count == 2, "the manifest");
            Do("call \"Main Menu\" MainMenu.openSubMenu HighScoresMenu");
            // The dropdown index is looked up by name, so the test does not depend on the
            // manifest's order.
            Do("pick \"Main Menu/HighScoresMenu/ScenariosDropdown\" " + ScenarioManager.allScenarios.FindIndex(s => s.scenarioName == "Scored"));
            Do("call \"Main Menu\" HighScoresMenu.RefreshScores");
            var board = Actions.Show();
            Assert.Contains("/Player: " + name, board);
            Assert.Contains("/Score: 7", board);
            // The versions dropdown opens on the first version, 1.00, whose score is 7.
            Assert.Contains("dropdown Main Menu/HighScoresMenu/versionsDropdown = 1.00 [0: 1.00, 1: 2.00]", board);

            // Picking index 1 selects 2.00, so the board must show its 5 and no longer the 7.
            Do("pick \"Main Menu/HighScoresMenu/versionsDropdown\" 1");
            Do("call \"Main Menu\" HighScoresMenu.RefreshScores");
            board = Actions.Show();
            Assert.Contains("/Score: 5", board);
            Assert.DoesNotContain("/Score: 7", board);
        }

        [Fact]
        public void TheHospitalGameChecksThePatientsVitalsUntilTheTimeLimitEndsItsScenario()
        {
            // Runs the hospital game, which has its own manifest and scenarios.
            Start("hospital");
            Registered("secret1").preferences["gamerControls"] = "0";
            LogIn("secret1", false);
            WaitFor(() => ScenarioManager.allScenarios.Any(s => s.scenarioName == "Ward Admission"), "the hospital manifest");
            EvleNor.Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Ward Admission"));
            WaitFor(() => EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the scenario loaded");
            // The objectives popup is closed only if this scenario opened one.
            if (Menu<ErrorMenu>().isOpen) Do("click \"Main Menu/ErrorMenu/okButton\"");
            Assert.Equal(0.5f, GameObject.Find("Bed 1/Pillow").GetComponent<Animator>().GetFloat("depressed"));

            Do("click Sink");
            Do("click \"Context Menu\" \"Functions/wash hands\"");
            // Washing hands at the sink leaves the player with no hand germs.
            Assert.Equal(0, Globals.playerManager.GetHandGerms());
            Do("click \"Vitals Monitor\"");
            Do("click \"Context Menu\" \"Functions/check temperature\"");
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.Equal("Temperature: 38.2", Globals.gameText.text);
            // Checking the temperature on the monitor and then clicking the patient shows 38.2 and
            // brings the score to 5.
            Assert.Equal(5, Globals.scenario.runningScoreTotal);
            // The hospital's player carries a thermometer: used from the inventory, then on the patient.
            Do("call \"Main Menu\" InventoryMenu.open true");
            // The inventory's only button is clicked, then the patient, which raises the patient's
            // temperature event.
            Do("click \"Main Menu/InventoryMenu/populator/inventoryButtonPrefab(Clone)\"");
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.True(EvleNor.Scenario.usedEvents.ContainsKey("player.temperature.patient1"));

            // Advances the engine by 60 seconds per step for at most 11 steps (660 seconds),
            // stopping as soon as the scenario ends at its time limit.
            for (var minutes = 0; minutes < 11 && !Globals.scenario.scenarioEnded; minutes++) EngineLoop.Step(60);
            WaitFor(() => Menu<ScoreCardMenu>().isOpen, "the score card at the time limit");
            Do("call \"Main Menu\" ScoreCardMenu.TryAgain");
            WaitFor(() => !Globals.scenario.scenarioEnded && EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the scenario again");
            // TryAgain reloads the same scenario and starts its score again from 0.
            Assert.Equal(0, Globals.scenario.runningScoreTotal);
        }

        // LinkReader as a user runs it: it writes the link where the running game looks for it.
        void RunLinkReader(string link)
        {
            // LinkReader.dll runs in its own dotnet process, with XDG_CONFIG_HOME pointing at the
            // test's data directory, where the game looks for links.
            var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "LinkReader.dll"));
            start.ArgumentList.Add(link);
            start.Environment["XDG_CONFIG_HOME"] = data;
            using var process = System.Diagnostics.Process.Start(start);
            // Output is read to its end before WaitForExit, so a full output pipe cannot block the
            // child process.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }

        [Fact]
        public void ALinkLoadsItsScenarioAlsoWhenItComesBeforeTheManifest()
        {
            // This process gets the same config directory, so the running game finds the file that
            // LinkReader writes.
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", data);
            // The link is written before login, so it exists before the manifest does; the game
            // must still load scenario 1 once the manifest arrives.
            RunLinkReader("pharmsim://?scenarioID=1");
            Registered("secret1");
            LogIn("secret1", false);
            WaitFor(() => Globals.scenario.scenarioManifestItem.scenarioName == "Tutorial Scenario" && EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the linked tutorial");

            // A second link while a scenario runs switches to scenario 2, in the Hospital scene.
            RunLinkReader("pharmsim://?scenarioID=2");
            WaitFor(() => Globals.scenario.scenarioManifestItem.scenarioName == "Hospital Tutorial Scenario" && EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the linked hospital tutorial");
            Assert.Equal("Hospital", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        // Talks a scenario's patient through its first option and the one that ends it; the score card follows.
        void TalkToTheEnd(string dialog, string first, string last)
        {
            // Closes the objectives popup and leaves the main menu, either of which would block
            // the click on the patient.
            if (Menu<ErrorMenu>().isOpen) Do("click \"Main Menu/ErrorMenu/okButton\""); // the learning objectives
            if (Menu<EvleNor.MainMenu>().isOpen) Do("key Escape"); // back to the scenario
            Do("click \"" + Patient.gameObject.name + "\"");
            Do($"click \"Main Menu/{dialog}\" \"{first}\"");
            Do($"click \"Main Menu/{dialog}\" \"{last}\"");
            WaitFor(() => Menu<ScoreCardMenu>().isOpen, "the score card");
        }

        [Fact]
        public void AnExamCodePlaysTheExamsScenariosInTurnThenItsSummary()
        {
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", data);
            LoggedIn();
            // The manifest is complete before the exam link is written.
            WaitFor(() => ScenarioManager.downloadedManifest, "the manifest");
            RunLinkReader("pharmsim://?examAccessCode=PHARM-EXAM-1");
            // An exam code first opens a confirmation box introducing the exam; its OK starts the
            // first scenario in exam mode.
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the exam's introduction");
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            WaitFor(() => EvleNor.Scenario.examMode && Globals.scenario.scenarioManifestItem.scenarioName == "Tutorial Scenario" && EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the exam's first scenario");
            TalkToTheEnd("PharmacyDialogMenu", "Hello, how can I help you today?", "Thank you, goodbye.");
            // Exam score cards offer no way to try the scenario again.
            Assert.DoesNotContain("TryAgainButton", Actions.Show());

            Do("call \"Main Menu\" PharmacyScoreCardMenu.ContinueToNext");
            WaitFor(() => Globals.scenario.scenarioManifestItem.scenarioName == "Hospital Tutorial Scenario" && EvleNor.Scenario.usedEvents.ContainsKey("scenario.loaded"), "the exam's second scenario");
            TalkToTheEnd("PharmacyDialogMenu", "Hello, I am the ward pharmacist. Which medicines do you take at home?", "Thank you, I will check it with your doctor.");
            Do("click \"Main Menu/PharmacyScoreCardMenu/ExamSummaryButton\"");
            Assert.True(Menu<ExamSummaryMenu>().isOpen);
            var summary = Menu<ExamSummaryMenu>().summaryText.text;
            // Each scenario's line shows its points out of its maximum; the total adds both, 4 + 5
            // = 9 out of 20 + 10 = 30.
            Assert.Contains("Tutorial Scenario\t4 / 20", summary);
            Assert.Contains("Hospital Tutorial Scenario\t5 / 10", summary);
            Assert.Contains("\t9 / 30", summary);
            // Exam mode is off once the summary has been shown.
            Assert.False(EvleNor.Scenario.examMode);
        }
    }
}
