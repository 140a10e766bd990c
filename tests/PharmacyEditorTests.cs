/*
 * Drives the scenario editor through scripted UI commands, fills an actor's pharmacy data,
 * starting vitals and hospital chart, then saves, previews and inspects the written scenario.xml
 * with LINQ to XML. Authoring prepares a logged-in paid account with a new scenario holding the
 * actor patient1. Edit opens one sub-menu from the actor panel, runs its commands and returns, and
 * SaveAndReload saves, reloads the scene and reopens the editor on the actor. Each test checks the
 * XML, reads the menus back through Actions.Show, then saves again and compares the patient node
 * with the earlier snapshot. The commands run in order, each path naming objects of the menu the
 * steps before it opened.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EvleNor;
using Host;
using Server;
using SydaNex;
using Xunit;

namespace Tests
{
    // The pharmacy editor's jobs: an actor's pharmacy data and a hospital patient's chart, filled in
    // the editor's menus, written into the scenario's XML and read back.
    public class PharmacyEditorTests : GameTest
    {
        /// <summary>
        /// Root of the actor panel: the sub-menu buttons, the NPC dropdown and the actor's edit
        /// form are all addressed under it.
        /// </summary>
        const string Actors = "Main Menu/EditScenarioMenu/Actors";
        const string History = "Main Menu/EditDispensingHistoryMenu/populator";
        const string Scripts = "Main Menu/EditPrescriptionsMenu/populator";
        const string Rules = "Main Menu/EditProductProvisionMenu/populator";
        /// <summary>
        /// With a single rule added, this clone path names that rule's form.
        /// </summary>
        const string Rule = Rules + "/productProvisionFormPrefab(Clone)";
        const string Vitals = "Main Menu/EditStartingVitalsMenu/form";

        /// <summary>
        /// The file is read again on every access, so taking Saved at two moments gives two
        /// independent snapshots; the folder follows the name Refill set in Authoring.
        /// </summary>
        static string Saved => File.ReadAllText(Path.Combine(ScenarioManager.localScenarioFolder, "Refill_en_au", "scenario.xml"));

        // The actor's saved data: its node without the destinations (an empty npcid is read back as its actor's).
        static string Patient(string xml)
        {
            // Single throws when patient1 is missing or appears twice, so the test fails here
            // rather than comparing nothing.
            var npc = XDocument.Parse(xml).Descendants("NPC").Single(n => (string)n.Attribute("id") == "patient1");
            // Only this parsed copy loses the elements; the file on disk is untouched.
            npc.Elements("destination").Remove();
            // The node is serialized with all its attributes and children, so callers compare
            // text, and any change of order or value makes the strings differ.
            return npc.ToString();
        }

        // A paid account (the editor is for paid accounts) editing a new scenario with the actor patient1 of the given class.
        void Authoring(int npcClass, int scene = 0)
        {
            var account = Registered("secret1");
            account.SetPaidForTest();
            LogIn("secret1", false);
            // WaitFor blocks until the condition holds; the second argument names what is awaited.
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Do("call \"Main Menu\" MainMenu.CreateNewScenario");
            Do("call \"Main Menu\" NewScenarioMenu.SetScenarioName Refill");
            Do($"call \"Main Menu\" NewScenarioMenu.SetScene {scene}");
            Do("call \"Main Menu\" NewScenarioMenu.Save");
            // Saving a new scenario offers an actor; cancelling leaves the scenario without one,
            // so the test creates patient1 itself with a known id.
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the offer of an actor");
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\"");
            Do("call \"Main Menu\" EditScenarioMenu.open true");
            Do($"call \"{Actors}/NPCs\" NPCsDropdown.CreateNewActor patient1");
            // Both conditions are needed: the class dropdown below lives in the actor's edit form,
            // which needs the actor registered and the editor open.
            WaitFor(() => Conversationalist.allConversationalists.ContainsKey("patient1") && Menu<EditScenarioMenu>().isOpen, "the actor");
            // The index is the dropdown position; with 1, Worn casts the actor to
            // PharmacyPatientNPC.
            Do($"pick \"{Actors}/NPC/editNPCPrefab(Clone)/npcClassDropdown\" {npcClass}");
        }

        // Saved, then loaded again in its scene (the editor's preview), the editor open on the actor.
        void SaveAndReload()
        {
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            // The save reports through ErrorMenu, whose ok button must be clicked before the
            // preview can start.
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("call \"Main Menu\" EditScenarioMenu.Preview");
            // TryGetValue keeps the wait from throwing while patient1 is not yet registered in the
            // reloaded scene.
            WaitFor(() => Globals.scenario.ready && Conversationalist.allConversationalists.TryGetValue("patient1", out var c) && c.ready, "the scenario loaded again");
            actions.Settle(1);
            // A message may or may not appear after loading, so it is dismissed only when open.
            if (Menu<ErrorMenu>().isOpen) Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("call \"Main Menu\" EditScenarioMenu.open true");
            // Selects patient1 again, the test's single actor being expected at entry 1 of the
            // dropdown.
            Do($"pick \"{Actors}/NPCs\" 1");
        }

        // A sub-menu opened with the actor's button, its actions done, then back to the editor.
        void Edit(string button, string menu, params string[] lines)
        {
            Do($"click \"{Actors}/{button}\"");
            foreach (var line in lines) Do(line);
            // openLastMenu returns to the menu that opened the sub-menu, so the next Edit finds
            // the actor panel's buttons again.
            Do($"call \"Main Menu\" {menu}.openLastMenu");
        }

        [Fact]
        public void APharmacyPatientsHistoryPrescriptionProvisionRuleAndVitalsAreSavedAndReadBack()
        {
            Authoring(1);
            // The patient's name goes into the details form, then one history item is added and
            // all four of its fields typed.
            Edit("editDispensingHistoryButton", "EditDispensingHistoryMenu",
                $"type \"{History}/dispensingHistoryPatientDetailsForm(Clone)/firstName\" John",
                $"type \"{History}/dispensingHistoryPatientDetailsForm(Clone)/lastName\" Smith",
                $"call \"{History}\" EditDispensingHistoryPopulator.AddNewDispensingHistoryItem",
                $"type \"{History}/editDispensingHistoryPrefab(Clone)/drugNameInput\" \"Salbutamol 100 microgram inhaler\"",
                $"type \"{History}/editDispensingHistoryPrefab(Clone)/daysSinceDispensedInput\" 14",
                $"type \"{History}/editDispensingHistoryPrefab(Clone)/repeatsInput\" 5",
                $"type \"{History}/editDispensingHistoryPrefab(Clone)/pharmacistInitialsInput\" AB");
            // A product is chosen by searching and clicking a result; the number in the result's
            // name is what the XML later holds as product_id.
            Edit("editPrescriptionsButton", "EditPrescriptionsMenu",
                $"call \"{Scripts}\" PrescriptionsPopulator.CreateNewPrescription",
                $"type \"{Scripts}/prescriptionFormPrefab(Clone)/productSearchForm/searchInput\" \"salbu inhaler\"",
                $"click \"{Scripts}/prescriptionFormPrefab(Clone)/productSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/Product Search Result 491\"",
                $"type \"{Scripts}/prescriptionFormPrefab(Clone)/repeatsInput\" 4",
                $"type \"{Scripts}/prescriptionFormPrefab(Clone)/patientNameInput\" \"John Smith\"");
            // One rule with one directions entry and one dose administration, each carrying its
            // own score, so each score can be checked apart.
            Edit("editProductProvisionButton", "EditProductProvisionMenu",
                $"call \"{Rules}\" ProductProvisionPopulator.AddNewProductProvision",
                $"type \"{Rule}/productSearchForm/searchInput\" \"salbu inhaler\"",
                $"click \"{Rule}/productSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/Product Search Result 491\"",
                $"type \"{Rule}/scoreInput\" 10",
                $"type \"{Rule}/rationaleInput\" \"The reliever\"",
                $"click \"{Rule}/addDirectionsButton\"",
                $"pick \"{Rule}/directionsPopulator/directionsFormPrefab(Clone)/instructionsLabelForm/doseDropdown\" 5",
                $"pick \"{Rule}/directionsPopulator/directionsFormPrefab(Clone)/instructionsLabelForm/freqDropdown\" 7",
                $"type \"{Rule}/directionsPopulator/directionsFormPrefab(Clone)/scoreInput\" 5",
                $"click \"{Rule}/addDoseAdminButton\"",
                $"type \"{Rule}/doseAdministrationPopulator/formPrefab(Clone)/minDoseInput\" 1",
                $"type \"{Rule}/doseAdministrationPopulator/formPrefab(Clone)/maxDoseInput\" 2",
                $"type \"{Rule}/doseAdministrationPopulator/formPrefab(Clone)/scoreInput\" 3");
            Edit("editStartingVitalsButton", "EditStartingVitalsMenu",
                $"type \"{Vitals}/heartRateInput\" 96",
                $"type \"{Vitals}/bpSystolicInput\" 135",
                $"toggle \"{Vitals}/pulseOximeterToggle\" on");

            SaveAndReload();
            // Snapshot of the first save, kept for the round-trip comparison at the end.
            var saved = Saved;
            var npc = XDocument.Parse(saved).Descendants("NPC").Single(n => (string)n.Attribute("id") == "patient1");
            Assert.Equal("John", (string)npc.Element("given_names"));
            // The four child values are joined with spaces, so one assertion shows the whole
            // history item.
            Assert.Equal("Salbutamol 100 microgram inhaler 14 5 AB", string.Join(" ", new[] { "drug_name", "days_since_dispensed", "repeats", "pharmacist_initials" }.Select(e => (string)npc.Element("dispensing_history").Element(e))));
            // The prescription's class attribute is appended though the test never set it, so its
            // default value is checked too.
            Assert.Equal("491 4 John Smith au", string.Join(" ", new[] { "product_id", "repeats", "patient_name" }.Select(e => (string)npc.Element("prescription").Element(e))) + " " + (string)npc.Element("prescription").Attribute("class"));
            var rule = npc.Element("action").Element("products").Element("provided_product");
            // The typed score 10 lands in the score's modifier attribute and the rationale in the
            // score's text.
            Assert.Equal("491 0 10 The reliever", $"{rule.Attribute("id").Value} {rule.Attribute("type").Value} {rule.Element("score").Attribute("modifier").Value} {rule.Element("score").Value}");
            // The two picked dropdowns come back as one delimited text; the directions score 5
            // typed in the editor lands in the modifier.
            Assert.Equal("2//prn//0//False//1//d 5", rule.Element("instructions").Element("text").Value + " " + rule.Element("instructions").Element("score").Attribute("modifier").Value);
            // Doses typed as 1 and 2 are written with four decimals, while the score 3 keeps its
            // integer form.
            Assert.Equal("1.0000 2.0000 3", $"{rule.Element("doseAdministration").Attribute("minDose").Value} {rule.Element("doseAdministration").Attribute("maxDose").Value} {rule.Element("doseAdministration").Element("score").Attribute("modifier").Value}");
            // Typed 96 and 135 are written with one decimal.
            Assert.Equal("96.0 135.0", (string)npc.Element("startVitals").Attribute("heartRate") + " " + (string)npc.Element("startVitals").Attribute("bpSystolic"));
            // The toggled device is checked through the attachment element whose type attribute is
            // "1".
            Assert.Equal("True", (string)npc.Elements("attachment").Single(a => (string)a.Attribute("type") == "1").Attribute("isAttached"));

            // Read back, the menus show the same.
            Do($"click \"{Actors}/editDispensingHistoryButton\"");
            // Actions.Show lists the open UI as lines such as field, text or toggle entries, and
            // Contains checks one such line is present.
            Assert.Contains($"field {History}/editDispensingHistoryPrefab(Clone)/drugNameInput = \"Salbutamol 100 microgram inhaler\"", Actions.Show());
            Do("call \"Main Menu\" EditDispensingHistoryMenu.openLastMenu");
            Do($"click \"{Actors}/editPrescriptionsButton\"");
            // The heading is built on load from the saved prescription and the product data, and
            // is asserted verbatim.
            Assert.Contains($"text {Scripts}/prescriptionFormPrefab(Clone)/headingId: PrescriptionID: [1] Product: [Salbutamol 100 microgram inhaler [200]]", Actions.Show());
            Do("call \"Main Menu\" EditPrescriptionsMenu.openLastMenu");
            Do($"click \"{Actors}/editProductProvisionButton\"");
            var rules = Actions.Show();
            // Heading, directions and dose lines are all checked against one Show taken while the
            // provision menu is open.
            Assert.Contains($"text {Rule}/headingId: Product: [491 - Salbutamol 100 microgram inhaler] Dependencies: [] Score: [10]", rules);
            Assert.Contains("directionsFormPrefab(Clone)/headingText: Instructions/Verb/Inhale Instructions/Abbreviations/TWO Instructions/Noun/plural/Inhaler Instructions/Abbreviations/when required [Score 5]", rules);
            Assert.Contains("doseAdministrationPopulator/formPrefab(Clone)/headingText: minDose:1. maxDose:2. Route:0", rules);
            Do("call \"Main Menu\" EditProductProvisionMenu.openLastMenu");
            Do($"click \"{Actors}/editStartingVitalsButton\"");
            var vitals = Actions.Show();
            // The heart rate reads back as "96.0", the saved format, not the "96" typed.
            Assert.Contains($"field {Vitals}/heartRateInput = \"96.0\"", vitals);
            Assert.Contains($"toggle {Vitals}/pulseOximeterToggle on", vitals);
            Do("call \"Main Menu\" EditStartingVitalsMenu.openLastMenu");

            // What is read back is written the same.
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            // An unchanged node shows that loading then saving again neither loses nor adds
            // anything for patient1.
            Assert.Equal(Patient(saved), Patient(Saved));
        }

        [Fact]
        public void APatientWearsTheDevicesItsStartingVitalsNameInTheEditorAndWhenTheScenarioLoads()
        {
            Authoring(1);
            Edit("editStartingVitalsButton", "EditStartingVitalsMenu",
                $"toggle \"{Vitals}/pulseOximeterToggle\" on",
                $"toggle \"{Vitals}/bloodPressureCuffToggle\" on");
            // Checked once in the editor and once after the reload, so both the menu and the
            // scenario load must attach the devices.
            Worn();
            SaveAndReload();
            Worn();
        }

        // patient1 wears the pulse oximeter and the blood-pressure cuff, each on its mount point.
        static void Worn()
        {
            var patient = (PharmacyPatientNPC)Conversationalist.allConversationalists["patient1"];
            // The tag search finds the device in the scene, and Same requires its parent to be the
            // very mount-point transform of the patient.
            Assert.Same(patient.pulseOximeterMountPoint, UnityEngine.GameObject.FindGameObjectWithTag("PulseOximeter").transform.parent);
            Assert.Same(patient.bpCuffMountPoint, UnityEngine.GameObject.FindGameObjectWithTag("BloodPressureCuff").transform.parent);
        }

        /// <summary>
        /// Root of the chart form; every entry in Entries is addressed under it.
        /// </summary>
        const string Chart = "Main Menu/EditPatientChartMenu/form";

        // Each list of the chart: its populator, the method that adds an entry, and a field of the entry (under its prefab) filled with a value.
        static readonly (string list, string add, string field, string value)[] Entries =
        {
            ("allergiesPopulator", "EditAllergiesPopulator.AddNew", "itemPrefab(Clone)/input", "Penicillin"),
            ("chartedMedicinesPopulator", "EditChartedMedicinesPopulator.AddNew", "itemPrefab(Clone)/medicineInput", "Amoxicillin 500 mg capsules"),
            ("homeMedicinesPopulator", "EditHomeMedicinesPopulator.AddNew", "itemPrefab(Clone)/medicineInput", "Salbutamol inhaler"),
            ("labResultsPopulator", "EditLabResultsPopulator.AddNew", "resultPrefab(Clone)/resultNameInput", "Haemoglobin"),
            ("editNotesPopulator", "EditNotesPopulator.AddNew", "notePrefab(Clone)/noteInput", "Admitted with a cough"),
            ("editObservationsPopulator", "EditObservationsPopulator.AddNew", "prefab(Clone)/heartRate", "96"),
            ("medicalHistoryPopulator", "EditStringEncapsulatedHistoryPopulator.AddNewMedicalHistory", "itemPrefab(Clone)/medicineInput", "Asthma"),
            ("socialHistoryPopulator", "EditStringEncapsulatedHistoryPopulator.AddNewSocialHistory", "itemPrefab(Clone)/medicineInput", "Non-smoker"),
            ("imageAttachmentsPopulator", "EditImageAttachmentsPopulator.AddNew", "itemPrefab(Clone)/imageNameInputfield", "chest-xray.png"),
        };

        [Fact]
        public void AHospitalPatientsChartIsSavedAndReadBack()
        {
            // Class 2 in scene 2, unlike the other tests, which use the defaults.
            Authoring(2, 2); // in the hospital
            // The image attached: a picture the author has placed in the scenario's images (the file browser's copy).
            Directory.CreateDirectory(Path.Combine(Globals.scenario.fullDirectory, "Images"));
            // Only the file's presence under Images matters; its content is asserted nowhere.
            File.WriteAllBytes(Path.Combine(Globals.scenario.fullDirectory, "Images", "chest-xray.png"), new byte[] { 137, 80, 78, 71 });
            // Bed entry 1 is written as "Bed 1".
            Do($"pick \"{Actors}/NPC/editNPCPrefab(Clone)/npcBedAssigned\" 1");
            Do($"click \"{Actors}/editPatientChartButton\"");
            foreach (var (list, add, field, value) in Entries)
            {
                // Each add method creates one entry, then its field is typed; the same tuples
                // drive the read-back loop below, so a list added to Entries is covered by both.
                Do($"call \"{Chart}/{list}\" {add}");
                Do($"type \"{Chart}/{list}/{field}\" \"{value}\"");
            }
            // A decimal typed key by key, and a dependency for a new entry, which has none yet.
            Do($"type \"{Chart}/editObservationsPopulator/prefab(Clone)/temperature\" 37.5");
            // Dependencies are typed into the charted medicine entry the loop created.
            Do($"type \"{Chart}/chartedMedicinesPopulator/itemPrefab(Clone)/dependencyInput\" patient1.paracetamol.given");
            Do("call \"Main Menu\" EditPatientChartMenu.openLastMenu");

            SaveAndReload();
            var npc = XDocument.Parse(Saved).Descendants("NPC").Single(n => (string)n.Attribute("id") == "patient1");
            Assert.Equal("Bed 1", (string)npc.Element("bedAssigned"));
            // Each of these lists must hold exactly one entry: Single throws on none or several.
            Assert.Equal(new[] { "Penicillin", "Salbutamol inhaler", "Asthma", "Non-smoker" },
                new[] { "allergies", "homeMedicines", "medicalHistory", "socialHistory" }.Select(list => (string)npc.Element(list).Elements().Single().Element("value")));
            Assert.Equal("Amoxicillin 500 mg capsules", (string)npc.Element("chartedMedications").Element("chartedMedication").Element("medication"));
            // The class is written though the test never chose one.
            Assert.Equal("au_pbs_regular", (string)npc.Element("chartedMedications").Element("chartedMedication").Attribute("class"));
            Assert.Equal("Haemoglobin", (string)npc.Element("laboratoryResults").Element("labResult").Attribute("test"));
            Assert.Equal("Admitted with a cough", (string)npc.Element("patientNotes").Element("patientNote").Attribute("note"));
            // Numbers in observations are written with three decimals, whether typed as an integer
            // or as a decimal.
            Assert.Equal("96.000", (string)npc.Element("chartedObservations").Element("observation").Element("heartRate").Element("value"));
            Assert.Equal("37.500", (string)npc.Element("chartedObservations").Element("observation").Element("temperature").Element("value"));
            Assert.Equal("patient1.paracetamol.given", (string)npc.Element("chartedMedications").Element("chartedMedication").Element("dependencies"));
            Assert.Equal("chest-xray.png", (string)npc.Element("imageAttachments").Element("imageAttachment").Element("image").Attribute("imageName"));

            // Read back, the chart editor shows the same; what is read back is written the same.
            Do($"click \"{Actors}/editPatientChartButton\"");
            var chart = Actions.Show();
            // The add method is not needed to read back, only the field and its expected value.
            foreach (var (list, _, field, value) in Entries)
                Assert.Contains($"field {Chart}/{list}/{field} = \"{value}\"", chart);
            Do("call \"Main Menu\" EditPatientChartMenu.openLastMenu");
            SaveAndReload();
            // Here the snapshot is taken after a second load, so the comparison covers a save made
            // from loaded chart data.
            var saved = Saved;
            Do("call \"Main Menu\" EditScenarioMenu.TrySave");
            Assert.Equal(Patient(saved), Patient(Saved));
        }
    }
}
