// Builds, in code, the scenario editor's canvases in the game system (the tabs of the editor menu,
// the dialog option, response and event log menus, the list of scenarios to edit) and the prefabs
// their populators instantiate, with the project's real forms. No art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvleNor;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Keeps its state in static fields: Build sets root and names before its first Fill, and Fill
    /// and Prefab read both, so neither works before Build. The Forms and Items tables are also
    /// changed by Build, and those changes stay in place until the next Build.
    /// </summary>
    public static class Editor
    {
        // The form a prefab field holds, by the field's name.
        static readonly Dictionary<string, Type> Forms = new Dictionary<string, Type>
        {
            ["dialogOptionFormPrefab"] = typeof(DialogOptionForm), ["responseFormPrefab"] = typeof(ResponseForm),
            ["speechFormPrefab"] = typeof(SpeechForm), ["speechLineFormPrefab"] = typeof(SpeechLineForm),
            ["destinationsFormPrefab"] = typeof(DestinationForm), ["editDestinationPrefab"] = typeof(DestinationForm),
            ["moodModifiersFormPrefab"] = typeof(MoodModifiersForm), ["vitalModifiersFormPrefab"] = typeof(VitalModifiersForm),
            ["interactEventFormPrefab"] = typeof(InteractEventForm), ["spawnEventForm"] = typeof(SpawnEventForm),
            ["eventResponseFormPrefab"] = typeof(EventResponseForm), ["editNPCPrefab"] = typeof(MainNPCForm),
        };
        // Item prefabs: the named children that the populators fill.
        static readonly Dictionary<string, string[]> Items = new Dictionary<string, string[]>
        {
            ["collaboratorItemPrefab"] = new[] { "Username", "DeleteButton" },
            ["localScenarioItemButtonPrefab"] = new[] { "CloneButton", "EditButton", "ScenarioName", "ScenarioLang", "ScenarioRegion", "ScenarioVersion" },
            ["paginationButtonPrefab"] = new[] { "Text" },
            ["noScenariosFoundPrefab"] = new[] { "Text" },
            ["eventLogItem"] = new string[0],
        };
        // The options a prefab's fixed dropdowns hold, by the field's name.
        static readonly Dictionary<string, string[]> Options = new Dictionary<string, string[]>
        {
            ["npcClassDropdown"] = new[] { "normal", "pharmacy-patient", "hospital-patient", "telephone-prescriber" },
            ["gestureDropdown"] = new[] { "no gesture" },
            ["facialDropdown"] = new[] { "no animation" },
            ["playerRoleDropdown"] = Role.GetRoles().Where(r => r != nameof(Role.roles.All)).ToArray(),
            ["difficultyDropdown"] = DifficultyLevel.GetDifficultyLevels(),
            ["sceneDropdown"] = NewScenarioMenu.sceneNames,
        };
        // The ranges a form's sliders take, by the field's name: the max score in whole points, a destination's speed, delay (s) and ranges.
        static readonly Dictionary<string, (float min, float max)> Ranges = new Dictionary<string, (float, float)>
        {
            // Only maxScore is made whole-number in Fill, so it steps 0, 1 … 100, while a delay of
            // 0 to 60 takes any fraction.
            ["maxScore"] = (0, 100), ["speedSlider"] = (0, 5), ["delaySlider"] = (0, 60), ["nearbyRangeSlider"] = (0, 10), ["targetRangeSlider"] = (0, 10),
        };

        /// <summary>
        /// The object whose hierarchy Scenes.FillReferences searches; Prefab points it at the
        /// prefab being built and then restores it.
        /// </summary>
        static GameObject root;
        /// <summary>
        /// The editor's NPCsDropdown, given to every filled behaviour that has a field of that
        /// type.
        /// </summary>
        static NPCsDropdown names;

        public static void Build(GameObject system, GameObject menu, bool pharmacy)
        {
            root = system;
            // Set before any Fill, because Prefab reads Forms when a field named editNPCPrefab is
            // reached.
            Forms["editNPCPrefab"] = pharmacy ? typeof(SydaNex.PharmacyMainNPCForm) : typeof(MainNPCForm);
            var edit = menu.GetComponent<EditScenarioMenu>();
            Fill(Scenes.Child(edit.canvasUI, "Scenario Metadata").AddComponent<GeneralContentForm>());
            var actors = Scenes.Child(edit.canvasUI, "Actors");
            var npcs = Scenes.Child(actors, "NPCs");
            // The Dropdown goes on first, and the NPCsDropdown on the same object is pointed at
            // it.
            var shown = npcs.AddComponent<Dropdown>();
            edit.npcsDropdown = npcs.AddComponent<NPCsDropdown>();
            edit.npcsDropdown.dropdown = shown;
            // Must be set before the Fill calls below, or forms built as prefabs would get a null
            // list of actors.
            names = edit.npcsDropdown;
            var npc = Scenes.Child(actors, "NPC");
            Scenes.Child(npc, "SubmitButton").AddComponent<Button>();
            // The cast needs the pharmacy populator to be an EditNPCPopulator; each of its Button
            // fields then gets a child of the same name under Actors.
            var populator = (EditNPCPopulator)npc.AddComponent(pharmacy ? typeof(SydaNex.PharmacyEditNPCPopulator) : typeof(EditNPCPopulator));
            // Its buttons stand beside the forms it rebuilds.
            foreach (var f in Scenes.Serialized(populator.GetType()))
                if (f.FieldType == typeof(Button)) f.SetValue(populator, Scenes.Child(actors, f.Name).AddComponent<Button>());
            // Set here so that Fill(edit.npcsDropdown) skips the field as already filled rather
            // than building another populator.
            edit.npcsDropdown.editNPCPopulator = populator;
            Fill(populator);
            Fill(edit.npcsDropdown);
            // The returned populator is not kept; it lives on the "Events" child of the editor
            // canvas.
            Populator<EventResponsePopulator>(edit.canvasUI, "Events");
            // With no name given, each of these populators sits on a child called "populator".
            menu.GetComponent<DialogOptionsMenu>().populator = Populator<DialogOptionsPopulator>(menu.GetComponent<DialogOptionsMenu>().canvasUI);
            menu.GetComponent<EditResponsesMenu>().populator = Populator<ResponsesPopulator>(menu.GetComponent<EditResponsesMenu>().canvasUI);
            menu.GetComponent<EventLogMenu>().populator = Populator<EventLogPopulator>(menu.GetComponent<EventLogMenu>().canvasUI);
            // The controls the scene wires to the scenario's setters and to the new scenario menu's.
            var wiring = system.AddComponent<PersistentCalls>();
            // The true argument also finds a Scenario on an inactive object.
            var scenario = system.GetComponentInChildren<Scenario>(true);
            // Its dropdowns and slider were built by the Fill at the metadata tab, so wiring has
            // to come after that Fill.
            var general = edit.canvasUI.GetComponentInChildren<GeneralContentForm>(true);
            // Add records only paths and names; PersistentCalls.Awake attaches the listeners to
            // the controls.
            wiring.Add(general.playerRoleDropdown.gameObject, scenario, "SetRole");
            wiring.Add(general.difficultyDropdown.gameObject, scenario, "SetDifficulty");
            wiring.Add(general.maxScore.gameObject, scenario, "SetMaxScore");
            wiring.Add(general.musicDropdown.gameObject, scenario, "SetStartingMusic");
            wiring.Add(general.sceneDropdown.gameObject, scenario, "SetScene");
            wiring.Add(general.spawnPointDropdown.gameObject, scenario, "SetPlayerSpawn");
            foreach (var (button, method) in new[] { ("saveButton", "TrySave"), ("previewButton", "Preview"), ("uploadButton", "Upload"), ("shareButton", "CreateShareLink"), ("moderateButton", "MarkAsModerated") })
                wiring.Add(Scenes.Child(edit.canvasUI, button).AddComponent<Button>().gameObject, edit, method);
            // Each control below gets its component first, because Awake picks the event to listen
            // to by the component it finds.
            var create = menu.GetComponent<NewScenarioMenu>();
            wiring.Add(Scenes.Child(create.canvasUI, "nameInput").AddComponent<InputField>().gameObject, create, "SetScenarioName");
            var language = Scenes.Child(create.canvasUI, "languageDropdown");
            language.AddComponent<Dropdown>();
            language.AddComponent<LanguageDropdown>();
            wiring.Add(language, create, "SetLanguage");
            var region = Scenes.Child(create.canvasUI, "regionDropdown");
            region.AddComponent<Dropdown>();
            region.AddComponent<RegionDropdown>();
            wiring.Add(region, create, "SetRegion");
            // Holds the same scene names as the metadata tab's sceneDropdown from Options.
            var scene = Scenes.Child(create.canvasUI, "sceneDropdown").AddComponent<Dropdown>();
            scene.AddOptions(NewScenarioMenu.sceneNames.ToList());
            wiring.Add(scene.gameObject, create, "SetScene");
            wiring.Add(Scenes.Child(create.canvasUI, "saveButton").AddComponent<Button>().gameObject, create, "Save");
            // Only when the menu has this component is the scenario list built.
            if (menu.GetComponent<LoadForEditScenarioMenu>() is LoadForEditScenarioMenu load)
            {
                // The server item prefab gets the same six children as the local one; the entry
                // stays for later Fill calls.
                Items["serverScenarioItemButtonPrefab"] = Items["localScenarioItemButtonPrefab"];
                var list = Populator<LoadForEditScenarioPopulator>(load.canvasUI);
                // The populator and the menu are linked in both directions.
                list.menu = load;
                load.populator = list;
            }
        }

        // A populator on its own object, whose last child is its add button.
        static T Populator<T>(GameObject parent, string name = "populator") where T : MenuPopulator
        {
            // The child is named after the field when Fill builds it by reflection, or "populator"
            // by default.
            var go = Scenes.Child(parent, name);
            var populator = go.AddComponent<T>();
            // AddButton is made before Fill, so anything Fill adds under this object comes after
            // it.
            Scenes.Child(go, "AddButton").AddComponent<Button>();
            Fill(populator);
            return populator;
        }

        // A behaviour's prefabs, populators and fixed options; the rest as the scene fills it.
        static void Fill(MonoBehaviour c)
        {
            // The fields are whatever Scenes.Serialized yields for the runtime type, so fields of
            // subclasses such as the pharmacy forms are included.
            foreach (var f in Scenes.Serialized(c.GetType()))
            {
                // A field that already holds a live object is kept; Unity's != treats a destroyed
                // object as null, so that field is filled again.
                if (f.GetValue(c) as UnityEngine.Object != null) continue;
                // A form's list of actors is the editor's own (its populator sets it again).
                if (f.FieldType == typeof(NPCsDropdown)) f.SetValue(c, names);
                // The lookup uses the field name alone, so a field called responseFormPrefab gets
                // a ResponseForm prefab in whichever behaviour it appears.
                if (f.FieldType == typeof(GameObject) && (Forms.ContainsKey(f.Name) || Items.ContainsKey(f.Name)))
                    f.SetValue(c, Prefab(f.Name));
                else if (typeof(MenuPopulator).IsAssignableFrom(f.FieldType))
                    f.SetValue(c, typeof(Editor).GetMethod(nameof(Populator), BindingFlags.Static | BindingFlags.NonPublic)?.MakeGenericMethod(f.FieldType).Invoke(null, new object[] { c.gameObject, f.Name }));
                else if (f.FieldType == typeof(Dropdown) && Options.TryGetValue(f.Name, out var options))
                {
                    // The dropdown sits on a child named after the field and gets a copy of the
                    // options, so the static arrays are left unchanged.
                    var dropdown = Scenes.Child(c.gameObject, f.Name).AddComponent<Dropdown>();
                    dropdown.AddOptions(new List<string>(options));
                    f.SetValue(c, dropdown);
                }
                else if (f.FieldType == typeof(Slider) && Ranges.TryGetValue(f.Name, out var range))
                {
                    // With the maxScore range (0, 100) the slider ends at 100 with whole steps,
                    // and delaySlider ends at 60 with free values.
                    var slider = Scenes.Child(c.gameObject, f.Name).AddComponent<Slider>();
                    (slider.maxValue, slider.minValue, slider.wholeNumbers) = (range.max, range.min, f.Name == "maxScore");
                    f.SetValue(c, slider);
                }
                else if (f.FieldType == typeof(Dropdown) && (f.Name == "regionDropdown" || f.Name == "languageDropdown"))
                {
                    // The scenario's region, and its language (the metadata tab's, the only one filled here).
                    var region = Scenes.Child(c.gameObject, f.Name);
                    // The Dropdown goes on before the component that fills it.
                    f.SetValue(c, region.AddComponent<Dropdown>());
                    region.AddComponent(f.Name == "regionDropdown" ? typeof(RegionDropdown) : typeof(ScenarioLanguageDropdown));
                }
            }
            // Inside Prefab, root is the prefab, so references are looked for only inside it.
            Scenes.FillReferences(root, c, 0);
        }

        // A prefab (outside the scene) with its form, or with the named children an item shows.
        static GameObject Prefab(string name)
        {
            // Each call builds a new object, so two fields with the same name get separate
            // prefabs.
            var prefab = new GameObject(name);
            EngineLoop.MarkAsPrefab(prefab);
            // Saved on the stack, so a nested Prefab call made through Fill restores its own outer
            // root and not the scene's.
            var outer = root;
            root = prefab;
            if (Forms.TryGetValue(name, out var form))
            {
                // Added before the form, so the form's object has a RectTransform from the start.
                prefab.AddComponent<RectTransform>();
                Fill((MonoBehaviour)prefab.AddComponent(form));
                // These two forms also get an Accordion, filled like any other behaviour.
                if (form == typeof(DialogOptionForm) || form == typeof(ResponseForm)) Fill(prefab.AddComponent<Accordion>());
            }
            else
            {
                // Each item prefab is clickable as a whole.
                prefab.AddComponent<Button>();
                // An item with no named children, such as eventLogItem, shows its text on its
                // root.
                if (Items[name].Length == 0) prefab.AddComponent<Text>();
                // Items[name] cannot miss, because Fill calls Prefab only for names that are in
                // Forms or Items; a name ending in "Button", such as CloneButton, gets a Button,
                // and a name like ScenarioName gets a Text.
                foreach (var child in Items[name])
                    if (child.EndsWith("Button")) Scenes.Child(prefab, child).AddComponent<Button>();
                    else Scenes.Child(prefab, child).AddComponent<Text>();
            }
            // Restored before returning, so later Fill calls in the caller resolve against the
            // outer object again.
            root = outer;
            return prefab;
        }
    }
}
