using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvleNor;
using Host;
using Server;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    // The scenario library, driven as a user drives the pharmacy game against the server's scenarios.
    public class LibraryTests : GameTest
    {
        const string Library = "Main Menu/LoadScenarioMenu/ScenarioList";

        static string ScenarioXml(string folder) => Path.Combine(ScenarioManager.scenarioFolder, folder, "scenario.xml");
        static List<string> Listed() => Menu<EvleNor.LoadScenarioMenu>().filteredScenarios.Select(s => s.scenarioName).ToList();

        // A scenario the tests add for a simulation of their own (no other test sees it).
        internal static StoredScenario Stored(int simulation, string name, string version = "1.00", string npcs = "")
        {
            var xml = $"<scenario><meta><region>au</region><language>en</language><authors>Tests</authors><name>{name}</name><description>For tests</description><scene>Pharmacy</scene><version>{version}</version><max_score>1</max_score></meta><NPCs>{npcs}</NPCs></scenario>";
            lock (server.accounts)
            {
                var files = new Dictionary<string, byte[]> { ["scenario.xml"] = Encoding.UTF8.GetBytes(xml) };
                var scenario = server.store.scenarios.Find(s => s.simulationId == simulation && s.Latest.Meta("name") == name);
                if (scenario == null) scenario = server.store.Add(simulation, "tests", true, files);
                else if (scenario.Latest.Meta("version") != version) server.store.AddVersion(scenario, files);
                scenario.Latest.moderated = true;
                return scenario;
            }
        }

        void OpenLibrary()
        {
            Do("click \"Main Menu/MainMenu/LoadScenarioButton\"");
            WaitFor(() => Menu<EvleNor.LoadScenarioMenu>().isOpen && Listed().Count == 3, "the library with the server's scenarios");
        }

        // The address the game opens (the engine's OpenURL prints it) after the typed action.
        string Opens(string action)
        {
            var output = Console.Out;
            var seen = new StringWriter();
            Console.SetOut(seen);
            try
            {
                Do(action);
                EngineLoop.RunUntil(() => seen.ToString().Contains("OpenURL: "), 10);
            }
            finally { Console.SetOut(output); }
            return seen.ToString().Split('\n').FirstOrDefault(l => l.StartsWith("OpenURL: "))?[9..].Trim();
        }

        string ErrorShown() => Menu<ErrorMenu>().isOpen ? Menu<ErrorMenu>().messageText.text : null;

        [Fact]
        public void ANewAccountBrowsesSearchesAndFiltersTheLibraryWithThePaidScenarioLocked()
        {
            LoggedIn();
            OpenLibrary();
            var screen = Actions.Show();
            Assert.Contains(Library + "/ScenarioItem(Clone)/HeaderLine/ScenarioName: Tutorial Scenario", screen);
            Assert.Contains(Library + "/ScenarioItem(Clone)/HeaderLine/ScenarioName: Hospital Tutorial Scenario", screen);
            Assert.Contains(Library + "/LockedScenarioItem(Clone)/ScenarioName: Cough and Cold", screen);

            foreach (var (action, expected) in new[] {
                ("SetSearchTerm cough", new[] { "Cough and Cold" }), ("SetSearchTerm \"\"", null),
                ("SetDifficulty 3", new[] { "Cough and Cold" }), ("SetDifficulty 0", null),
                ("SetRole 4", new string[0]), ("SetRole 5", null),
                ("SetRegion 1", new string[0]), ("SetRegion 0", null),
                ("SetRating 3", new string[0]), ("SetRating 0", null),
                ("SetModeration 3", new string[0]), ("SetModeration 4", null),
                ("SetLanguage 0", null), ("SetSource 2", new string[0]) })
            {
                Do("call \"Main Menu\" LoadScenarioMenu." + action);
                Assert.Equal((expected ?? new[] { "Cough and Cold", "Hospital Tutorial Scenario", "Tutorial Scenario" }).AsEnumerable(), Listed().OrderBy(n => n));
            }
            Assert.Contains("No scenarios found", Actions.Show());

            // A scenario of the user's own, under LocalScenarios, after a refresh.
            var local = Path.Combine(ScenarioManager.localScenarioFolder, "Mine_en_au");
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(local, "scenario.xml"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data/scenarios/Tutorial Scenario_en_au/scenario.xml")).Replace("<name>Tutorial Scenario</name>", "<name>Mine</name>"));
            Do("call \"Main Menu\" LoadScenarioMenu.Refresh");
            WaitFor(() => Listed().SequenceEqual(new[] { "Mine" }), "the local scenario");
            Do("call \"Main Menu\" LoadScenarioMenu.SetSource 0");
            Assert.Equal(4, Listed().Count);
        }

        [Fact]
        public void TheHospitalGameListsItsOwnScenarios()
        {
            Start("hospital");
            Registered("secret1");
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the hospital main menu");
            Do("click \"Main Menu/MainMenu/LoadScenarioButton\"");
            WaitFor(() => Listed().OrderBy(n => n).SequenceEqual(new[] { "Hospital Tutorial Scenario", "Tutorial Scenario", "Ward Admission" }), "the hospital scenarios");
            Assert.Contains(Library + "/ScenarioItem(Clone)/HeaderLine/ScenarioName: Ward Admission", Actions.Show());
        }

        [Fact]
        public void TheRatingFilterAndPagesOfTwenty()
        {
            for (var i = 1; i <= 21; i++) Stored(3, "Paged " + i).ratings["tests"] = i == 1 ? 5 : 2;
            LoggedIn();
            WaitFor(() => ScenarioManager.downloadedManifest, "the login's manifest"); // the menu then reuses it: one fetch, the refresh's
            Globals.webserverManager.simulationID = 3;
            Do("call \"Main Menu\" MainMenu.openSubMenu LoadScenarioMenu");
            Do("call \"Main Menu\" LoadScenarioMenu.Refresh");
            WaitFor(() => Listed().Count == 21, "21 scenarios");
            Assert.Equal(20, GameObject.Find(Library).transform.childCount - 1);
            Assert.Contains(Library + "/New Game Object(Clone)/1/Text: 2", Actions.Show());
            Do($"click \"{Library}/New Game Object(Clone)/1\"");
            Assert.Equal(2, GameObject.Find(Library).transform.childCount); // one item and the page buttons
            Do("call \"Main Menu\" LoadScenarioMenu.SetRating 4");
            Assert.Equal(new[] { "Paged 1" }, Listed());
        }

        [Fact]
        public void AFreeScenarioDownloadsWithItsVersionRewrittenAndAStaleCopyIsFetchedAgain()
        {
            LoggedIn();
            OpenLibrary();
            Do("call \"Main Menu\" LoadScenarioMenu.SetSearchTerm \"hospital tutorial\"");
            Do($"click \"{Library}/ScenarioItem(Clone)/HeaderLine/LoadScenarioButton\"");
            WaitFor(() => File.Exists(ScenarioXml("Hospital Tutorial Scenario_en_au")), "the unzipped scenario");
            Assert.Contains("<version>1.00</version>", File.ReadAllText(ScenarioXml("Hospital Tutorial Scenario_en_au")));
            Assert.False(File.Exists(ScenarioXml("Hospital Tutorial Scenario_en_au").Replace("/scenario.xml", ".zip")));
            // A download that is no archive is refused and left in place.
            var broken = ScenarioXml("Broken_en_au").Replace("/scenario.xml", ".zip");
            File.WriteAllText(broken, "<html>Internal Server Error</html>");
            Assert.False(EvleNor.Helpers.DownloadHelper.DoUnzip(broken, ScenarioManager.scenarioFolder));
            Assert.True(File.Exists(broken));

            // The server has a newer version: the copy on disk is stale and is fetched again.
            Stored(4, "Stale Copy");
            Globals.webserverManager.simulationID = 4;
            Do("call \"Main Menu\" LoadScenarioMenu.Refresh");
            WaitFor(() => ScenarioManager.allScenarios.Any(s => s.scenarioName == "Stale Copy" && s.version == 1f), "version 1");
            Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Stale Copy"));
            WaitFor(() => File.Exists(ScenarioXml("Stale Copy_en_au")), "version 1 on disk");
            Stored(4, "Stale Copy", "2");
            Do("call \"Main Menu\" LoadScenarioMenu.Refresh");
            WaitFor(() => ScenarioManager.allScenarios.Any(s => s.scenarioName == "Stale Copy" && s.version == 2f), "version 2 listed");
            Assert.Equal(2, server.store.scenarios.Single(s => s.simulationId == 4).versions.Count);
            Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Stale Copy"));
            WaitFor(() => File.ReadAllText(ScenarioXml("Stale Copy_en_au")).Contains("<version>2.00</version>"), "version 2 on disk");
        }

        [Fact]
        public void AScenarioTheAccountMayNotPlayIsRefusedAndAnotherSimulationIsUnknown()
        {
            ScenarioManager.allScenarios.Clear(); // static: the last test's list is another account's
            LoggedIn();
            WaitFor(() => ScenarioManager.allScenarios.Count == 3, "the pharmacy scenarios");
            Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Cough and Cold"));
            WaitFor(() => ErrorShown() != null, "the refusal");
            Assert.Equal("ErrorMessage/Scenario Unauthorized", ErrorShown());
            Assert.False(Directory.Exists(Path.GetDirectoryName(ScenarioXml("Cough and Cold_en_au"))));

            Menu<ErrorMenu>().close();
            Globals.webserverManager.simulationID = 2;
            Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Tutorial Scenario"));
            WaitFor(() => ErrorShown() != null, "the unknown simulation");
            Assert.Equal("Unknown simulation", ErrorShown());
            Assert.Same(Menu<EvleNor.MainMenu>(), Menu<ErrorMenu>().lastMenu);
        }

        [Fact]
        public void ALockedScenarioAndTheBuyButtonsSendTheUserToTheWebsiteWithALoginToken()
        {
            LoggedIn();
            Assert.True(GameObject.Find("Main Menu/MainMenu/BuyButton") != null, "the buy button shows for a free trial");
            Assert.Null(GameObject.Find("Main Menu/MainMenu/CreateScenarioButton"));
            OpenLibrary();
            Do("call \"Main Menu\" LoadScenarioMenu.SetSearchTerm cough");
            Do($"click \"{Library}/LockedScenarioItem(Clone)\"");
            Assert.Equal("ConfirmBox/Locked Scenario Title", ConfirmDialogBox.instance.titleText.text);
            Assert.Matches("^https://www.simserver.example/buy\\?loginToken=[0-9a-f]{32}$", Opens("click \"Main Menu/ConfirmDialogBox/okButton\""));

            Do("call \"Main Menu\" PleaseBuyMenu.open true");
            Assert.StartsWith("https://www.simserver.example/buy/organisation?loginToken=", Opens("click \"Main Menu/PleaseBuyMenu/buyForOrganisationButton\""));
            Assert.Equal("mailto:sales@vendor.example", Opens("click \"Main Menu/PleaseBuyMenu/emailUsButton\""));
            Do("click \"Main Menu/PleaseBuyMenu/closeButton\"");
            Do("call \"Main Menu\" MainMenu.open true");
            Assert.StartsWith("https://www.simserver.example/buy?loginToken=", Opens("click \"Main Menu/MainMenu/BuyButton\""));
        }

        [Fact]
        public void APaidAccountHasNoBuyButtonAndMayCreateScenarios()
        {
            Registered("secret1").SetPaidForTest();
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.Null(GameObject.Find("Main Menu/MainMenu/BuyButton"));
            Assert.NotNull(GameObject.Find("Main Menu/MainMenu/CreateScenarioButton"));
            WaitFor(() => ScenarioManager.allScenarios.Count == 3, "the pharmacy scenarios");
            Assert.All(ScenarioManager.allScenarios, s => Assert.True(s.canPlay && !s.canEdit));
            actions.Settle(1f);
            Assert.False(Menu<PleaseBuyMenu>().isOpen);
        }

        [Fact]
        public void ALocalScenarioPlaysFromTheLibraryAndClonesFromTheEditorList()
        {
            Registered("secret1").SetPaidForTest();
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            var local = Path.Combine(ScenarioManager.localScenarioFolder, "Mine_en_au");
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(local, "scenario.xml"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data/scenarios/Tutorial Scenario_en_au/scenario.xml")).Replace("<name>Tutorial Scenario</name>", "<name>Mine</name>"));
            OpenLibrary();
            Do("call \"Main Menu\" LoadScenarioMenu.SetSource 2");
            Do("call \"Main Menu\" LoadScenarioMenu.SetModeration 4");
            Do("call \"Main Menu\" LoadScenarioMenu.Refresh");
            WaitFor(() => Listed().SequenceEqual(new[] { "Mine" }), "the local scenario");
            Do($"click \"{Library}/ScenarioItem(Clone)/HeaderLine/LoadScenarioButton\"");
            WaitFor(() => Globals.scenario.ready && Globals.scenario.scenarioManifestItem.scenarioName == "Mine", "the local scenario loaded");

            Do("call \"Main Menu\" MainMenu.open true");
            Do("call \"Main Menu\" MainMenu.OpenEditScenarioMenu");
            Do("click \"Main Menu/LoadForEditScenarioMenu/populator/localScenarioItemButtonPrefab(Clone)/CloneButton\"");
            Do("type \"Main Menu/NewScenarioMenu/nameInput\" \"My Copy\"");
            Do("click \"Main Menu/NewScenarioMenu/saveButton\"");
            WaitFor(() => File.Exists(Path.Combine(ScenarioManager.localScenarioFolder, "My Copy_en_au", "scenario.xml")), "the copy");
        }

        [Fact]
        public void TheFreeTrialNagOpensFromThreeCompletedScenariosAndTheEditorIsPaidOnly()
        {
            foreach (var (completed, nag) in new[] { ("2", false), ("3", true) })
            {
                Start();
                Registered("secret1").preferences["scenariosCompleted"] = completed;
                LogIn("secret1", false);
                WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
                actions.Settle(1f);
                Assert.Equal(nag, Menu<PleaseBuyMenu>().isOpen);
                lock (server.accounts) server.accounts.Remove(Account());
            }
            Assert.Contains("[PleaseBuyMenu]", Actions.Show());

            Do("click \"Main Menu/PleaseBuyMenu/closeButton\"");
            Do("click \"Main Menu/MainMenu/EditScenarioButton\"");
            Assert.Equal("ConfirmBox/Paid only", ConfirmDialogBox.instance.titleText.text);
            Assert.StartsWith("https://www.simserver.example/buy?loginToken=", Opens("click \"Main Menu/ConfirmDialogBox/okButton\""));
            Assert.False(Menu<LoadForEditScenarioMenu>().isOpen);
        }

        [Fact]
        public void TheStoreSellsNothingAndATestsOwnPurchaseIsRefusedByTheServer()
        {
            LoggedIn();
            Do("call \"Main Menu\" BuyMenu.open true");
            const string item = "Main Menu/BuyMenu/ProductList/BuyItem(Clone)";
            Assert.Contains(item + "/Title: 1_month_sydanex_license", Actions.Show());
            Do($"click \"{item}/BuyButton\"");
            Assert.Equal("Sorry, your purchase failed. The payment was declined.", ErrorShown());
            Assert.False(Called("license_redemption"));
            Do("click \"Main Menu/ErrorMenu/okButton\"");

            StandardPurchasingModule.SetPurchaseForTest("1_month_sydanex_license", "{\"Store\":\"GooglePlay\",\"TransactionID\":\"t1\",\"Payload\":\"{}\"}");
            Do($"click \"{item}/BuyButton\"");
            WaitFor(() => ErrorShown() != null, "the refusal");
            Assert.Equal("ErrorResponse/Receipt not validated\nThis licence could not be validated", ErrorShown());
            Assert.True(Globals.sessionManager.isFreeTrial);
            Assert.False(IAPManager.licenseValidated);
        }

        [Fact]
        public void ALicenceKeyIsFilteredAndRefused()
        {
            LoggedIn();
            Do("click \"Main Menu/MainMenu/RedeemLicenseButton\"");
            Do("type \"Main Menu/RedeemLicenseMenu/keyInput\" 12a34x5678-9");
            Assert.Equal("1234-5678-9", Menu<RedeemLicenseMenu>().input.text);
            Do("click \"Main Menu/RedeemLicenseMenu/submitButton\"");
            WaitFor(() => Menu<RedeemLicenseMenu>().feedback.text == "This licence could not be validated", "the refusal");
            Assert.Equal(RedeemLicenseMenu.ErrorColor, Menu<RedeemLicenseMenu>().feedback.color);

            Do("type \"Main Menu/RedeemLicenseMenu/keyInput\" \"\"");
            Do("click \"Main Menu/RedeemLicenseMenu/submitButton\"");
            WaitFor(() => Menu<RedeemLicenseMenu>().feedback.text == "This licence could not be validated", "the refusal of an empty key");
            Assert.True(Globals.sessionManager.isFreeTrial);
        }

        [Fact]
        public void FirstTimeSetupOffersTheTutorialAndStartsLoadingIt()
        {
            Registered("secret1").preferences.TryRemove("FirstTimeSetupCompleted", out _);
            LogIn("secret1", false);
            foreach (var settings in new[] { "PharmacyRegionSettingsMenu", "ControlSettingsMenu", "PlayerProfileSettingsMenu" })
            {
                WaitFor(() => GameObject.Find($"Main Menu/{settings}/saveButton") != null, "first-time setup: " + settings);
                Do($"click \"Main Menu/{settings}/saveButton\"");
            }
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the tutorial question");
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            Assert.Equal("ConfirmBox/Hospital or Community Tutorial Message", ConfirmDialogBox.instance.messageText.text);
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\""); // community
            WaitFor(() => File.Exists(ScenarioXml("Tutorial Scenario_en_au")), "the community tutorial downloaded");
            Assert.Equal("Tutorial Scenario", Globals.scenario.scenarioManifestItem.scenarioName);
        }
    }
}
