// Builds, in code, the scenes the games load: the objects the code looks up by name or tag, with
// the project's real classes. Serialized references a scene would fill and that are still unset get
// a fresh object of the field's type, named after the field, as a scene holds one. No art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvleNor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Scenes
    {
        public static string game = "pharmacy";

        static readonly Type[] Managers =
        {
            typeof(SpawnManager), typeof(SessionManager), typeof(SydaNex.PharmacyWebserverManager), typeof(PlayerManager),
            typeof(SfxManager), typeof(RoundRobinManager), typeof(MusicPlayer), typeof(WeaponManager), typeof(StyleManager),
            typeof(SimSceneManager), typeof(ExamManager), typeof(SimulationPlatform.ActivityDetector),
        };
        static readonly Type[] PharmacyManagers =
        {
            typeof(SydaNex.PharmacyGlobals), typeof(SydaNex.PharmacyScenarioManager), typeof(SydaNex.PharmacyImageEffectsManager),
            typeof(SydaNex.ProductDatabaseManager), typeof(SydaNex.DrugForms), typeof(SydaNex.ATCCode),
        };
        static readonly Type[] HospitalManagers = { typeof(Globals), typeof(HospitalSim.HospitalScenarioManager), typeof(ImageEffectsManager) };

        static readonly Type[] Menus =
        {
            typeof(RegisterAccountMenu), typeof(ForgotPasswordMenu), typeof(ErrorMenu), typeof(ConfirmDialogBox), typeof(InputDialogBox), typeof(CopyableTextfieldBox), typeof(ProgressBarHUD),
            typeof(NewVersionMenu), typeof(ControlSettingsMenu), typeof(AccessibilitySettingsMenu), typeof(AudioSettingsMenu),
            typeof(GraphicsSettingsMenu), typeof(GraphicsQualitySettingsMenu), typeof(VirtualRealitySettingsMenu), typeof(PleaseBuyMenu),
            typeof(FeedbackFormMenu), typeof(NewScenarioMenu), typeof(ImageMenu), typeof(EventLogMenu), typeof(ExamSummaryMenu),
            typeof(EditScenarioMenu), typeof(EditResponsesMenu), typeof(DialogOptionsMenu), typeof(InventoryMenu), typeof(WaypointNavigationMenu), typeof(BuyMenu),
        };
        static readonly Type[] PharmacyMenus =
        {
            typeof(SydaNex.MainMenu), typeof(SydaNex.PharmacyRegionSettingsMenu), typeof(SydaNex.PlayerProfileSettingsMenu),
            typeof(SydaNex.LoadScenarioMenu), typeof(LoadForEditScenarioMenu), typeof(SydaNex.HighScoresMenu),
            typeof(SydaNex.PharmacyDialogMenu), typeof(SydaNex.PharmacyScoreCardMenu), typeof(RedeemLicenseMenu),
            typeof(SydaNex.DispensingComputerMenu), typeof(SydaNex.PrescriptionMenu), typeof(SydaNex.PatientChartMenu), typeof(SydaNex.DoseAdministrationMenu),
            typeof(SydaNex.EditProductMenu), typeof(SydaNex.EditProductProvisionMenu), typeof(SydaNex.EditPrescriptionsMenu), typeof(SydaNex.EditStartingVitalsMenu),
            typeof(SydaNex.EditDispensingHistoryMenu), typeof(SydaNex.EditPatientChartMenu),
        };
        static readonly Type[] HospitalMenus =
        {
            typeof(EvleNor.MainMenu), typeof(RegionSettingsMenu), typeof(HospitalSim.PlayerProfileSettingsMenu),
            typeof(LoadScenarioMenu), typeof(HighScoresMenu), typeof(DialogMenu), typeof(ScoreCardMenu),
        };

        // Starts the stand-in server on a free loopback port and points the code's server URL at it.
        public static Server.GameServer StartServer()
        {
            var server = new Server.GameServer();
            var url = server.Start();
            var probe = new GameObject("probe").AddComponent<SydaNex.PharmacyWebserverManager>();
            Environment.SetEnvironmentVariable("SIM_SERVER_REDIRECT", probe.ServerUrl + " " + url);
            Object.DestroyImmediate(probe.gameObject);
            return server;
        }

        // Loads the game's first scene, as the engine does at start (with the statics a start has fresh).
        public static void Load(string name)
        {
            game = name;
            Globals.authenticationInfo = null;
            Scenario.editMode = false;
            Globals.regionBasedCanvasMenus.Clear();
            LoadGameSystem.isLoaded = false;
            ScenarioManager.scenarioFolder = null;
            ScenarioManager.downloadedManifest = false;
            ScenarioManager.allScenarios.Clear();
            SydaNex.ProductDatabaseManager.allDatabases.Clear();
            SceneManager.sceneNames = new List<string> { game == "pharmacy" ? "Pharmacy Loading Scene" : "Hospital Loading Scene", "Pharmacy", "Clinic", "Hospital", "City" };
            SceneManager.sceneBuilder = scene => { Build(scene); Unnulled(scene); };
            Resources.provider = Placeholder;
            SceneManager.LoadScene(0);
            EngineLoop.Step();
        }

        // The loading scene holds the loader of the game system: a prefab with the managers, the menus
        // and the objects the platform finds by name.
        public static void Build(string scene)
        {
            if (!scene.Contains("Loading")) { ScenarioScenes.Build(scene); return; }
            var pharmacy = game == "pharmacy";
            var system = new GameObject("Game System");
            EngineLoop.MarkAsPrefab(system);
            system.AddComponent<DontDestroyOnLoad>();
            var managers = Child(system, "Managers");
            foreach (var t in (pharmacy ? PharmacyManagers : HospitalManagers).Concat(Managers)) managers.AddComponent(t);
            Child(managers, "Scenario").AddComponent(pharmacy ? typeof(SydaNex.PharmacyScenario) : typeof(HospitalSim.HospitalScenario));
            if (pharmacy) Child(managers, "ProductDatabase").AddComponent<SydaNex.ProductDatabase>().shelves = new InteractiveInventory[11]; // found by name in a scenario scene
            if (pharmacy) managers.GetComponent<SydaNex.DrugForms>().unitCSV = GameData("units.txt");
            if (pharmacy) managers.GetComponent<SydaNex.ATCCode>().ATCCodeCSV = GameData("ATCCodes.csv");
            managers.GetComponent<WebserverManager>().simulationID = pharmacy ? 1 : 2;
            managers.GetComponent<PlayerManager>().spawnWithThermometer = !pharmacy; // the hospital's player carries one

            var menu = Child(system, "Main Menu");
            var sideBar = Child(system, "Edit Mode Side Bar");
            Child(Child(sideBar, "EditButton"), "Text").AddComponent<UnityEngine.UI.Text>();
            foreach (var t in Menus.Concat(pharmacy ? PharmacyMenus : HospitalMenus))
            {
                var m = (Menu)menu.AddComponent(t);
                m.canvasUI = Child(menu, t.Name);
                m.canvasUI.SetActive(false);
            }
            // The menus the singleton holds sit on their own canvas, enabled when the menu opens.
            foreach (var t in new[] { typeof(WebLoginMenu), typeof(EulaMenu), typeof(EmailConfirmationMenu) })
            {
                var canvas = Child(menu, t.Name);
                canvas.SetActive(false);
                var m = (Menu)canvas.AddComponent(t);
                m.canvasUI = canvas;
            }
            menu.AddComponent<SimMainMenuSingleton>();
            Library(menu, pharmacy);
            if (pharmacy) Pharmacy.Build(system, menu);
            Child(system, "Context Menu").AddComponent<EvleNor.ContextMenu>();
            Child(system, "Game Text").AddComponent<TextController>();
            Child(system, "Object Text").AddComponent<TextController>();
            Child(system, "AudioSourceRoundRobin").AddComponent<AudioSourceRoundRobin>();
            Child(system, "GUI_FadeScreen").AddComponent<UnityEngine.UI.Image>().gameObject.AddComponent<Fader>();
            var camera = Child(system, "Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<HighlightingSystem.HighlightingRenderer>();
            Child(system, "Top Banner").AddComponent<Animator>();
            Child(system, "mobile-control-icons").AddComponent<Animator>();
            Child(system, "EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>().gameObject.AddComponent<TabBehaviour>();
            Child(system, "DeepLinkController").AddComponent<DeepLinkController>();
            Editor.Build(system, menu, pharmacy);
            foreach (var c in system.GetComponentsInChildren<MonoBehaviour>(true)) FillReferences(system, c, 0);
            foreach (var m in system.GetComponentsInChildren<Menu>(true)) m.editModeSideBar = sideBar;
            Child(menu.GetComponent<ProgressBarHUD>().subtaskGO, "label").AddComponent<UnityEngine.UI.Text>();
            ScenarioScenes.GameSystem(system);
            SettingsScene.Build(system, menu);
            new GameObject("Game System Loader").AddComponent<LoadGameSystem>().gameSystemPrefab = system;
        }

        // The scenario library: the load menu's list with the item prefabs its populator instantiates;
        // the main menu's buy, create and edit buttons (shown or hidden by the free-trial flag);
        // the buttons of the purchase and licence-key menus.
        static void Library(GameObject menu, bool pharmacy)
        {
            var load = menu.GetComponent<LoadScenarioMenu>();
            var list = (PopulateScenarioList)Child(load.canvasUI, "ScenarioList").AddComponent(pharmacy ? typeof(SydaNex.PharmacyPopulateScenarioList) : typeof(PopulateScenarioList));
            load.populator = list;
            list.menu = load;
            list.scenarioItemButtonPrefab = Prefab("ScenarioItem", "HeaderLine/LoadScenarioButton", "HeaderLine/ScenarioName", "HeaderLine/ScenarioLang", "HeaderLine/ScenarioRegion",
                "HeaderLine/ScenarioVersion", "HeaderLine/Rating", "ExpandingLine/DescGroup/ScenarioDesc", "ExpandingLine/AuthorGroup/ScenarioAuthors", "ExpandingLine/AuthorGroup/ShareLink");
            list.lockedScenarioItemButtonPrefab = Prefab("LockedScenarioItem", "ScenarioName", "ScenarioDesc", "ScenarioLang", "ScenarioRegion", "ScenarioVersion", "Rating");
            list.lockedScenarioItemButtonPrefab.AddComponent<UnityEngine.UI.Button>();
            list.goldStarPrefab = Prefab("GoldStar");
            list.goldStarPrefab.AddComponent<UnityEngine.UI.Text>().text = "*";
            list.silverStarPrefab = Prefab("SilverStar");
            list.silverStarPrefab.AddComponent<UnityEngine.UI.Text>().text = "-";
            list.noScenariosFoundPrefab = Prefab("NoScenariosFound");
            list.noScenariosFoundPrefab.AddComponent<UnityEngine.UI.Text>().text = "No scenarios found";
            list.paginationButtonPrefab = Prefab("PageButton", "Text");
            list.paginationButtonPrefab.AddComponent<UnityEngine.UI.Button>();

            var main = menu.GetComponent<EvleNor.MainMenu>();
            main.canvasUI.AddComponent<MenuActivator>();
            var wiring = menu.transform.parent.gameObject.AddComponent<PersistentCalls>();
            UnityEngine.UI.Button Button(Menu menu, string name, Component target, string method, string argument = null)
            {
                var button = Child(menu.canvasUI, name).AddComponent<UnityEngine.UI.Button>();
                if (method != null) wiring.Add(button.gameObject, target, method, argument);
                return button;
            }
            Button(main, "LoadScenarioButton", main, "openSubMenu", "LoadScenarioMenu");
            Button(main, "BuyButton", null, null).gameObject.AddComponent<BuyButtonActivator>();
            Button(main, "RedeemLicenseButton", main, "openSubMenu", "RedeemLicenseMenu");
            if (main is SydaNex.MainMenu pharmacyMain)
            {
                pharmacyMain.EditScenarioButton = Button(main, "EditScenarioButton", main, "OpenEditScenarioMenu");
                Button(main, "CreateScenarioButton", main, "CreateNewScenario").gameObject.AddComponent<EditScenarioButtonActivator>();
            }
            var buy = menu.GetComponent<PleaseBuyMenu>();
            Button(buy, "buyNowButton", buy, "BuyNow");
            Button(buy, "buyForOrganisationButton", buy, "BuyViaWebsite", "True");
            Button(buy, "emailUsButton", buy, "EmailUs");
            Button(buy, "closeButton", buy, "close", "True");
            // The store's products: the list's last three children are its error text, loading text and item template.
            var store = menu.GetComponent<BuyMenu>();
            store.populator = Child(store.canvasUI, "ProductList").AddComponent<BuyPopulator>();
            foreach (var fixedChild in new[] { "errorText", "loadingText", "itemTemplate" }) Child(store.populator.gameObject, fixedChild);
            store.populator.buyItemPrefab = Prefab("BuyItem", "BuyButton", "Title", "Desc", "Price");
            if (menu.GetComponent<RedeemLicenseMenu>() is RedeemLicenseMenu redeem)
            {
                redeem.input = Child(redeem.canvasUI, "keyInput").AddComponent<UnityEngine.UI.InputField>();
                wiring.Add(redeem.input.gameObject, redeem, "SetKey");
                Button(redeem, "submitButton", redeem, "Submit");
            }
        }

        // A prefab with the children (by path) the code finds in it: a Button for a button, else a Text.
        static GameObject Prefab(string name, params string[] paths)
        {
            var prefab = new GameObject(name);
            EngineLoop.MarkAsPrefab(prefab);
            foreach (var path in paths)
            {
                var t = prefab.transform;
                foreach (var part in path.Split('/')) t = t.Find(part) ?? Child(t.gameObject, part).transform;
                if (path.EndsWith("Button") || path.EndsWith("Link")) t.gameObject.AddComponent<UnityEngine.UI.Button>();
                else if (!path.EndsWith("Rating")) t.gameObject.AddComponent<UnityEngine.UI.Text>();
            }
            return prefab;
        }

        // A TextAsset the pharmacy game ships, from its plain file beside 001's code.
        static TextAsset GameData(string file) => new TextAsset(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "001_SydaNex", "data", file))) { name = file };

        // The Resources the code loads, as blank placeholders: no art, no sound.
        static Object Placeholder(string path, Type type)
        {
            if (type == typeof(AudioClip)) return AudioClip.Create(path, 0, 1, 44100, false);
            if (path == "I2Languages") // the language source the platform ships beside its code
                return new TextAsset(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "003_EvleNor", "data", "I2Languages.tsv"))) { name = path };
            if (type != typeof(GameObject) && type != typeof(Object))
                return type.GetConstructor(Type.EmptyTypes) != null ? (Object)Activator.CreateInstance(type) : null;
            var prefab = new GameObject(path);
            EngineLoop.MarkAsPrefab(prefab);
            if (path == "Speech Bubble")
            {
                Child(prefab, "Bubble").AddComponent<UnityEngine.UI.Image>();
                Child(prefab, "Text").AddComponent<TextFx.TextFxTextMeshProUGUI>();
                prefab.AddComponent<SpeechBubbleController>();
            }
            if (path == "Add New Product Button") prefab.AddComponent<UnityEngine.UI.Button>();
            if (path == "Thermometer")
            {
                var thermometer = prefab.AddComponent<TakeableThermometer>();
                FillReferences(prefab, thermometer, 0);
                thermometer.objectName = thermometer.displayName = path;
            }
            return prefab;
        }

        internal static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A behaviour's fields that the engine serializes (public or [SerializeField]), its own and its bases'.
        public static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (; type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly) yield return f;
        }

        // The engine serializes no null: an empty array, list or string, a new serializable object.
        static void Unnull(MonoBehaviour c, FieldInfo f)
        {
            var ft = f.FieldType;
            if (f.GetValue(c) != null || typeof(Object).IsAssignableFrom(ft)) return;
            if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
            else if (ft == typeof(string)) f.SetValue(c, "");
            else if ((ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) || (ft.IsSerializable && ft.IsClass && !typeof(Delegate).IsAssignableFrom(ft)))
                f.SetValue(c, ft.GetConstructor(Type.EmptyTypes)?.Invoke(null));
        }

        // Each behaviour of a scene host built (its prefabs too, inactive ones too), as the engine loads it.
        static void Unnulled(string scene)
        {
            foreach (var c in Object.FindObjectsOfType<MonoBehaviour>(true).Where(c => c.gameObject.scene.name == scene))
                foreach (var f in Serialized(c.GetType())) Unnull(c, f);
        }

        // Unset serialized references get a fresh object of the field's type named after the field;
        // a reference to one of the project's own behaviours points at the one in the scene, if there is one.
        public static void FillReferences(GameObject root, MonoBehaviour c, int depth)
        {
            var parent = c is Menu m && m.canvasUI != null ? m.canvasUI : c.gameObject;
            foreach (var f in Serialized(c.GetType()))
            {
                var ft = f.FieldType;
                Unnull(c, f);
                if (!typeof(Object).IsAssignableFrom(ft)) continue;
                if (ft.IsAbstract || f.GetValue(c) as Object != null) continue;
                Object value = null;
                if (ft.Assembly == typeof(Globals).Assembly)
                {
                    // The one in the scene; none where several could be meant (a menu's lastMenu), for a
                    // world object (an NPC, a product, a robot) that a scenario places, or for a menu the scene
                    // does not hold (a scenario scene's object finds the game system's at run time).
                    var found = root.GetComponentsInChildren<Component>(true).Where(ft.IsInstanceOfType).Take(2).ToArray();
                    if (found.Length > 1 || typeof(InteractiveObject).IsAssignableFrom(ft) || typeof(Walker).IsAssignableFrom(ft) || (found.Length == 0 && typeof(Menu).IsAssignableFrom(ft))) continue;
                    value = found.FirstOrDefault();
                }
                if (value == null && ft == typeof(GameObject) && f.Name.EndsWith("Prefab")) EngineLoop.MarkAsPrefab((GameObject)(value = new GameObject(f.Name)));
                else if (value == null && ft == typeof(GameObject)) value = Child(parent, f.Name);
                else if (value == null && ft == typeof(Transform)) value = Child(parent, f.Name).transform;
                else if (value == null && typeof(Component).IsAssignableFrom(ft))
                {
                    var component = Child(parent, f.Name).AddComponent(ft);
                    if (component is MonoBehaviour b && depth < 2) FillReferences(root, b, depth + 1);
                    value = component;
                }
                else if (value == null && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = (Object)Activator.CreateInstance(ft);
                    value.name = f.Name;
                }
                f.SetValue(c, value);
            }
        }
    }
}
