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
            typeof(SimSceneManager), typeof(ExamManager),
        };
        static readonly Type[] PharmacyManagers =
        {
            typeof(SydaNex.PharmacyGlobals), typeof(SydaNex.PharmacyScenarioManager), typeof(SydaNex.PharmacyImageEffectsManager),
            typeof(SydaNex.ProductDatabaseManager), typeof(SydaNex.DrugForms), typeof(SydaNex.ATCCode),
        };
        static readonly Type[] HospitalManagers = { typeof(Globals), typeof(HospitalSim.HospitalScenarioManager), typeof(ImageEffectsManager) };

        static readonly Type[] Menus =
        {
            typeof(WebLoginMenu), typeof(RegisterAccountMenu), typeof(ForgotPasswordMenu), typeof(EulaMenu), typeof(EmailConfirmationMenu),
            typeof(ErrorMenu), typeof(ConfirmDialogBox), typeof(InputDialogBox), typeof(CopyableTextfieldBox), typeof(ProgressBarHUD),
            typeof(NewVersionMenu), typeof(ControlSettingsMenu), typeof(AccessibilitySettingsMenu), typeof(AudioSettingsMenu),
            typeof(GraphicsSettingsMenu), typeof(GraphicsQualitySettingsMenu), typeof(VirtualRealitySettingsMenu), typeof(PleaseBuyMenu),
            typeof(FeedbackFormMenu), typeof(NewScenarioMenu), typeof(ImageMenu), typeof(EventLogMenu), typeof(ExamSummaryMenu),
        };
        static readonly Type[] PharmacyMenus =
        {
            typeof(SydaNex.MainMenu), typeof(SydaNex.PharmacyRegionSettingsMenu), typeof(SydaNex.PlayerProfileSettingsMenu),
            typeof(SydaNex.LoadScenarioMenu), typeof(LoadForEditScenarioMenu), typeof(SydaNex.HighScoresMenu),
            typeof(SydaNex.PharmacyDialogMenu), typeof(SydaNex.PharmacyScoreCardMenu), typeof(RedeemLicenseMenu),
        };
        static readonly Type[] HospitalMenus =
        {
            typeof(HospitalSim.MainMenu), typeof(RegionSettingsMenu), typeof(HospitalSim.PlayerProfileSettingsMenu),
            typeof(LoadScenarioMenu), typeof(HighScoresMenu), typeof(DialogMenu), typeof(ScoreCardMenu),
        };

        // Starts the stand-in server on a free loopback port and points the code's server URL at it,
        // unless the setting is already given.
        public static Server.GameServer StartServer()
        {
            if (Environment.GetEnvironmentVariable("SIM_SERVER_REDIRECT") != null) return null;
            var server = new Server.GameServer();
            var url = server.Start();
            var probe = new GameObject("probe").AddComponent<SydaNex.PharmacyWebserverManager>();
            Environment.SetEnvironmentVariable("SIM_SERVER_REDIRECT", probe.ServerUrl + " " + url);
            Object.DestroyImmediate(probe.gameObject);
            return server;
        }

        // Loads the game's first scene, as the engine does at start.
        public static void Load(string name)
        {
            game = name;
            SceneManager.sceneNames = new List<string> { game == "pharmacy" ? "Pharmacy Loading Scene" : "Hospital Loading Scene", "Pharmacy", "Clinic", "Hospital", "City" };
            SceneManager.sceneBuilder = Build;
            SceneManager.LoadScene(0);
            EngineLoop.Step();
        }

        public static void Build(string scene)
        {
            var pharmacy = game == "pharmacy";
            var managers = new GameObject("Managers");
            foreach (var t in (pharmacy ? PharmacyManagers : HospitalManagers).Concat(Managers)) managers.AddComponent(t);
            Child(managers, "Scenario").AddComponent(pharmacy ? typeof(SydaNex.PharmacyScenario) : typeof(HospitalSim.HospitalScenario));
            if (pharmacy) Child(managers, "ProductDatabase").AddComponent<SydaNex.ProductDatabase>();
            managers.GetComponent<WebserverManager>().simulationID = pharmacy ? 1 : 2;

            var menu = new GameObject("Main Menu");
            var sideBar = new GameObject("Edit Mode Side Bar");
            Child(Child(sideBar, "EditButton"), "Text").AddComponent<UnityEngine.UI.Text>();
            foreach (var t in Menus.Concat(pharmacy ? PharmacyMenus : HospitalMenus))
            {
                var m = (Menu)menu.AddComponent(t);
                m.canvasUI = Child(menu, t.Name);
                m.canvasUI.SetActive(false);
                m.editModeSideBar = sideBar;
            }
            menu.AddComponent<SimMainMenuSingleton>();
            new GameObject("Context Menu").AddComponent<EvleNor.ContextMenu>();
            new GameObject("Game Text").AddComponent<TextController>();
            new GameObject("Object Text").AddComponent<TextController>();
            new GameObject("AudioSourceRoundRobin").AddComponent<AudioSourceRoundRobin>();
            new GameObject("GUI_FadeScreen").AddComponent<Fader>();
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<HighlightingSystem.HighlightingRenderer>();
            new GameObject("Top Banner").AddComponent<Animator>();
            new GameObject("mobile-control-icons");
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            new GameObject("DeepLinkController").AddComponent<DeepLinkController>();
            foreach (var c in Object.FindObjectsOfType<MonoBehaviour>(true)) FillReferences(c, 0);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // Unset serialized references get a fresh object of the field's type named after the field;
        // a reference to one of the project's own behaviours points at the one in the scene, if any.
        public static void FillReferences(MonoBehaviour c, int depth)
        {
            var parent = c is Menu m && m.canvasUI != null ? m.canvasUI : c.gameObject;
            for (var type = c.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || !typeof(Object).IsAssignableFrom(ft)
                        || ft.IsAbstract || f.GetValue(c) as Object != null) continue;
                    Object value = null;
                    if (ft.Assembly == typeof(Globals).Assembly) value = Object.FindObjectsOfType<Component>(true).FirstOrDefault(ft.IsInstanceOfType);
                    if (value != null) { }
                    else if (ft == typeof(GameObject)) value = Child(parent, f.Name);
                    else if (typeof(Transform).IsAssignableFrom(ft)) value = Child(parent, f.Name).transform;
                    else if (typeof(Component).IsAssignableFrom(ft))
                    {
                        var component = Child(parent, f.Name).AddComponent(ft);
                        if (component is MonoBehaviour b && depth < 2) FillReferences(b, depth + 1);
                        value = component;
                    }
                    else if (ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = (Object)Activator.CreateInstance(ft);
                        value.name = f.Name;
                    }
                    f.SetValue(c, value);
                }
        }
    }
}
