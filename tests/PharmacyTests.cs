/*
 * Each test reaches a starting state through LoggedIn, Pharmacy or Dispensing, then acts through
 * Do commands, direct calls on game objects and waits. It checks menus, scene objects, score
 * events and the server's records. Dispensing writes the XML scenario below into the local
 * scenario folder and loads it, giving patient1 an au and a us prescription, a dispensing history
 * and provision rules; Pharmacy loads the tutorial scenario instead. Tests read or edit the
 * server's product databases and drug forms, which are XML documents, under a lock on
 * server.accounts, raising a version attribute to force a fresh download. Product and Computer
 * open a quoted path that each use closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvleNor;
using Host;
using SydaNex;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // The pharmacy game's own jobs, driven as a user drives the game.
    public class PharmacyTests : GameTest
    {
        /// <summary>
        /// Each use appends the rest of the path and the closing quote, as in Product +
        /// "nameInput\"" for the product editor's name field.
        /// </summary>
        const string Product = "\"Main Menu/EditProductMenu/populator/editProductPrefab(Clone)/";

        const string Computer = "\"Main Menu/DispensingComputerMenu/";

        // A scenario saved under LocalScenarios: a patient at the counter with a prescription for the
        // salbutamol inhaler, his dispensing history and the rule that scores its provision.
        const string DispensingScenario = @"<scenario><meta><region>au</region><language>en</language><authors>Training team</authors>
  <name>Dispensing Test Scenario</name><description>Dispense a prescription.</description><scene>Pharmacy</scene>
  <version>1.00</version><spawn></spawn><max_score>20</max_score><learning_objectives>Dispense the inhaler.</learning_objectives>
  <references></references><difficulty>0</difficulty><role>4</role><timeLimit>0</timeLimit><roles><role name='Pharmacist' difficulty='0'/></roles></meta>
  <actions/>
  <NPCs><NPC id='patient1' name='Pat' class='pharmacy-patient' avatar='middle_aged_man'><examine>A man waiting at the counter.</examine>
    <spawn atLoad='True'>Counter</spawn><voice name='en-AU-Standard-B' ssmlGender='MALE' naturalSampleRateHertz='24000' languageCode='en-AU'/>
    <dialog>
      <option id='script'><class>Greeting</class><text>May I see your prescription?</text><dependencies></dependencies><roles><pharmacist/></roles>
        <response id='script1'><speech npcid='patient1'><line><text>Here it is.</text></line></speech><image imageName='prescription.1' delay='0'/></response></option>
      <option id='script2'><class>Greeting</class><text>And the other one?</text><dependencies></dependencies><roles><pharmacist/></roles>
        <response id='script2a'><image imageName='prescription.2' delay='0'/></response></option>
      <option id='bye'><class>Greeting</class><text>Goodbye.</text><dependencies></dependencies><roles><pharmacist/></roles>
        <response id='bye1'><event>end_scenario</event></response></option>
    </dialog>
    <given_names>Pat</given_names><last_name>Smith</last_name><notes>Asthma since childhood.</notes>
    <action><products><provided_product id='491' type='0' strength='100'><score modifier='10'>Supplied the salbutamol inhaler</score><dependencies/>
      <instructions><text>2//qid//0//False//1//d</text><score modifier='5'>Labelled two puffs four times a day</score></instructions></provided_product>
      <provided_product id='485' type='0' strength='500'><score modifier='2'>Paracetamol for the headache</score><dependencies/>
      <doseAdministration minDose='1' maxDose='2' route='0'><score modifier='3'>Two tablets by mouth</score>
        <response id='dose1'><speech npcid='patient1'><line><text>Thank you, my headache is easing.</text></line></speech></response></doseAdministration></provided_product></products></action>
    <prescription id='1' class='au'><prescriber>Dr Jane Doe</prescriber><prescriber_no>123456</prescriber_no><address1>1 Main St</address1><address2>Springfield</address2>
      <patient_medicare>2950 12345 1</patient_medicare><patient_name>Pat Smith</patient_name><days_since_script_issued>2</days_since_script_issued>
      <product_id>491</product_id><directions>2 puffs qid</directions><quantity>1</quantity><repeats>2</repeats><prescription_type>1</prescription_type></prescription>
    <prescription id='2' class='us'><prescriber>Dr John Roe</prescriber><patient_name>Pat Smith</patient_name><days_since_script_issued>5</days_since_script_issued>
      <product_id>493</product_id><directions>1 daily</directions><quantity>1</quantity><repeats>5</repeats></prescription>
    <dispensing_history><days_since_dispensed>30</days_since_dispensed><drug_name>Salbutamol 100 microgram inhaler</drug_name><quantity>1</quantity>
      <repeats>2</repeats><dispensed>1</dispensed><instructions>2 puffs qid</instructions><pharmacist_initials>JD</pharmacist_initials></dispensing_history>
  </NPC></NPCs></scenario>";

        /// <summary>
        /// The NPC is looked up by its scenario id on every use and cast. The key is missing until
        /// the scenario has loaded, which is why Dispensing checks ContainsKey before touching it.
        /// </summary>
        static PharmacyPatientNPC Patient => (PharmacyPatientNPC)Conversationalist.allConversationalists["patient1"];

        // Logged in, in the local dispensing scenario, with the patient's data loaded.
        void Dispensing()
        {
            LoggedIn();
            // The folder name joins the scenario's name, language and region from its meta element
            // with underscores.
            var dir = ScenarioManager.localScenarioFolder + "Dispensing Test Scenario_en_au";
            System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(dir + "/scenario.xml", DispensingScenario);
            EvleNor.Scenario.SetEditMode(false);
            // Single throws unless exactly one local scenario is found, so no other scenario
            // folder may be left in LocalScenarios.
            EvleNor.Scenario.StartLoadingScenario(Globals.scenarioManager.FindLocalScenarios().Single());
            // Both prescriptions must be parsed before a test starts, since several tests page
            // through the two.
            WaitFor(() => Conversationalist.allConversationalists.ContainsKey("patient1") && Patient.ready && Patient.prescriptions.Count == 2, "the patient's data");
            // An error menu that opened during loading is dismissed; when none opened, nothing is
            // clicked.
            if (Menu<ErrorMenu>().isOpen) Do("click \"Main Menu/ErrorMenu/okButton\"");
        }

        // Logged in, in the tutorial scenario's pharmacy with the "au" product database on its shelves.
        void Pharmacy()
        {
            LoggedIn();
            // The tutorial can be started only once it appears in the scenario list, so that is
            // waited for first.
            WaitFor(() => ScenarioManager.allScenarios.Any(s => s.scenarioName == "Tutorial Scenario"), "the tutorial");
            Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Tutorial Scenario"));
            // The product database being ready and Shelf_0 existing together mark the pharmacy as
            // loaded and stocked.
            WaitFor(() => PharmacyGlobals.productDatabase.ready && GameObject.Find("Shelf_0") != null, "the pharmacy with its products");
        }

        /// <summary>
        /// Changes the version attribute on the server's copy of a region's database, under the
        /// same lock the server's records use.
        /// </summary>
        static void SetServerVersion(string region, int version) { lock (server.accounts) server.productDatabases[region].Root.SetAttributeValue("version", version); }

        [Fact]
        public void StartUpLoadsTheProductManifestDrugFormsUnitsAndATCCodes()
        {
            LoggedIn();
            // The au-database manifest entry and the Tablet drug form are loaded at start-up,
            // before any scenario.
            WaitFor(() => ProductDatabaseManager.allDatabases.ContainsKey("au-database") && DrugForms.verbs.ContainsKey("Tablet"), "the manifest and the drug forms");
            Assert.Contains("us", RegionSettingsMenu.regions);
            Assert.Equal("Inhale", DrugForms.verbs["Inhaler"]);
            Assert.Contains("microgram", DrugForms.units);
            Assert.Equal("paracetamol", ATCCode.allATCCodes["N02BE01"]);
            Assert.True(ATCCode.generics.ContainsKey("R03AC02"));
            // The Latin abbreviation bd is replaced by the localisation key for twice a day.
            Assert.Equal("Instructions/Abbreviations/TWICE a day", LatinAbbrev.ReplaceAbbreviation("bd"));

            // A newer drug forms version on the server downloads the forms again.
            WaitFor(() => DrugForms.version > 0, "the drug forms' version");
            // One above the loaded version, so the wait below can pass only after the game fetches
            // the forms again.
            var newer = DrugForms.version + 1;
            lock (server.accounts) server.drugForms.Root.SetAttributeValue("version", newer);
            PharmacyGlobals.pharmacyWebserverManager.GetDrugFormsVersion();
            WaitFor(() => DrugForms.version == newer, "the newer drug forms");
        }

        [Fact]
        public void TheProductsStandOnTheirShelvesAndANewerServerVersionIsDownloadedAgain()
        {
            Pharmacy();
            // The order of the products in Shelf_3's contents is part of the check.
            Assert.Equal(new[] { "Salbutamol 100 microgram inhaler [200]", "Amlodipine 5 mg tablets [30]" }, GameObject.Find("Shelf_3").GetComponent<InteractiveInventory>().contents.Select(p => p.objectName));
            Assert.Equal("paracetamol 500mg", PharmacyGlobals.productDatabase.FindById("485").examineText);

            // The same version loads the local file; a newer one on the server downloads it again.
            lock (server.accounts) server.calls.Clear();
            // With calls cleared, switching to us and back to au must reload au from its local
            // file. Its version is unchanged, so no products/database/au call is made.
            PharmacyGlobals.productDatabaseManager.Initialize("us");
            WaitFor(() => PharmacyGlobals.productDatabase.ready, "the us products");
            Assert.Equal("Acetaminophen 325 mg tablets [20]", PharmacyGlobals.productDatabase.FindById("601").objectName);
            PharmacyGlobals.productDatabaseManager.Initialize("au");
            WaitFor(() => PharmacyGlobals.productDatabase.ready, "the au products");
            Assert.False(Called("products/database/au"));
            // Raising the server's au version to 99 and refetching the manifest is what makes the
            // next au initialisation download again.
            SetServerVersion("au", 99);
            PharmacyGlobals.productDatabaseManager.FetchManifest();
            WaitFor(() => ProductDatabaseManager.allDatabases["au-database"] == 99, "the new manifest");
            PharmacyGlobals.productDatabaseManager.Initialize("us");
            PharmacyGlobals.productDatabaseManager.Initialize("au");
            // ready may still come from the us products' load, so the wait is for the file the download writes.
            WaitFor(() => Called("products/database/au") && PharmacyGlobals.productDatabase.ready
                && System.IO.File.ReadAllText(PharmacyGlobals.productDatabase.fullFilename).Contains("version=\"99\""), "the au products downloaded again");
        }

        [Fact]
        public void TheDispensingComputerFindsAProductBuildsItsLabelAndTheRobotBringsTheBox()
        {
            Pharmacy();
            // use() opens the dispensing computer's menu directly, without a click on the
            // computer.
            Object.FindObjectOfType<InteractiveDispensingComputer>().use();
            Assert.True(Menu<DispensingComputerMenu>().isOpen);
            // A two-word search lists the salbutamol inhaler and leaves out amlodipine. Further
            // down, beta-2 matches an ATC group's label and salbu a generic, each shown under its
            // own result label.
            Do("type " + Computer + "productSearchForm/searchInput\" \"salbu inhaler\"");
            var results = Actions.Show();
            Assert.Contains("Label: Salbutamol 100 microgram inhaler [200]", results);
            Assert.DoesNotContain("Label: Amlodipine", results);
            Do("type " + Computer + "productSearchForm/searchInput\" \"beta-2\"");
            Assert.Contains("Label: Selective beta-2-adrenoreceptor agonists [R03AC]", Actions.Show());
            Do("type " + Computer + "productSearchForm/searchInput\" salbu");
            Assert.Contains("Generic Search Result salbutamol/Label: salbutamol", Actions.Show());
            Do("click " + Computer + "productSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/Product Search Result 491\"");
            // The picks are list indices, not values. Dose index 5 gives two and frequency index 1
            // gives bd, as the coded text below shows: 2//bd//7//False//1//d//L2, with 7 the typed
            // duration and L2 the no alcohol comment.
            Do("pick " + Computer + "instructionsLabelForm/doseDropdown\" 5");
            Do("pick " + Computer + "instructionsLabelForm/freqDropdown\" 1");
            Do("type " + Computer + "instructionsLabelForm/durationInput\" 7");
            Do("toggle " + Computer + "instructionsLabelForm/Extra Comments/No alcohol[L2]\" on");
            const string label = "Instructions/Verb/Inhale Instructions/Abbreviations/TWO Instructions/Noun/plural/Inhaler Instructions/Abbreviations/TWICE a day Instructions/For 7 Instructions/Days Instructions/Abbreviations/*No alcohol";
            Assert.Contains("labelText: " + label, Actions.Show());

            // Fetching closes the menu and sends the robot, which makes the box at the shelf and
            // drops it at the computer's drop-off.
            Do("call \"Main Menu\" DispensingComputerMenu.FetchProduct");
            Assert.False(Menu<DispensingComputerMenu>().isOpen);
            var robot = Object.FindObjectOfType<DispensingRobot>();
            // Its route: to the shelf, where the box is made in its hand; to the dispensary, where it drops it; back to its dock.
            float From(string waypoint) => Vector3.Distance(robot.transform.position, GameObject.Find(waypoint).transform.position);
            // The box first exists under its product name while the robot is within 1.5 of Shelf 3
            // Waypoint; a Rigidbody on it marks it as dropped.
            WaitFor(() => GameObject.Find("Salbutamol 100 microgram inhaler [200]") != null, "the box in the robot's hand");
            Assert.True(From("Shelf 3 Waypoint") < 1.5f);
            WaitFor(() => GameObject.Find("Salbutamol 100 microgram inhaler [200]") is GameObject b && b.GetComponent<Rigidbody>() != null, "the box dropped off");
            Assert.True(From("Robot Dispensary Waypoint") < 1.5f);
            var box = GameObject.Find("Salbutamol 100 microgram inhaler [200]").GetComponent<PhysicalTakeableProduct>();
            // The dropped box lies within 1 cm of the drop-off point and carries both the built
            // label text and the coded label.
            Assert.True(Vector3.Distance(GameObject.Find("Dispensing Computer/Box Drop Off").transform.position, box.transform.position) < 0.01f);
            Assert.Equal(label, box.instructions);
            Assert.Equal("2//bd//7//False//1//d//L2", box.instructionsLabel.ToCodedText());
            // No patient was chosen on the computer, so the box holds the localisation key for no
            // patient.
            Assert.Equal("Menus/Dispensing Computer/No patient selected", box.patientName);
            // The Animator's Powered flag turning false marks the robot as docked, and it must
            // then be within 1.5 of its dock waypoint.
            WaitFor(() => !robot.GetComponent<Animator>().GetBool("Powered"), "the robot docked");
            Assert.True(From("Robot Dock Waypoint") < 1.5f);
        }

        [Fact]
        public void EachFetchMakesANewBoxAndTheBoxesFetchedBeforeStay()
        {
            Pharmacy();
            // Two fetches of the same product, each given 30 s, must leave two boxes of that name:
            // the second does not replace the first.
            for (var fetch = 0; fetch < 2; fetch++)
            {
                Object.FindObjectOfType<InteractiveDispensingComputer>().use();
                Do("type " + Computer + "productSearchForm/searchInput\" salbu");
                Do("click " + Computer + "productSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/Product Search Result 491\"");
                Do("click " + Computer + "fetchAndLabelButton\"");
                Do("wait 30");
            }
            Assert.Equal(2, Object.FindObjectsOfType<PhysicalTakeableProduct>().Count(b => b.name == "Salbutamol 100 microgram inhaler [200]"));
        }

        [Fact]
        public void TheRobotWithoutItsDispensaryWaypointSwitchesOff()
        {
            Pharmacy();
            var robot = Object.FindObjectOfType<DispensingRobot>();
            // Without its dispensary waypoint, the robot is sent to a name that no longer exists.
            // Its game object is deactivated while it still holds the box for product 493 under
            // its sp transform.
            Object.Destroy(GameObject.Find("Robot Dispensary Waypoint"));
            robot.FetchProduct(PharmacyGlobals.productDatabase.FindById("493"), "Robot Dispensary Waypoint", GameObject.Find("Dispensing Computer/Box Drop Off").transform);
            Do("wait 5");
            WaitFor(() => !robot.gameObject.activeSelf, "the robot switched off");
            Assert.NotNull(robot.sp.transform.Find("Omeprazole 20 mg capsules [30]"));
        }

        [Fact]
        public void AProductIsSuggestedAppliedByTheServerAndDeletedWithAReason()
        {
            LoggedIn();
            WaitFor(() => ProductDatabaseManager.allDatabases.ContainsKey("au-database"), "the manifest");
            var version = ProductDatabaseManager.allDatabases["au-database"];
            Do("call \"Main Menu\" EditProductDatabaseMenu.open true");
            // Loading the downloaded database empties it, so a product added before then is lost.
            WaitFor(() => System.IO.File.Exists(PharmacyGlobals.productDatabase.fullFilename), "the products downloaded");
            // The new product gets a name, pack size, ATC group and one ibuprofen 250 mg
            // component; its first submission has no reason, which the server refuses.
            Do("call \"Main Menu\" EditProductDatabaseMenu.AddNewProduct");
            Do("type " + Product + "nameInput\" \"Naproxen 250 mg tablets\"");
            Do("type " + Product + "packSizeInput\" 50");
            Do("type " + Product + "ATCproductSearchForm/searchInput\" propionic");
            Do("click " + Product + "ATCproductSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/ATC Search Result Propionic acid derivatives\"");
            Do("type " + Product + "drugComponentPopulator/formPrefab(Clone)/genericComponentSearchForm/searchInput\" ibupro");
            Do("click " + Product + "drugComponentPopulator/formPrefab(Clone)/genericComponentSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/Generic Search Result ibuprofen\"");
            Do("type " + Product + "drugComponentPopulator/formPrefab(Clone)/strength\" 250");
            Do("click " + Product + "submitButton\"");
            WaitFor(() => Menu<ErrorMenu>().isOpen, "the server's refusal");
            Assert.Contains("Add suggestion failed! A reason is needed", Actions.Show());

            Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("type " + Product + "reasonInput\" \"Not in the database\"");
            Do("click " + Product + "submitButton\"");
            // The server accepting the suggestion raises the au-database version in the manifest
            // above the one read at the start.
            WaitFor(() => ProductDatabaseManager.allDatabases["au-database"] > version, "the raised version in the manifest");
            // Single needs exactly one match, so an entry under key "0" with the same name is left
            // out; the other entry's id is then looked up on the server.
            var added = PharmacyGlobals.productDatabase.AllProducts.Single(p => p.Value.productName == "Naproxen 250 mg tablets" && p.Key != "0").Value;
            lock (server.accounts)
            {
                var product = server.productDatabases["au"].Descendants("product").Single(p => p.Attribute("id").Value == added.id);
                // The ATC group picked as propionic acid derivatives is stored as M01AE, and the
                // component's detail values join to ibuprofen 250 mg.
                Assert.Equal("M01AE", product.Element("ATCcode").Value);
                Assert.Equal("ibuprofen 250 mg", string.Join(" ", product.Descendants("detail").Elements().Select(e => e.Value)));
            }

            Assert.Contains("Menus/Product DB/Add suggestion received", Actions.Show());
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            // An empty reason makes the delete show the message asking for a reason.
            Do("type " + Product + "reasonInput\" \"\"");
            Do("click " + Product + "deleteButton\"");
            Assert.Contains("ErrorMessage/You must enter a reason", Actions.Show());
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("type " + Product + "reasonInput\" Duplicate");
            Do("click " + Product + "deleteButton\"");
            WaitFor(() => Actions.Show().Contains("Menus/Product DB/Delete suggestion received"), "the deletion");
            lock (server.accounts) Assert.DoesNotContain(server.productDatabases["au"].Descendants("product"), p => p.Attribute("id").Value == added.id);
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            // Once the product is gone from the server, deleting the same id again is refused with
            // a message naming that id.
            Do("click " + Product + "deleteButton\"");
            WaitFor(() => Actions.Show().Contains("Delete suggestion failed! No product has the id " + added.id), "the unknown id refused");
        }
    
        [Fact]
        public void ProvidedProductsAreJudgedByTheProvisionRulesOrTheDefaultScore()
        {
            Pharmacy();
            PharmacyPatientNPC npc = null;
            var rules = new System.Xml.XmlDocument();
            // Two rules. Product 485 scores for itself, its exact label and a dose of 1 to 2 by
            // route 0; an R06 rule of type 1 with strength 0 is worth 4.
            rules.LoadXml("<products>" +
                "<provided_product id='485' type='0' strength='500'><score modifier='10'>Paracetamol for the headache</score><dependencies/>" +
                "<instructions><text>2//qid//0//False//1//d</text><score modifier='5'>Right label</score></instructions>" +
                "<doseAdministration minDose='1' maxDose='2' route='0'><score modifier='3'>Right dose</score></doseAdministration></provided_product>" +
                "<provided_product id='R06' type='1' strength='0'><score modifier='4'>An antihistamine</score><dependencies/></provided_product></products>");
            // Patient makes a new NPC each time, with freshly loaded rules keyed by each rule's
            // id.
            void Patient()
            {
                npc = new GameObject("Patient").AddComponent<PharmacyPatientNPC>();
                foreach (System.Xml.XmlNode n in rules.SelectNodes("products/provided_product"))
                {
                    var rule = ScriptableObject.CreateInstance<ProductProvision>();
                    rule.LoadFromXml(n);
                    npc.productProvisionRules.Add(rule.id, rule);
                }
            }
            Patient();
            // Give builds a box from the database product with the given coded label and
            // administered dose, and counts it as provided to the current NPC.
            TakeableProduct Give(string id, string label, float dose)
            {
                var box = new GameObject("box " + id).AddComponent<PhysicalTakeableProduct>();
                box.CopyFrom(PharmacyGlobals.productDatabase.FindById(id));
                box.instructionsLabel = ScriptableObject.CreateInstance<InstructionsLabel>();
                box.instructionsLabel.LoadFromCodedText(label);
                box.administeringDose = dose;
                npc.productsProvided.Add(box);
                return box;
            }
            // The six expected scores trace as follows: 10 for 485 and 5 for its exact label, -5
            // for its dose of 4 outside 1 to 2, 4 from the R06 rule, -5 for a second product in
            // that same group, and -2 for a product no rule matches.
            Give("485", "2//qid//0//False//1//d", 4);
            Give("494", "1//d//0//False//1//d", 0);
            Give("495", "1//d//0//False//1//d", 0);
            Give("487", "1//d//0//False//1//d", 0);
            npc.EvaluateProvidedProducts();
            var scores = Globals.scenario.scoreEvents.Values.Select(e => e.score.score + " " + e.score.rationale).ToList();
            // Both lists are sorted before comparing, so the order the events were recorded in
            // does not matter.
            Assert.Equal(new[] { "10 Paracetamol for the headache", "5 Right label", "-5 Dose Administration/Incorrect dose administered",
                "4 An antihistamine", "-5 ScoreCard/Dispensed same group", "-2 ScoreCard/Wrong product" }.OrderBy(x => x), scores.OrderBy(x => x));

            Globals.scenario.scoreEvents.Clear();
            Patient();
            // The label 1//bd differs from the rule's 2//qid and scores 0 with its message; the
            // dose of 2 lies within 1 to 2 and scores 3.
            Give("485", "1//bd//0//False//1//d", 2);
            npc.EvaluateProvidedProducts();
            Assert.Contains(Globals.scenario.scoreEvents.Values, e => e.score.score == 0 && e.score.rationale == "Incorrect usage instructions on label.");
            Assert.Contains(Globals.scenario.scoreEvents.Values, e => e.score.score == 3 && e.score.rationale == "Right dose");
        }
    
        [Fact]
        public void DispenseThePrescriptionGiveItToThePatientAndTheScoreCardJudgesIt()
        {
            Dispensing();
            // Clicking the patient also makes them the dispensing computer's patient, and the
            // first dialog option shows the au prescription with its PBS mark.
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.Same(Patient, Menu<DispensingComputerMenu>().GetPatient());
            Do("click \"Main Menu/PharmacyDialogMenu\" \"May I see your prescription?\"");
            Assert.Contains("au/PBS: X", Actions.Show());
            // Escape and the close button leave the prescription and the dialog before the
            // computer is clicked.
            Do("key Escape");
            Do("click \"Main Menu/PharmacyDialogMenu/TabGroupLayout/CloseButton\"");
            Do("click \"Dispensing Computer\"");
            // The computer shows the patient as last name, a comma, then given names.
            Assert.Contains("Patient Name: Smith, Pat", Actions.Show());
            Do("type " + Computer + "productSearchForm/searchInput\" salbu");
            Do("click " + Computer + "productSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/Product Search Result 491\"");
            // Dose index 5 and frequency index 3 give the rule's two puffs four times a day, which
            // the score card's label feedback confirms; the 10 s wait lets the robot bring the
            // box.
            Do("pick " + Computer + "instructionsLabelForm/doseDropdown\" 5");
            Do("pick " + Computer + "instructionsLabelForm/freqDropdown\" 3");
            Do("click " + Computer + "fetchAndLabelButton\"");
            Do("wait 10");
            const string box = "Salbutamol 100 microgram inhaler [200]";
            Do("click \"" + box + "\"");
            // Giving the box through the context menu records the patient1.salbutamol.given event
            // and adds the box to the patient's provided products.
            Do("click \"Context Menu\" \"Functions/give to\"");
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.True(EvleNor.Scenario.usedEvents.ContainsKey("patient1.salbutamol.given"));
            Assert.Equal(box, Patient.productsProvided.Single().objectName);

            Do("click \"" + Patient.gameObject.name + "\"");
            // Goodbye's response raises end_scenario, which opens the score card.
            Do("click \"Main Menu/PharmacyDialogMenu\" Goodbye.");
            WaitFor(() => Menu<ScoreCardMenu>().isOpen, "the score card");
            var card = Actions.Show();
            Assert.Contains("Feedback: Supplied the salbutamol inhaler", card);
            Assert.Contains("Feedback: Labelled two puffs four times a day", card);
            // 15 of 20 is 10 for the inhaler plus 5 for its label. The paracetamol rule's 2 and 3
            // are not earned, since that box was never given.
            Assert.Contains("Points: 15 / 20", card);
            WaitFor(() => Called("add_score"), "the score sent");
        }
    
        [Fact]
        public void APreplacedBoxIsFilledFromTheDatabaseAndSamplingItCosts()
        {
            Dispensing();
            // The box placed in the scene takes its name and examine text from the product
            // database.
            var box = GameObject.Find("Paracetamol Box").GetComponent<ManualPhysicalTakeableProduct>();
            Assert.Equal("Paracetamol 500 mg tablets [20]", box.objectName);
            Assert.Equal("paracetamol 500mg", box.examineText);
            Do("click \"Paracetamol Box\"");
            Do("click \"Context Menu\" Functions/use");
            // Using a product box samples it: -3 on the score and a blur filter on the main
            // camera.
            Assert.Contains(Globals.scenario.scoreEvents.Values, e => e.score.score == -3 && e.score.rationale == "ScoreCard/Youre not meant to sample");
            Assert.NotNull(Camera.main.GetComponent<CameraFilterPack_Blur_Focus>());
            // Sampled again while the first blur lasts, each blur goes when its time is up.
            Do("click \"Paracetamol Box\"");
            Do("click \"Context Menu\" Functions/use");
            // Ten seconds after two samples, no blur component remains on the camera.
            Do("wait 10");
            Assert.Null(Camera.main.GetComponent<CameraFilterPack_Blur_Focus>());
        }

        [Fact]
        public void AdministerADoseAndThePatientResponds()
        {
            Dispensing();
            Do("click \"Paracetamol Box\"");
            Do("click \"Context Menu\" Functions/administer");
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.True(Menu<DoseAdministrationMenu>().isOpen);
            Assert.Contains("administerButton (disabled)", Actions.Show());
            // Route 0 and a dose of 2 fit the scenario's dose rule for 485, 1 to 2 by route 0, so
            // the patient says its response line and the later evaluation scores 3.
            Do("pick \"Main Menu/DoseAdministrationMenu/doseAdministrationForm/routeAdminDropdown\" 0");
            Do("type \"Main Menu/DoseAdministrationMenu/doseAdministrationForm/doseInput\" 2");
            Do("click \"Main Menu/DoseAdministrationMenu/doseAdministrationForm/administerButton\"");
            Assert.Equal("Thank you, my headache is easing.", Patient.npcText.textRenderer.text);
            Assert.True(EvleNor.Scenario.usedEvents.ContainsKey("patient1.paracetamol.administered"));
            Patient.EvaluateProvidedProducts();
            Assert.Contains(Globals.scenario.scoreEvents.Values, e => e.score.score == 3 && e.score.rationale == "Two tablets by mouth");
            // Once administered, the box is given as any product is.
            Do("click \"Paracetamol Box\"");
            Do("click \"Context Menu\" \"Functions/give to\"");
            Do("click \"" + Patient.gameObject.name + "\"");
            Assert.True(EvleNor.Scenario.usedEvents.ContainsKey("patient1.paracetamol.given"));
        }
    
        [Fact]
        public void TheBedsChartShowsItsPatientsAdmissionMedicinesAndAllergies()
        {
            LoggedIn();
            WaitFor(() => ScenarioManager.allScenarios.Any(s => s.scenarioName == "Hospital Tutorial Scenario"), "the hospital tutorial");
            EvleNor.Scenario.StartLoadingScenario(ScenarioManager.allScenarios.Single(s => s.scenarioName == "Hospital Tutorial Scenario"));
            // The hospital tutorial's patient1 is a HospitalPatientNPC; the chart on bed 1 is
            // linked to it only some time after loading, so that link is waited for separately.
            WaitFor(() => Conversationalist.allConversationalists.TryGetValue("patient1", out var p) && p is HospitalPatientNPC h && h.ready, "the hospital patient");
            var patient = (HospitalPatientNPC)Conversationalist.allConversationalists["patient1"];
            WaitFor(() => GameObject.Find("Bed 1 Patient Chart").GetComponent<InteractivePatientChart>().npc == patient, "the bed's chart linked to its patient");
            if (Menu<ErrorMenu>().isOpen) Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("click \"Bed 1 Patient Chart\"");
            Assert.True(Menu<PatientChartMenu>().isOpen);
            var chart = Actions.Show();
            // The chart names the patient last name first and quotes each allergy and admission
            // medicine as its own string.
            Assert.Contains("patientNameText: Brown, Jo", chart);
            Assert.Contains("historyOfPresentIllnessText: Admitted with a chest infection", chart);
            Assert.Contains("\"Penicillin (rash).\"", chart);
            Assert.Contains("\"Amlodipine 5 mg one daily.\"", chart);
        }
    
        [Fact]
        public void PrescriptionsShowByTheirRegionAndStepThroughTheUnlockedOnes()
        {
            Dispensing();
            Do("click \"" + Patient.gameObject.name + "\"");
            // The second dialog option shows the us prescription, which has no PBS mark; Next
            // keeps showing it while it is the only one unlocked.
            Do("click \"Main Menu/PharmacyDialogMenu\" \"And the other one?\"");
            var us = Actions.Show();
            Assert.Contains("us/ProductName: Omeprazole 20 mg capsules [30]", us);
            Assert.DoesNotContain("PBS: X", us);
            Do("click \"Main Menu/PrescriptionMenu/NextButton\"");
            Assert.Contains("us/ProductName: Omeprazole 20 mg capsules [30]", Actions.Show()); // the only one unlocked
            Do("key Escape");
            Do("click \"Main Menu/PharmacyDialogMenu\" \"May I see your prescription?\"");
            Assert.Contains("au/PBS: X", Actions.Show());
            // With both unlocked, two Prev steps from the au prescription pass through the us one
            // and come back to au.
            Do("click \"Main Menu/PrescriptionMenu/PrevButton\"");
            us = Actions.Show();
            Assert.Contains("us/ProductName: Omeprazole 20 mg capsules [30]", us);
            Assert.DoesNotContain("PBS: X", us);
            Do("click \"Main Menu/PrescriptionMenu/PrevButton\"");
            var au = Actions.Show();
            Assert.Contains("au/ProductName: Salbutamol 100 microgram inhaler [200]", au);
            Assert.Contains("au/PBS: X", au);
        }
    }
}
