// Builds, in code, the pharmacy game's menu parts in the game system (the dispensing computer, the
// product database and product edit menus, prescriptions, dose administration, patient charts and
// the pharmacy editor menus): each menu's own forms and populators, and the prefabs the populators
// instantiate, with the project's real forms. No art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvleNor;
using SydaNex;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Pharmacy
    {
        // The form a populator's prefab holds, by "<populator type>.<field>".
        static readonly Dictionary<string, Type> Forms = new Dictionary<string, Type>
        {
            ["EditProductPopulator.editProductPrefab"] = typeof(EditProductForm), ["DrugComponentPopulator.formPrefab"] = typeof(DrugComponentForm),
            ["PrescriptionsPopulator.prescriptionFormPrefab"] = typeof(PrescriptionForm), ["ProductProvisionPopulator.productProvisionFormPrefab"] = typeof(ProductProvisionForm),
            ["DirectionsPopulator.directionsFormPrefab"] = typeof(DirectionsForm), ["EditDoseAdministrationPopulator.formPrefab"] = typeof(EditDoseAdministrationForm),
            ["EditDispensingHistoryPopulator.editDispensingHistoryPrefab"] = typeof(DispensingHistoryForm),
            ["EditDispensingHistoryPopulator.dispensingHistoryPatientDetailsForm"] = typeof(DispensingPatientDetailsForm),
            ["EditAllergiesPopulator.itemPrefab"] = typeof(EditAllergiesForm), ["EditChartedMedicinesPopulator.itemPrefab"] = typeof(EditChartedMedicationForm),
            ["EditHomeMedicinesPopulator.itemPrefab"] = typeof(EditStringEncapsulatorForm), ["EditLabResultsPopulator.resultPrefab"] = typeof(EditLabResultForm),
            ["EditNotesPopulator.notePrefab"] = typeof(EditPatientNoteForm), ["EditObservationsPopulator.prefab"] = typeof(EditObservationForm),
            ["EditStringEncapsulatedHistoryPopulator.itemPrefab"] = typeof(EditStringEncapsulatorForm),
            ["EditImageAttachmentsPopulator.itemPrefab"] = typeof(PatientImageForm), ["DoseTablePopulator.doseTableLinePrefab"] = typeof(DoseTableLineForm),
        };
        // Item prefabs: the named children (path, and Button or Text) that the populators fill.
        static readonly Dictionary<string, string[]> Items = new Dictionary<string, string[]>
        {
            ["ProductSearchResultsPopulator.productResultPrefab"] = new[] { "Label", "VerticalLayout/InfoButtonContents/Text", "InfoButton" },
            ["ProductSearchResultsPopulator.ATCResultPrefab"] = new[] { "Label", "VerticalLayout/InfoButtonContents/Text", "InfoButton" },
            ["ProductSearchResultsPopulator.searchResultColumnPrefab"] = new string[0],
            ["DispensingHistoryPopulator.headingPrefab"] = new string[0],
            ["ProductSearchResultsPopulator.addNewProductButton"] = new[] { "Text" },
            ["DispensingHistoryPopulator.dispensingHistoryItemPrefab"] = new[] { "Date", "Product", "Instructions", "Quantity", "RptDsp", "By" },
        };
        // Named children a part reads by path.
        static readonly Dictionary<Type, string[]> Children = new Dictionary<Type, string[]>
        {
            [typeof(PatientHistoryPopulator)] = new[] { "Patient name/Patient Name", "Notes Right side" },
        };
        static readonly string[] Routes = { "Oral", "Sublingual", "Inhaled", "Topical", "Intravenous", "Intramuscular", "Subcutaneous" };
        // The options a part's fixed dropdowns hold, by the field's name.
        static readonly Dictionary<string, string[]> Options = new Dictionary<string, string[]>
        {
            ["routeAdminDropdown"] = Routes, ["routeDropdown"] = Routes,
            ["classDropdown"] = new[] { "plain_text", "regular_charted_medication", "au_pbs_regular" },
            ["panelSelect"] = new[] { "Individual", "Full blood count", "U and Es", "LFTs", "Lipid profile", "Iron studies" },
            ["imageLicenseTypeDropdown"] = Enum.GetNames(typeof(ImageResponse.License)), // in the licences' order
        };
        static readonly string[] PrescriptionFields = { "DoctorName", "DoctorAddress1", "DoctorAddress2", "DoctorPhone", "PrescriberNo", "PatientMedicare", "PatientName",
            "PatientAddress1", "PatientAddress2", "Date", "PBS", "RPBS", "ProductName", "GenericAllowed", "UsageInstructions", "Repeats", "Quantity", "DoctorSignature", "DoctorName2", "DoctorQualification" };
        // The frequency codes of the label's frequency dropdowns, as their localised terms.
        static readonly List<string> Frequencies = new[] { "d", "bd", "tds", "qid", "m", "n", "mn", "prn", "Q4H", "Q6H", "WKLY" }.Select(f => "Instructions/Abbreviations/" + f).ToList();

        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static void Build(GameObject system, GameObject menu)
        {
            prefabs.Clear();
            // The editor's "add new product" button among the search results, a Resource.
            var resources = Resources.provider;
            Resources.provider = (path, type) => path == "Add New Product Button" ? Prefab("ProductSearchResultsPopulator.addNewProductButton") : resources(path, type);
            var database = menu.AddComponent<EditProductDatabaseMenu>();
            database.canvasUI = Scenes.Child(menu, nameof(EditProductDatabaseMenu));
            database.canvasUI.SetActive(false);
            foreach (var m in menu.GetComponents<Menu>().Where(m => m.GetType().Assembly == typeof(PharmacyGlobals).Assembly && m.GetType().Namespace == "SydaNex"))
                Fill(system, m, 0);
            // The buttons a scene wires: fetch and label; the prescription's next and previous.
            var wiring = menu.AddComponent<PersistentCalls>();
            var computer = menu.GetComponent<DispensingComputerMenu>();
            wiring.Add(computer.fetchAndLabelButton.gameObject, computer, nameof(DispensingComputerMenu.FetchProduct));
            // The prescription: its heading names it among the region menus; a form a region ("au" with PBS marks, "us").
            var prescription = menu.GetComponent<PrescriptionMenu>();
            prescription.heading = new GUIContent("Prescription");
            prescription.canvasParentTransform = prescription.canvasUI.transform;
            foreach (var region in new[] { "au", "us" })
            {
                var form = Scenes.Child(prescription.canvasUI, region);
                form.AddComponent<PopulatePrescription>();
                foreach (var child in PrescriptionFields) Scenes.Child(form, child).AddComponent<Text>();
            }
            foreach (var (button, method) in new[] { ("NextButton", nameof(PrescriptionMenu.NextPrescription)), ("PrevButton", nameof(PrescriptionMenu.PrevPrescription)) })
                wiring.Add(Scenes.Child(prescription.canvasUI, button).AddComponent<Button>().gameObject, prescription, method);
            // The label's extra comments: one toggle a label, named "<text>[<code>]".
            var label = menu.GetComponent<DispensingComputerMenu>().instructionsLabelForm;
            var comments = Scenes.Child(label.gameObject, "Extra Comments").AddComponent<ExtraCommentsReporter>();
            comments.instructionsLabelForm = label;
            foreach (var comment in new[] { "May cause drowsiness[L1]", "No alcohol[L2]", "With food[IAF]", "When required[PRN]" })
                Scenes.Child(comments.gameObject, comment).AddComponent<Toggle>();
            // The editor's sub-menus hold no list of actors of their own.
            foreach (var sub in menu.GetComponents<EditScenarioMenu>().Where(m => m.GetType() != typeof(EditScenarioMenu)))
            {
                if (sub.npcsDropdown != null) Object.DestroyImmediate(sub.npcsDropdown.gameObject);
                sub.npcsDropdown = null;
            }
            // The prescriptions keep their add button last through a rebuild; the chart editor's lists edit.
            Scenes.Child(menu.GetComponent<EditPrescriptionsMenu>().populator.gameObject, "AddButton").AddComponent<Button>();
            foreach (var list in menu.GetComponent<EditPatientChartMenu>().form.GetComponentsInChildren<MenuPopulator>(true))
            {
                list.GetType().GetField("canEdit")?.SetValue(list, true);
                list.GetType().GetField("saveAmount")?.SetValue(list, 1);
            }
        }

        // The values a pharmacy scene's objects hold (set in a scene, before the rest is filled).
        public static void SetUp()
        {
            foreach (var computer in Object.FindObjectsOfType<InteractiveDispensingComputer>())
            {
                computer.RobotWaypointName = "Robot Dispensary Waypoint";
                computer.defaultBehaviour = "use computer";
                computer.boxDropOffPosition = Scenes.Child(computer.gameObject, "Box Drop Off");
            }
            foreach (var box in Object.FindObjectsOfType<PhysicalTakeableProduct>()) box.defaultBehaviour = ""; // a click offers its actions
            foreach (var robot in Object.FindObjectsOfType<DispensingRobot>())
            {
                robot.sp = Scenes.Child(robot.gameObject, "Robot Hand").AddComponent<SpawnPoint>();
                robot.sp.itemLimit = -1; // a box a fetch: the boxes fetched before stay
                robot.boxPrefab = new GameObject("Product Box");
                EngineLoop.MarkAsPrefab(robot.boxPrefab);
                var box = robot.boxPrefab.AddComponent<PhysicalTakeableProduct>();
                box.defaultBehaviour = ""; // a click offers its actions: take, give to, administer
                Scenes.FillReferences(robot.boxPrefab, box, 0);
            }
            foreach (var chart in Object.FindObjectsOfType<InteractivePatientChart>()) chart.defaultBehaviour = "review chart";
            foreach (var bed in Object.FindObjectsOfType<InteractiveHospitalBed>())
            {
                bed.interactivePatientChart = GameObject.Find(bed.name + " Patient Chart")?.GetComponent<InteractivePatientChart>();
                bed.nursesStationPatientChart = GameObject.Find("Nurses Station Patient Chart")?.GetComponent<InteractivePatientChart>();
            }
        }

        // A part's own forms and populators (a menu is found, not made), its prefabs and fixed options;
        // the rest as the scene fills it.
        static void Fill(GameObject root, MonoBehaviour c, int depth)
        {
            var parent = c is Menu menu && menu.canvasUI != null ? menu.canvasUI : c.gameObject;
            if (Children.TryGetValue(c.GetType(), out var children))
                foreach (var path in children) Path(c.gameObject, path).AddComponent<Text>();
            // The platform's own menu fields (an editor menu's actor list) are the platform's, found when the scene fills them.
            foreach (var f in Scenes.Serialized(c.GetType()).Where(f => !f.DeclaringType.IsAssignableFrom(typeof(EditScenarioMenu))))
            {
                if (f.GetValue(c) as Object != null) continue;
                var key = c.GetType().Name + "." + f.Name;
                var ft = f.FieldType;
                if (ft == typeof(GameObject) && (Forms.ContainsKey(key) || Items.ContainsKey(key)))
                    f.SetValue(c, Prefab(key));
                else if (ft == typeof(Dropdown) && Options.TryGetValue(f.Name, out var options))
                {
                    var dropdown = Scenes.Child(parent, f.Name).AddComponent<Dropdown>();
                    dropdown.AddOptions(options.ToList());
                    f.SetValue(c, dropdown);
                }
                else if (ft == typeof(Dropdown) && f.Name.EndsWith("reqDropdown"))
                {
                    var dropdown = Scenes.Child(parent, f.Name).AddComponent<Dropdown>();
                    dropdown.gameObject.AddComponent<I2.Loc.LocalizeDropdown>()._Terms = new List<string>(Frequencies);
                    dropdown.AddOptions(Frequencies);
                    f.SetValue(c, dropdown);
                }
                else if (depth < 6 && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Assembly == typeof(PharmacyGlobals).Assembly
                         && !typeof(Menu).IsAssignableFrom(ft) && !typeof(InteractiveObject).IsAssignableFrom(ft) && !typeof(Walker).IsAssignableFrom(ft))
                {
                    var part = (MonoBehaviour)Scenes.Child(parent, f.Name).AddComponent(ft);
                    f.SetValue(c, part);
                    // An editable list's populator keeps its add button as its last child.
                    if (ft.GetMethods().Any(m => m.Name.StartsWith("AddNew") || m.Name.StartsWith("CreateNew"))) Scenes.Child(part.gameObject, "AddButton").AddComponent<Button>();
                    Fill(root, part, depth + 1);
                }
            }
            Scenes.FillReferences(root, c, 0);
        }

        static GameObject Path(GameObject parent, string path)
        {
            foreach (var name in path.Split('/'))
                parent = parent.transform.Find(name)?.gameObject ?? Scenes.Child(parent, name);
            return parent;
        }

        static InputField[] Cells(GameObject row, int count) => Enumerable.Range(0, count).Select(i => Scenes.Child(row, "Cell " + i).AddComponent<InputField>()).ToArray();

        // A prefab (outside the scene) with its form, or with the named children an item shows.
        static GameObject Prefab(string key)
        {
            if (prefabs.TryGetValue(key, out var built) && built != null) return built;
            var prefab = prefabs[key] = new GameObject(key.Split('.')[1]);
            EngineLoop.MarkAsPrefab(prefab);
            prefab.AddComponent<RectTransform>();
            if (Forms.TryGetValue(key, out var form))
            {
                Fill(prefab, (MonoBehaviour)prefab.AddComponent(form), 1);
                if (form == typeof(ProductProvisionForm)) Fill(prefab, prefab.AddComponent<Accordion>(), 1); // a new rule opens
                // The dose table: its first row, kept through a rebuild, a date field a day; a line a field a column.
                if (prefab.GetComponentInChildren<DoseTablePopulator>(true) is DoseTablePopulator table)
                    table.dateFields = Cells(Scenes.Child(table.gameObject, "Dates"), AU_PBS_Regular_ChartedMedication.ADMIN_TAB_COLS - 1);
                if (prefab.GetComponent<DoseTableLineForm>() is DoseTableLineForm line)
                    line.daysInputFields = Cells(prefab, AU_PBS_Regular_ChartedMedication.ADMIN_TAB_COLS);
                // An observation's fields take the colour of their risk.
                if (form == typeof(EditObservationForm))
                    foreach (var field in prefab.GetComponentsInChildren<InputField>(true)) field.image = field.gameObject.AddComponent<Image>();
            }
            else
            {
                if (Items[key].Length > 0) prefab.AddComponent<Button>();
                foreach (var child in Items[key])
                    if (child.EndsWith("Button")) Path(prefab, child).AddComponent<Button>();
                    else Path(prefab, child).AddComponent<Text>();
            }
            return prefab;
        }
    }
}
