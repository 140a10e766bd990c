// The settings and support part of the game system, as its scene holds it: each settings menu's
// controls (dropdowns, toggles, sliders, fields and buttons wired to the menu's methods, showing the
// menu's values through the project's grabbers), the main menu's buttons to the settings, the bug
// button, the high scores' dropdowns, the links and labels, the optional ChatHUD and the screenshot tools.
using System.Linq;
using EvleNor;
using GalvaVik;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the settings UI into an existing scene in one pass. Control, Grabbed and Shown add
    /// the controls, and each Wire call records in the shared PersistentCalls which menu method a
    /// control calls, with an optional string argument.
    /// </summary>
    public static class SettingsScene
    {
        /// <summary>
        /// Build sets this at its start, and both Wire overloads read it. A Wire call made before
        /// Build throws, and a later Build sends its calls to a new component.
        /// </summary>
        static PersistentCalls wiring;

        /// <summary>
        /// Needs menu to carry MainMenu and every settings menu component, and system to hold a
        /// MusicPlayer, SpawnManager and WebserverManager (inactive ones included). When one is
        /// missing, an exception ends Build part way and leaves the controls added so far in place.
        /// </summary>
        public static void Build(GameObject system, GameObject menu)
        {
            wiring = system.AddComponent<PersistentCalls>();
            // GetComponent by name gives null when there is no MainMenu, and the cast keeps it
            // null, so the first use of main.canvasUI throws.
            var main = (EvleNor.Menu)menu.GetComponent("MainMenu");
            // Inactive children are included. A menu without canvasUI is skipped here; the menus
            // built later through Canvas get their Canvas there.
            foreach (var m in system.GetComponentsInChildren<EvleNor.Menu>(true).Where(m => m.canvasUI != null))
                if (m.canvasUI.GetComponent<Canvas>() == null) m.canvasUI.AddComponent<Canvas>();
            // Each button name drops the trailing Menu and lowers the first letter.
            // AudioSettingsMenu (17 letters) gives "a" + Substring(1, 12) = "udioSettings", so the
            // button is "audioSettingsButton".
            foreach (var t in new[] { "RegionSettingsMenu", "GraphicsSettingsMenu", "AudioSettingsMenu", "AccessibilitySettingsMenu", "ControlSettingsMenu", "VirtualRealitySettingsMenu", "PlayerProfileSettingsMenu" })
            {
                // EndsWith on the short type name also matches a prefixed type. First takes the
                // earliest match in component order and throws when nothing matches.
                var settings = menu.GetComponents<EvleNor.Menu>().First(m => m.GetType().Name.EndsWith(t));
                Wire(Control<Button>(main.canvasUI, char.ToLower(t[0]) + t.Substring(1, t.Length - 5) + "Button"), main, "openSubMenu", settings.GetType().Name);
            }

            var region = menu.GetComponent<RegionSettingsMenu>();
            Wire(Grabbed<Dropdown, LanguageDropdown>(region, "languageDropdown"), region, "ReportChosenValue");
            Wire(Grabbed<Dropdown, RegionDropdown>(region, "regionDropdown"), region, "ReportChosenRegion");
            Wire(Shown<Toggle, BoolFromScript>(region, "autoTranslateToggle", "autoTranslate"), region, "SetAutoTranslate");
            Wire(region.saveButton.gameObject, region, "openLastMenu");
            // One Sprite per language, in I2's order, carrying only the language name as its
            // sprite name.
            menu.AddComponent<FlagsLocalizationManager>().flags = I2.Loc.LocalizationManager.GetAllLanguages().Select(l => new Sprite { name = l }).ToArray();

            var graphics = menu.GetComponent<GraphicsSettingsMenu>();
            // Shader quality ranges from 100 to 1000; the slider reads shaderQuality and changes
            // go back through SetShaderQuality.
            Wire(Shown<Slider, IntFromScript>(graphics, "shaderQualitySlider", "shaderQuality", 100, 1000), graphics, "SetShaderQuality");
            // AddOptions appends, so on an empty dropdown index 0 is full screen and index 1 is
            // windowed.
            graphics.fullScreenDropdown.AddOptions(new[] { "Full screen", "Windowed" }.ToList());
            Wire(graphics.fullScreenDropdown.gameObject, graphics, "SetFullScreenMode");
            Wire(Shown<Toggle, BoolFromScript>(graphics, "displayAvatarToggle", "displayAvatar"), graphics, "SetDisplayPlayerAvatar");
            Wire(Shown<Toggle, BoolFromScript>(graphics, "displayFpsToggle", "displayFps"), graphics, "SetDisplayFps");
            Wire(Shown<Slider, IntFromScript>(graphics, "maxNPCsSlider", "maxNonCriticalNPCs", 0, 30), graphics, "SetMaxNonCriticalNPCs");
            Wire(Shown<Slider, IntFromScript>(graphics, "maxCarsSlider", "maxNonCriticalCars", 0, 30), graphics, "SetMaxNonCriticalCars");
            // ResolutionMenu is added here and gets a hidden canvas child named after its type.
            // Its dropdown calls the graphics menu's SetResolution, not a method of its own.
            var resolution = Canvas(menu, menu.AddComponent<ResolutionMenu>());
            Wire(Grabbed<Dropdown, ResolutionDropdown>(resolution, "resolutionDropdown"), graphics, "SetResolution");
            Wire(Control<Button>(graphics.canvasUI, "resolutionButton"), graphics, "openSubMenu", "ResolutionMenu");
            var quality = menu.GetComponent<GraphicsQualitySettingsMenu>();
            // Quality level ranges from 0 to 5. The quality menu must already have a canvasUI,
            // since Canvas is not used for it.
            Wire(Shown<Slider, IntFromScript>(quality, "qualityLevelSlider", "qualityLevel", 0, 5), quality, "SetQualityLevel");
            Wire(Control<Button>(graphics.canvasUI, "qualityButton"), graphics, "openSubMenu", "GraphicsQualitySettingsMenu");
            // The FPS display with its tracker, shown once the display is set (SetDisplayFps).
            graphics.fpsCounter.transform.SetParent(system.transform, false);
            graphics.fpsCounter.SetActive(false);
            var tracker = graphics.fpsCounter.AddComponent<PerformanceTracker>();
            tracker.fpsLabel = graphics.fpsCounter.AddComponent<Text>();
            tracker.graphicsSettingsMenu = graphics;

            var audio = menu.GetComponent<AudioSettingsMenu>();
            system.GetComponentInChildren<MusicPlayer>(true).gameObject.AddComponent<AudioSource>();
            // Each name yields three matching strings: "Sfx" gives slider sfxVolumeSlider, member
            // sfxVolume and method SetSfxVolume, all on a 0 to 1 slider.
            foreach (var volume in new[] { "Master", "Sfx", "Music", "Voice" })
                Wire(Shown<Slider, FloatFromScript>(audio, char.ToLower(volume[0]) + volume.Substring(1) + "VolumeSlider", char.ToLower(volume[0]) + volume.Substring(1) + "Volume", 0, 1), audio, "Set" + volume + "Volume");

            var accessibility = menu.GetComponent<AccessibilitySettingsMenu>();
            // Font size ranges from 10 to 40, and read speed from 0.1 to 2.
            Wire(Shown<Slider, IntFromScript>(accessibility, "fontSizeSlider", "baseFontSize", 10, 40), accessibility, "SetFontSize");
            Wire(Shown<Slider, FloatFromScript>(accessibility, "readSpeedSlider", "readSpeed", 0.1f, 2), accessibility, "SetReadSpeed");
            Wire(Control<Button>(accessibility.canvasUI, "tutorialOnButton"), accessibility, "TutorialOn");
            Wire(Control<Button>(accessibility.canvasUI, "tutorialOffButton"), accessibility, "TutorialOff");
            Wire(Shown<Toggle, BoolFromScript>(accessibility, "displayBugButtonToggle", "displayBugButton"), accessibility, "SetDisplayBugButton");
            Wire(Shown<Toggle, BoolFromScript>(accessibility, "pg13Toggle", "PG13mode"), accessibility, "SetPG13Mode");
            // Parenting with false keeps the button's local values. It now sits under the main
            // menu's canvas, not the accessibility menu's.
            accessibility.bugButton.transform.SetParent(main.canvasUI.transform, false);
            // The Button is added to the moved bug button, and a press calls the feedback menu's
            // open with the string "True".
            Wire(accessibility.bugButton.AddComponent<Button>().gameObject, menu.GetComponent<FeedbackFormMenu>(), "open", "True");
            foreach (var text in new[] { main, accessibility }.Select(m => Control<Text>(m.canvasUI, "fontSizeSample")))
            {
                text.text = "Aa";
                text.gameObject.AddComponent<GetFontSize>();
            }

            var controls = menu.GetComponent<ControlSettingsMenu>();
            Wire(controls.saveButton.gameObject, controls, "openLastMenu");
            Canvas(menu, menu.AddComponent<BasicControlSchemeMenu>());

            var profile = menu.GetComponent<PlayerProfileSettingsMenu>();
            var name = Shown<InputField, TextFromScript>(profile, "playerNameInput", "playerName");
            Wire(name, profile, "SetPlayerName");
            var spawn = system.GetComponentInChildren<SpawnManager>(true);
            var avatars = Control<Dropdown>(profile.canvasUI, "avatarDropdown");
            // The options are the names GetPlayerPrefabsArray returns, in its order, after any
            // existing ones. With no SpawnManager, spawn is null and this line throws.
            avatars.AddOptions(spawn.GetPlayerPrefabsArray().ToList());
            Wire(avatars.gameObject, profile, "SetPlayerAvatar");
            Wire(Control<Button>(profile.canvasUI, "manageAccountButton"), profile, "ManageAccount");
            Wire(profile.saveButton.gameObject, profile, "openLastMenu");

            // Back buttons for these six menus. The region, controls and profile menus return
            // through their save buttons, wired above.
            foreach (var settings in new EvleNor.Menu[] { graphics, audio, accessibility, quality, menu.GetComponent<VirtualRealitySettingsMenu>(), resolution })
                Wire(Control<Button>(settings.canvasUI, "backButton"), settings, "openLastMenu");
            Wire(Control<Button>(menu.GetComponent<NewVersionMenu>().canvasUI, "getNewVersionButton"), menu.GetComponent<NewVersionMenu>(), "GetNewVersion");
            var highScores = menu.GetComponent<HighScoresMenu>();
            // Find looks up an existing child and, unlike Control, adds no component. A missing
            // child gives null, and Wire then throws.
            Wire(highScores.canvasUI.transform.Find("ScenariosDropdown"), highScores, "ReportChosenScenario");
            Wire(highScores.versionsDropdown, highScores, "ReportVersion");

            var feedback = menu.GetComponent<FeedbackFormMenu>();
            Scenes.Child(feedback.feedbackForm.gameObject, "Player Info").AddComponent<EvleNorPlayerInfoCollector>();
            // Submit goes to the form itself, while cancel returns through the feedback menu's
            // openLastMenu.
            Wire(Control<Button>(feedback.feedbackForm.Form.gameObject, "submitButton"), feedback.feedbackForm, "Submit");
            Wire(Control<Button>(feedback.feedbackForm.Form.gameObject, "cancelButton"), feedback, "openLastMenu");

            // The links and labels of the main menu.
            var url = system.GetComponentInChildren<WebserverManager>(true).ServerUrl;
            Control<Button>(main.canvasUI, "websiteButton").gameObject.AddComponent<UrlButton>().url = url;
            var help = Control<TMPro.TextMeshProUGUI>(main.canvasUI, "helpText");
            help.text = $"Manual and support: <link=\"{url}\">{url}</link>";
            // GetField looks for TextWebLinkHandler's private instance field "text"; if there is
            // none, it gives null and SetValue throws. The handler is added and filled in this one
            // statement.
            typeof(TextWebLinkHandler).GetField("text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(help.gameObject.AddComponent<TextWebLinkHandler>(), help);
            var session = Control<Text>(main.canvasUI, "sessionLabel");
            session.text = "Session %%sessionid%%";
            session.gameObject.AddComponent<SessionGrabber>();
            var build = Control<Text>(main.canvasUI, "buildLabel");
            build.text = "Build %%buildnumber%%";
            build.gameObject.AddComponent<BuildNumberGrabber>();

            var chat = Scenes.Child(system, "ChatHUD");
            // Canvas makes the hidden canvas a child of the ChatHUD object, and that child is also
            // named ChatHUD.
            Canvas(chat, chat.AddComponent<ChatHUD>());

            // The screenshot tools: F9 (TakeScreenshot), F11 and F10 (CaptureUtil), F12 (TakeMultiScreenshot).
            var tools = Scenes.Child(system, "Capture Tools");
            tools.AddComponent<TakeScreenshot>();
            tools.AddComponent<CaptureUtil>();
            var promo = Scenes.Child(tools, "Promo Camera");
            promo.tag = "MainCamera"; // Camera.main while it is on
            promo.AddComponent<Camera>().enabled = false;
            var multi = tools.AddComponent<TakeMultiScreenshot>();
            multi.folder = Application.persistentDataPath;
            multi.screenshotKey = KeyCode.F12;
            multi.resolutionList.Add(new Vector2(1280, 720));
            multi.resolutionList.Add(new Vector2(1920, 1080));
            foreach (var b in tools.GetComponents<MonoBehaviour>()) Scenes.FillReferences(system, b, 0);
        }

        /// <summary>
        /// Adds a new T to the child that Scenes.Child gives for the name and returns it. Every
        /// call adds a component rather than reusing one.
        /// </summary>
        static T Control<T>(GameObject parent, string name) where T : Component => Scenes.Child(parent, name).AddComponent<T>();

        static void Wire(Component control, Component target, string method, string argument = null) => wiring.Add(control.gameObject, target, method, argument);
        static void Wire(GameObject control, Component target, string method, string argument = null) => wiring.Add(control, target, method, argument);

        /// <summary>
        /// Gives a menu made in code its canvas: a hidden child of menu, named after the menu's
        /// type, with a Canvas, and then fills references from the root. The root needs an "Edit
        /// Mode Side Bar" child, or Find gives null and .gameObject throws.
        /// </summary>
        static EvleNor.Menu Canvas(GameObject menu, EvleNor.Menu m)
        {
            m.canvasUI = Scenes.Child(menu, m.GetType().Name);
            m.canvasUI.SetActive(false);
            m.canvasUI.AddComponent<Canvas>();
            Scenes.FillReferences(menu.transform.root.gameObject, m, 0);
            m.editModeSideBar = menu.transform.root.Find("Edit Mode Side Bar").gameObject;
            return m;
        }

        // A control on the menu's canvas that fills itself (a dropdown of the languages, regions, resolutions).
        static GameObject Grabbed<TControl, TFiller>(EvleNor.Menu menu, string name) where TControl : Component where TFiller : Component
        {
            var control = Control<TControl>(menu.canvasUI, name);
            control.gameObject.AddComponent<TFiller>();
            return control.gameObject;
        }

        // A control on the menu's canvas that shows the menu's member when it is enabled.
        static GameObject Shown<TControl, TGrabber>(EvleNor.Menu menu, string name, string member, float min = 0, float max = 1) where TControl : Component where TGrabber : ReflectionValueGrabber
        {
            var control = Control<TControl>(menu.canvasUI, name);
            // Only a Slider takes min and max. The defaults, 0 and 1, leave a slider at its usual
            // range, and other controls ignore them.
            if (control is Slider slider) { slider.minValue = min; slider.maxValue = max; }
            var grabber = control.gameObject.AddComponent<TGrabber>();
            grabber.sourceTransform = menu.transform;
            grabber.scriptName = menu.GetType().Name;
            grabber.nameOfProperty = member;
            // Sets the UI field that matches the grabber's runtime type. The cast through object
            // lets the generic TControl be cast; a mismatched pair, such as IntFromScript on a
            // Toggle, throws InvalidCastException. A grabber of any other type gets no UI field.
            switch (grabber)
            {
                case BoolFromScript b: b.uiInput = (Toggle)(object)control; break;
                case IntFromScript i: i.uiSlider = (Slider)(object)control; break;
                case FloatFromScript f: f.uiSlider = (Slider)(object)control; break;
                case TextFromScript t: t.uiInput = (InputField)(object)control; break;
            }
            return control.gameObject;
        }
    }
}
