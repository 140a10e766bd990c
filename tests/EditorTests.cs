/*
 * Xunit tests that drive the scenario editor through the game's menus with text commands (click,
 * type, pick, call). They check the results in the local scenario files, in the game's objects and
 * in the server's store. The helpers build the usual starting state in order: Paid logs in a paid
 * account, Authoring creates a scenario and opens it in the editor with the actor patient1, and
 * DialogOptionWithAResponse gives that actor one option with one spoken line. Upload and Preview
 * then either send the scenario to the server or reload it for play. Error reads the message box
 * and closes it, so a test that checks a message also clears the way for its next step.
 */
using System.IO;
using System.Linq;
using System.Xml;
using EvleNor;
using Host;
using Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    // The scenario editor's jobs, driven as a user drives the pharmacy game.
    public class EditorTests : GameTest, System.IDisposable
    {
        // What a test uploads leaves the server's store with it (other tests count the store's scenarios).
        void System.IDisposable.Dispose()
        {
            // Scenarios owned by this test's account or by its guest account are removed, so other
            // tests that count the shared store see only what they expect. Every access to the
            // store in this file locks server.accounts.
            lock (server.accounts) server.store.scenarios.RemoveAll(s => s.owner == name || s.owner == "guest-" + name);
            // The base class's own clean-up runs only after the store has been pruned.
            Dispose();
        }

        /// <summary>
        /// The tests add one response and one speech line, so these paths name exactly those forms;
        /// "(Clone)" is the suffix the engine gives to instantiated prefabs.
        /// </summary>
        const string Responses = "Main Menu/EditResponsesMenu/populator/responseFormPrefab(Clone)";
        const string Line = Responses + "/speechPopulator/speechFormPrefab(Clone)/speechLinePopulator/speechLineFormPrefab(Clone)";

        /// <summary>
        /// Local folders are named &lt;name&gt;_&lt;language&gt;_&lt;region&gt;; a new scenario
        /// here gets a folder such as "Refill_en_au".
        /// </summary>
        static string Local(string folder) => Path.Combine(ScenarioManager.localScenarioFolder, folder, "scenario.xml");
        /// <summary>
        /// The file is read from disk on every call, so assertions see only what was last saved,
        /// and a missing meta element gives null.
        /// </summary>
        static string Meta(string file, string name) { var xml = new XmlDocument(); xml.Load(file); return xml.SelectSingleNode("/scenario/meta/" + name)?.InnerText; }
        // The speech line DialogOptionWithAResponse adds.
        static SpeechLine FirstLine() => ((DialogOption)Conversationalist.allConversationalists["patient1"].allDialogOptions[0]).responses[0].speeches[0].speechLines[0];
        /// <summary>
        /// Last picks the most recently added match, because other tests can store scenarios with
        /// the same name; with no match it throws.
        /// </summary>
        static StoredScenario Stored(string scenario) { lock (server.accounts) return server.store.scenarios.Last(s => s.Latest.Meta("name") == scenario); }

        // The message shown, closed with its OK button.
        string Error()
        {
            // Returning null when no box is open lets a caller assert that nothing was shown, and
            // lets Preview call this just to clear a box left open.
            if (!Menu<ErrorMenu>().isOpen) return null;
            var message = Menu<ErrorMenu>().messageText.text;
            // The box is closed, because it would otherwise stay over the menus the next steps
            // use.
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            return message;
        }

        // A paid account at the main menu (the editor's list is only for paid accounts).
        Account Paid()
        {
            // The account is marked paid before LogIn, so the login already finds it paid.
            var account = Registered("secret1");
            account.SetPaidForTest();
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            return account;
        }

        void NewScenario(string scenario, int scene)
        {
            // The menu is opened only when it is not open already, so a second try after a
            // rejected name goes on in the same menu. The scene argument is the dropdown index: 0
            // loads the Pharmacy scene and 1 the Clinic scene in these tests.
            if (!Menu<NewScenarioMenu>().isOpen) Do("call \"Main Menu\" MainMenu.CreateNewScenario");
            Do($"type \"Main Menu/NewScenarioMenu/nameInput\" \"{scenario}\"");
            Do($"pick \"Main Menu/NewScenarioMenu/sceneDropdown\" {scene}");
            Do("click \"Main Menu/NewScenarioMenu/saveButton\"");
        }

        // A new scenario loaded in its scene, open in the editor with the actor patient1.
        void Authoring(string scenario)
        {
            NewScenario(scenario, 0);
            // A new scenario offers to add an actor; the offer is declined so that the actor can
            // be made with a known id through the NPCs dropdown instead.
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the offer of an actor");
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\"");
            Do("call \"Main Menu\" EditScenarioMenu.open true");
            Do("call \"Main Menu/EditScenarioMenu/Actors/NPCs\" NPCsDropdown.CreateNewActor patient1");
            // The wait covers all three conditions: patient1 exists, it is a pharmacy patient, and
            // the editor is open.
            WaitFor(() => Conversationalist.allConversationalists.TryGetValue("patient1", out var c) && c is SydaNex.PharmacyPatientNPC && Menu<EditScenarioMenu>().isOpen, "the actor in the editor");
            // Half a second of frames runs, so later commands start from an editor that has
            // finished building.
            actions.Settle(0.5f);
        }

        // A dialog option of patient1 with a response in which the actor says a line.
        void DialogOptionWithAResponse()
        {
            // Each step opens the next level down: the option, its responses, one response, a
            // speech in it and a line in that speech. The line's text is typed last.
            Do("click \"Main Menu/EditScenarioMenu/Actors/editDialogOptionsButton\"");
            Do("call \"Main Menu/DialogOptionsMenu/populator\" DialogOptionsPopulator.AddNewDialogOption");
            Do("type \"Main Menu/DialogOptionsMenu/populator/dialogOptionFormPrefab(Clone)/dialogText\" \"Can I help you?\"");
            Do("click \"Main Menu/DialogOptionsMenu/populator/dialogOptionFormPrefab(Clone)/editResponsesButton\"");
            Do("call \"Main Menu/EditResponsesMenu/populator\" ResponsesPopulator.AddNewResponse");
            Do($"call \"{Responses}/speechPopulator\" SpeechPopulator.AddNewSpeech");
            Do($"call \"{Responses}/speechPopulator/speechFormPrefab(Clone)/speechLinePopulator\" SpeechLinePopulator.AddNewSpeechLine");
            Do($"type \"{Line}/text\" \"Something for my cough, please.\"");
        }

        void Upload()
        {
            Do("click \"Main Menu/EditScenarioMenu/uploadButton\"");
            // The server's answer arrives asynchronously, shown in the message box.
            WaitFor(() => Menu<ErrorMenu>().isOpen, "the upload's answer");
            Assert.Equal("Editor/Scenario uploaded", Error());
        }

        [Fact]
        public void CreateANewScenarioWithTheNameChecksAndAFreeTrialGetsNoEditorList()
        {
            LoggedIn(); // a free trial: creating has no trial check
            // An empty name is rejected with the generic message before any filename check.
            NewScenario("", 0);
            Assert.Equal("You must set all values.", Error());
            // A slash is not a valid filename character, so this name is refused.
            NewScenario("Bad/Name", 0);
            Assert.Equal("ErrorMessage/Must only use valid filename characters", Error());

            NewScenario("Refill", 1);
            // The file exists as soon as Save returns, before the scene has loaded.
            Assert.Equal("Refill", Meta(Local("Refill_en_au"), "name"));
            Assert.Equal("Clinic", Meta(Local("Refill_en_au"), "scene"));
            // The authors default to the account's name.
            Assert.Equal(name, Meta(Local("Refill_en_au"), "authors"));
            // The Clinic scene is the one chosen by dropdown index 1.
            WaitFor(() => SceneManager.GetActiveScene().name == "Clinic" && Scenario.editMode && ConfirmDialogBox.instance.isOpen, "the scenario loaded for editing");
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\"");

            Do("call \"Main Menu\" MainMenu.open true");
            // A second scenario with the same name is refused while the local copy exists, and the
            // assertion after this shows that the first file is left untouched.
            NewScenario("Refill", 0);
            Assert.StartsWith("ErrorMessage/You already have local edits", Error());
            Assert.Equal("Clinic", Meta(Local("Refill_en_au"), "scene"));

            // A free trial is offered only the paid-only box; the editor's list does not open.
            Do("call \"Main Menu\" NewScenarioMenu.openLastMenu");
            Do("call \"Main Menu\" MainMenu.OpenEditScenarioMenu");
            Assert.Equal("ConfirmBox/Paid only", ConfirmDialogBox.instance.titleText.text);
            Assert.False(Menu<LoadForEditScenarioMenu>().isOpen);
        }

        [Fact]
        public void DecliningTheActorOfferAfterAGuestLoginLeavesNoMenuOpen()
        {
            // A guest login goes through its confirmation, the EULA and the three first-time setup
            // menus before it reaches the main menu.
            Do("click \"Main Menu/WebLoginMenu/guestLoginButton\"");
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            WaitFor(() => SimMainMenuSingleton.instance.EulaMenu.isOpen, "the EULA");
            Do("click \"Main Menu/EulaMenu/acceptButton\"");
            WaitFor(() => Menu<RegionSettingsMenu>().isOpen, "first-time setup");
            Do("click \"Main Menu/PharmacyRegionSettingsMenu/saveButton\"");
            Do("click \"Main Menu/ControlSettingsMenu/saveButton\"");
            Do("click \"Main Menu/PlayerProfileSettingsMenu/saveButton\"");
            // The final dialog is declined so that the main menu opens.
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");

            NewScenario("Refill", 0);
            // Edit mode with the actor offer showing means that the new scenario has loaded.
            WaitFor(() => Scenario.editMode && ConfirmDialogBox.instance.isOpen, "the offer of an actor");
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\"");
            actions.Settle(0.5f);
            // After the offer is declined, neither the login menu nor any other menu may be left
            // open.
            Assert.False(SimMainMenuSingleton.instance.LoginMenu.isOpen);
            Assert.Null(EvleNor.Menu.currentlyOpen);
        }

        [Fact]
        public void CloneAServerScenarioUnderANewName()
        {
            Paid();
            Do("call \"Main Menu\" MainMenu.OpenEditScenarioMenu");
            Do("call \"Main Menu\" LoadForEditScenarioMenu.SetModeration 4");
            // Source 1 lists the server's scenarios; the search term matches the cough scenario in
            // the server's data folder.
            Do("call \"Main Menu\" LoadForEditScenarioMenu.SetSource 1");
            Do("call \"Main Menu\" LoadForEditScenarioMenu.SetSearchTerm cough");
            Do("click \"Main Menu/LoadForEditScenarioMenu/populator/serverScenarioItemButtonPrefab(Clone)/CloneButton\"");
            Assert.True(Menu<NewScenarioMenu>().isOpen);
            Do("call \"Main Menu\" NewScenarioMenu.SetScenarioName \"My Cough\"");
            Do("call \"Main Menu\" NewScenarioMenu.Save");
            // The clone is saved as a new local folder under its new name and loads in the
            // Pharmacy scene.
            WaitFor(() => File.Exists(Local("My Cough_en_au")) && SceneManager.GetActiveScene().name == "Pharmacy", "the clone loaded");
            Assert.Equal("My Cough", Meta(Local("My Cough_en_au"), "name"));
            // A clone is a new scenario, not a version: it starts at version 1 and keeps no link
            // to the version it was copied from.
            Assert.Equal("1", Meta(Local("My Cough_en_au"), "version"));
            Assert.True(string.IsNullOrEmpty(Meta(Local("My Cough_en_au"), "derives_from_simv_id")));
            Assert.Equal("A customer asks for something for a cough and a cold.", Meta(Local("My Cough_en_au"), "description"));
            Assert.True(Scenario.editMode);
            Assert.Equal("My Cough", Globals.scenario.scenarioManifestItem.scenarioName);
        }

        [Fact]
        public void OpenAScenarioForEditingAndOverwriteTheLocalCopy()
        {
            Paid();
            Authoring("Refill");
            Upload();
            // The editor is closed and the main menu reopened, so the list is built again with the
            // upload included.
            Do("call \"Main Menu\" EditScenarioMenu.close true false");
            Do("call \"Main Menu\" MainMenu.open true");
            Do("call \"Main Menu\" MainMenu.OpenEditScenarioMenu");
            Assert.Contains("ScenarioName: Refill", Actions.Show()); // the local copy
            Do("click \"Main Menu/LoadForEditScenarioMenu/populator/localScenarioItemButtonPrefab(Clone)/EditButton\"");
            // Loading the local copy first ensures that local edits exist, so opening the server's
            // version next must ask what to do.
            WaitFor(() => Globals.scenario.ready && Conversationalist.allConversationalists.ContainsKey("patient1"), "the local copy loaded");

            Do("call \"Main Menu\" MainMenu.open true");
            Do("call \"Main Menu\" MainMenu.OpenEditScenarioMenu");
            Do("call \"Main Menu\" LoadForEditScenarioMenu.SetSource 1"); // the uploaded one
            Do("click \"Main Menu/LoadForEditScenarioMenu/populator/serverScenarioItemButtonPrefab(Clone)/EditButton\"");
            // The title shows that the game noticed the local copy before loading.
            Assert.Equal("ConfirmBox/Local Edits Exist Title", ConfirmDialogBox.instance.titleText.text);
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\""); // Overwrite
            // The server's version is written to the scenario folder, not to the local edits
            // folder.
            WaitFor(() => File.Exists(Path.Combine(ScenarioManager.scenarioFolder, "Refill_en_au", "scenario.xml")) && Globals.scenario.ready, "the server's version loaded");
            // Overwriting deletes the local edits folder, and the loaded scenario is then marked
            // as not local.
            Assert.False(Directory.Exists(Path.GetDirectoryName(Local("Refill_en_au"))));
            Assert.False(Globals.scenario.scenarioManifestItem.local);
            // The loaded scenario remembers which stored version it derives from, so a later
            // upload becomes a new version of it.
            Assert.Equal(Stored("Refill").Latest.simvId, Globals.scenario.derivesFromVersionId);
        }

        [Fact]
        public void EditTheScenarioInTheTabs()
        {
            Paid();
            Authoring("Refill");
            Do("type \"Main Menu/EditScenarioMenu/Scenario Metadata/scenarioDesc\" \"A cough that will not go.\"");
            Do("type \"Main Menu/EditScenarioMenu/Scenario Metadata/authorsAttr\" \"Ada Lovelace\"");
            Do("type \"Main Menu/EditScenarioMenu/Actors/NPC/editNPCPrefab(Clone)/npcNameField\" \"Mr Smith\"");
            Do("pick \"Main Menu/EditScenarioMenu/Scenario Metadata/difficultyDropdown\" 3");
            const string Place = "Main Menu/EditScenarioMenu/Actors/NPC/editNPCPrefab(Clone)/npcSpawnPointDropdown";
            // The index is looked up by the option's text, so the test does not depend on the
            // order of the spawn points.
            Do($"pick \"{Place}\" {GameObject.Find(Place).GetComponent<UnityEngine.UI.Dropdown>().options.FindIndex(o => o.text == "Counter")}");
            DialogOptionWithAResponse();
            Do($"click \"{Responses}/viewEventLogButton\"");
            Assert.True(Menu<EventLogMenu>().isOpen);
            // The event log lists the player's spawn among its entries.
            Assert.Contains("player.spawn", Actions.Show());

            var patient = Conversationalist.allConversationalists["patient1"];
            // Each typed value is checked on the actor, its dialog option and line, and on the
            // scenario's manifest item.
            Assert.Equal("Mr Smith", patient.objectName);
            var option = (DialogOption)patient.allDialogOptions[0];
            Assert.Equal("Can I help you?", option.text);
            Assert.Equal("Something for my cough, please.", option.responses.Single().speeches.Single().speechLines.Single().text);
            Assert.Equal("A cough that will not go.", Globals.scenario.scenarioManifestItem.desc);
            Assert.Equal("Ada Lovelace", Globals.scenario.scenarioManifestItem.authors);
            Assert.Equal(3, Globals.scenario.scenarioManifestItem.difficulty);
            Assert.Equal("Counter", patient.spawnPoint);

            // Another class is another component on the renamed actor, and the editor is redrawn for it.
            Do("call \"Main Menu\" EventLogMenu.openLastMenu");
            // Back out of the responses and the event log to the options menu.
            Do("call \"Main Menu\" EditResponsesMenu.openLastMenu");
            // Opened again with nothing changed, the options' forms are kept, not rebuilt.
            var form = GameObject.Find("Main Menu/DialogOptionsMenu/populator/dialogOptionFormPrefab(Clone)");
            Do("call \"Main Menu\" DialogOptionsMenu.openLastMenu");
            Do("click \"Main Menu/EditScenarioMenu/Actors/editDialogOptionsButton\"");
            // The same object is still found, so reopening did not rebuild the form.
            Assert.Same(form, GameObject.Find("Main Menu/DialogOptionsMenu/populator/dialogOptionFormPrefab(Clone)"));
            Do("call \"Main Menu\" DialogOptionsMenu.openLastMenu");
            // Class index 2 turns the actor into a hospital patient.
            Do("pick \"Main Menu/EditScenarioMenu/Actors/NPC/editNPCPrefab(Clone)/npcClassDropdown\" 2");
            // The actor must keep its name and its one dialog option across the change of class.
            WaitFor(() => Conversationalist.allConversationalists["patient1"] is SydaNex.HospitalPatientNPC h && h.objectName == "Mr Smith" && h.allDialogOptions.Count == 1, "the actor as a hospital patient");
        }

        [Fact]
        public void SaveWritesTheScenarioAndPreviewLoadsItBackTheSame()
        {
            Paid();
            Authoring("Refill");
            DialogOptionWithAResponse();
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            // Saving reports success in the message box, which Error closes.
            Assert.Equal("Editor/Scenario saved", Error());
            var saved = File.ReadAllText(Local("Refill_en_au"));
            // The option's text is written as a text element in the saved file.
            Assert.Contains("<text>Can I help you?</text>", saved);

            Preview();
            Assert.True(Scenario.editMode);
            // Preview reads the file back, and the option's text survives.
            Assert.Equal("Can I help you?", ((DialogOption)Conversationalist.allConversationalists["patient1"].allDialogOptions[0]).text);
            // What is read back is written the same (a destination's empty npcid is read as its actor's).
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            // The file from one save after a reload is kept and compared with the next round trip,
            // so any drift between reading and writing shows up.
            saved = File.ReadAllText(Local("Refill_en_au"));
            Preview();
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            Assert.Equal(saved, File.ReadAllText(Local("Refill_en_au")));
        }

        [Fact]
        public void TheMaxScoreIsSavedAndKeptWhenOpenedAndSavedAgain()
        {
            Paid();
            Authoring("Refill");
            // 25 is typed into the maximum score field and saved.
            Do("type \"Main Menu/EditScenarioMenu/Scenario Metadata/maxScore\" 25");
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            // A preview and reopening the editor reload the value from the file, and the second
            // save must write it again.
            Preview();
            Do("call \"Main Menu\" EditScenarioMenu.open true");
            actions.Settle(0.5f);
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            // The value is still 25 after the round trip.
            Assert.Equal("25", Meta(Local("Refill_en_au"), "max_score"));
        }

        [Fact]
        public void AnErrorBoxOverTheEditorLeavesItOpenForItsSubMenusAndPreview()
        {
            // A free trial is enough here, because this test neither uploads nor opens the list.
            LoggedIn();
            Authoring("Refill");
            // A value that is not a number is refused with a message box over the editor.
            Do("type \"Main Menu/EditScenarioMenu/Scenario Metadata/timeLimitInput\" abc");
            Assert.StartsWith("ErrorMessage/Must enter a decimal value", Error());
            // With the box closed, the editor's sub-menus still open.
            Do("click \"Main Menu/EditScenarioMenu/Actors/editDialogOptionsButton\"");
            Assert.True(Menu<DialogOptionsMenu>().isOpen);

            Do("call \"Main Menu\" DialogOptionsMenu.openLastMenu");
            // This time the box is left open; Preview clears it first, then closes the editor for
            // play.
            Do("type \"Main Menu/EditScenarioMenu/Scenario Metadata/timeLimitInput\" abc");
            Preview();
            Assert.False(Menu<EditScenarioMenu>().isOpen);
        }

        void Preview()
        {
            // Any message box left open is closed first, so the preview command is not blocked.
            Error();
            Do("call \"Main Menu\" EditScenarioMenu.Preview");
            // The wait requires the Pharmacy scene, so this helper suits scenarios made with scene
            // index 0.
            WaitFor(() => Globals.scenario.ready && Conversationalist.allConversationalists.ContainsKey("patient1") && SceneManager.GetActiveScene().name == "Pharmacy", "the preview");
            // A full second of frames runs after loading before the test continues.
            actions.Settle(1);
        }

        [Fact]
        public void GenerateVoiceAudioForASpeechLineAndAgainForANewVoice()
        {
            Paid();
            Authoring("Refill");
            DialogOptionWithAResponse();
            // One line's audio is fetched from the speech service and saved in the scenario's
            // Audio folder.
            Do($"click \"{Line}/downloadAudioButton\"");
            var clip = FirstLine().clip;
            // The clip is named after the actor that speaks it.
            Assert.StartsWith("patient1_", clip);
            var audio = Path.Combine(Globals.scenario.fullDirectory, "Audio", clip);
            // A non-empty file shows that the audio was written.
            Assert.True(new FileInfo(audio).Length > 0);
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            // The saved scenario refers to the clip by its file name.
            Assert.Contains("<clip>" + clip + "</clip>", File.ReadAllText(Local("Refill_en_au")));

            // Read back, the actor gets another voice: its lines are made again with the actor's button.
            Preview();
            Do("call \"Main Menu\" EditScenarioMenu.open true");
            // The audio is deleted, so the later existence check proves that the actor's button
            // made it again.
            File.Delete(audio);
            // Voice index 0 is the first voice the speech service lists for en-AU.
            Do("pick \"Main Menu/EditScenarioMenu/Actors/NPC/editNPCPrefab(Clone)/npcVoiceDropdown\" 0");
            Assert.Equal("en-AU-Wavenet-A", Conversationalist.allConversationalists["patient1"].gcVoice.name);
            Do("click \"Main Menu/EditScenarioMenu/Actors/generateDialogResponseButton\"");
            Assert.True(File.Exists(audio));
        }

        [Fact]
        public void ANewSpeechLineIsVoicedByTheActorsButtonAndByAllLines()
        {
            LoggedIn();
            Authoring("Refill");
            DialogOptionWithAResponse();
            var line = FirstLine();
            // Back out to the editor, where the actor's button is.
            Do("call \"Main Menu\" EditResponsesMenu.openLastMenu");
            Do("call \"Main Menu\" DialogOptionsMenu.openLastMenu");
            // The new line has not been voiced yet; both the actor's button and the all-lines
            // button must write its clip.
            Do("click \"Main Menu/EditScenarioMenu/Actors/generateDialogResponseButton\"");
            Assert.True(File.Exists(Path.Combine(Globals.scenario.fullDirectory, "Audio", line.clip)));
            Do("click \"Main Menu/EditScenarioMenu/Scenario Metadata/generateAllDialogAudioButton\"");
            Assert.True(File.Exists(Path.Combine(Globals.scenario.fullDirectory, "Audio", line.clip)));
        }

        [Fact]
        public void GenerateAllDialogAudioMakesTheUnchangedLinesAgain()
        {
            LoggedIn();
            Authoring("Refill");
            DialogOptionWithAResponse();
            // The line is voiced, saved and reloaded, so it is unchanged when the all-lines button
            // runs.
            Do($"click \"{Line}/downloadAudioButton\"");
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            Preview();
            Do("call \"Main Menu\" EditScenarioMenu.open true");
            Do("click \"Main Menu/EditScenarioMenu/Scenario Metadata/generateAllDialogAudioButton\"");
            // The clip name is read after generating, because the line is read again from the
            // reloaded scenario.
            var clip = FirstLine().clip;
            Assert.True(File.Exists(Path.Combine(Globals.scenario.fullDirectory, "Audio", clip)));
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            Preview();
            // After another save and preview, no error message may be showing.
            Assert.Null(Error());
        }

        [Fact]
        public void UploadANewScenarioThenAVersionOfIt()
        {
            Paid();
            Authoring("Refill");
            Upload();
            var stored = Stored("Refill");
            // The stored scenario belongs to this test's account and has one version.
            Assert.Equal(name, stored.owner);
            Assert.Single(stored.versions);
            // The game takes the server's scenario id into its manifest item after uploading.
            Assert.Equal(stored.simsId.ToString(), Globals.scenario.scenarioManifestItem.sims_id);
            // The online list shows the upload as editable by its owner.
            WaitFor(() => ScenarioManager.allScenarios.Any(s => !s.local && s.scenarioName == "Refill" && s.canEdit), "the scenario in the online list");

            Do("type \"Main Menu/EditScenarioMenu/Scenario Metadata/scenarioDesc\" \"Second version\"");
            // A second upload of the same scenario adds a version instead of a new scenario.
            Upload();
            Assert.Equal(2, stored.versions.Count);
            Assert.Equal("Second version", stored.Latest.Meta("description"));
            // The version number is written with two decimals.
            Assert.Equal("2.00", stored.Latest.Meta("version"));
            Assert.Equal(stored.Latest.simvId, Globals.scenario.derivesFromVersionId);
            // The second upload goes through the server's update_scenario method.
            Assert.True(Called("update_scenario"));
        }

        [Fact]
        public void AGuestCannotUpload()
        {
            // The guest account is created directly with the EULA accepted and setup done, so its
            // login goes straight to the main menu.
            var guest = new Account { username = "guest-" + name, password = "secret1", guest = true, confirmedEmail = true };
            guest.preferences["LatestAcceptedEula"] = server.eulaVersion;
            guest.preferences["FirstTimeSetupCompleted"] = "1";
            // Its id follows the account count, taken under the same lock as the list.
            lock (server.accounts) { guest.id = (server.accounts.Count + 1).ToString(); server.accounts.Add(guest); }
            Do("type \"Main Menu/WebLoginMenu/usernameInput\" guest-" + name);
            Do("type \"Main Menu/WebLoginMenu/passwordInput\" secret1");
            Do("click \"Main Menu/WebLoginMenu/loginButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            NewScenario("Refill", 0);
            WaitFor(() => Globals.scenario.ready, "the new scenario");
            Do("call \"Main Menu\" EditScenarioMenu.Upload");
            // The upload is refused for a guest, and nothing reaches the store.
            Assert.Equal("ErrorMessage/Guests cant upload", Error());
            lock (server.accounts) Assert.DoesNotContain(server.store.scenarios, s => s.owner == guest.username);
        }

        [Fact]
        public void ShareALinkUploadingFirst()
        {
            Paid();
            Authoring("Refill");
            Do("call \"Main Menu\" EditScenarioMenu.CreateShareLink");
            // A scenario not yet uploaded must be uploaded before a link can be made, and OK does
            // both.
            Assert.Equal("ConfirmBox/Share Link Upload", ConfirmDialogBox.instance.messageText.text);
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            WaitFor(() => CopyableTextfieldBox.instance.isOpen, "the link");
            // The link carries the new stored scenario's id and ends with a quote right after it.
            Assert.Contains("pharmsim://?scenarioID=" + Stored("Refill").simsId + "'", CopyableTextfieldBox.instance.inputField.text);
        }

        [Fact]
        public void AddAndDeleteACollaboratorWhoMayThenEdit()
        {
            Paid();
            // A second account, found by its email address, becomes the collaborator.
            var other = new Account { username = name + "b", email = name + "b@example.com", password = "secret2", confirmedEmail = true };
            lock (server.accounts) { other.id = (server.accounts.Count + 1).ToString(); server.accounts.Add(other); }
            Authoring("Refill");
            Upload();
            const string General = "Main Menu/EditScenarioMenu/Scenario Metadata";
            Do($"type \"{General}/addCollaboratorUsername\" {other.email}");
            Do($"click \"{General}/addCollaboratorButton\"");
            // The collaborator is listed by username, although it was added by email.
            WaitFor(() => Actions.Show().Contains("Username: " + other.username), "the collaborator listed");
            var stored = Stored("Refill");
            Assert.True(stored.CanEdit(other));
            // The manifest is split into scenario elements, and the one with this sims_id must
            // show canEdit for the collaborator; the scenario belongs to simulation 1.
            lock (server.accounts) Assert.Contains("canEdit=\"1\"", server.store.Manifest(1, other).Split("<scenario ").Single(s => s.Contains($"sims_id=\"{stored.simsId}\"")));

            Do($"click \"{General}/collaboratorPopulator/collaboratorItemPrefab(Clone)/DeleteButton\"");
            // The removal reaches the server asynchronously, so the test waits for it.
            WaitFor(() => !stored.CanEdit(other), "the collaborator removed");
        }

        [Fact]
        public void MarkAVersionModeratedWithAReasonThenOpenedFromTheListUnmarkIt()
        {
            Paid();
            Authoring("Refill");
            Upload();
            // Marking asks for confirmation, then for a reason typed into the input box.
            Do("call \"Main Menu\" EditScenarioMenu.MarkAsModerated");
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            Do("type \"Main Menu/InputDialogBox/inputField\" \"Checked by the team\"");
            Do("click \"Main Menu/InputDialogBox/okButton\"");
            WaitFor(() => Stored("Refill").Latest.moderated, "the version moderated");
            Assert.Equal("Scenario marked as moderated.", Error());

            Do("call \"Main Menu\" EditScenarioMenu.close true false");
            Do("call \"Main Menu\" MainMenu.open true");
            Do("call \"Main Menu\" MainMenu.OpenEditScenarioMenu");
            // The list is refreshed, so it includes the version's new moderated state.
            Do("call \"Main Menu\" LoadForEditScenarioMenu.Refresh");
            Do("call \"Main Menu\" LoadForEditScenarioMenu.SetSource 1");
            Do("call \"Main Menu\" LoadForEditScenarioMenu.SetModeration 1"); // the current version moderated
            var library = Menu<LoadForEditScenarioMenu>();
            Assert.Contains(library.filteredScenarios, s => s.scenarioName == "Refill");

            Do("call \"Main Menu\" LoadForEditScenarioMenu.SetSearchTerm refill");
            // A local copy exists, so the game asks before loading the server's version.
            Do("click \"Main Menu/LoadForEditScenarioMenu/populator/serverScenarioItemButtonPrefab(Clone)/EditButton\"");
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\""); // the server's version over the local copy
            WaitFor(() => Globals.scenario.ready && !Globals.scenario.scenarioManifestItem.local, "the moderated scenario opened");
            Do("call \"Main Menu\" EditScenarioMenu.MarkAsModerated");
            // On a moderated version the same command offers to unmark it.
            Assert.Equal("ConfirmBox/Set Scenario Unmoderated", ConfirmDialogBox.instance.messageText.text);
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            Do("type \"Main Menu/InputDialogBox/inputField\" \"Needs another look\"");
            Do("click \"Main Menu/InputDialogBox/okButton\"");
            // The server clears the latest version's mark after the reason is given.
            WaitFor(() => !Stored("Refill").Latest.moderated, "the version unmoderated");
        }
    }
}
