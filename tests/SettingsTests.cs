/*
 * Drives the pharmacy game through the text actions of GameTest (click, pick, type, toggle, call,
 * key) and checks the results in three places: the static settings fields, engine state and
 * PlayerPrefs, and the server account's preferences dictionary. Each new test instance snapshots
 * the writable static fields of the settings types. Dispose writes them back, resets the listener
 * volume, full screen and XR, and then runs the inherited Dispose. RestoreStatics can also run
 * mid-test to stand for a fresh start on another device. Printed captures console output around
 * one action, so tests can check OpenURL and log lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvleNor;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The settings menus, the player profile, the preferences across logins and the support tools,
    // driven as a user drives the pharmacy game from its main menu.
    public class SettingsTests : GameTest, IDisposable
    {
        /// <summary>
        /// Holds only the opening quote and path prefix of the main menu, so callers append a child
        /// name and the closing quote: Main + "bugButton\"" gives "\"Main
        /// Menu/MainMenu/bugButton\"".
        /// </summary>
        const string Main = "\"Main Menu/MainMenu/";
        /// <summary>
        /// Only statics of these types are snapshotted and restored; a settings class with static
        /// state that is not listed here keeps one test's values into the next.
        /// </summary>
        static readonly Type[] Settings = { typeof(RegionSettingsMenu), typeof(GraphicsSettingsMenu), typeof(GraphicsQualitySettingsMenu), typeof(AudioSettingsMenu),
            typeof(AccessibilitySettingsMenu), typeof(ControlSettingsMenu), typeof(VirtualRealitySettingsMenu), typeof(PlayerProfileSettingsMenu), typeof(DisableableMouseLook) };
        /// <summary>
        /// Each pair is a writable static field and the value it held when this test instance was
        /// built; constants and readonly fields are excluded because SetValue cannot restore them.
        /// </summary>
        readonly List<(FieldInfo, object)> statics;
        /// <summary>
        /// Read when the instance is built, before any test changes the master volume, so Dispose
        /// can put it back.
        /// </summary>
        readonly float volume = AudioListener.volume;

        // The settings live in statics, as in the engine; each test starts from those of a fresh start.
        public SettingsTests() => statics = Settings.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();

        /// <summary>
        /// Also called inside a test between two starts of the game, so it must leave the engine as
        /// a first launch would find it, not only clean up.
        /// </summary>
        void RestoreStatics()
        {
            foreach (var (f, v) in statics) f.SetValue(null, v);
            AudioListener.volume = volume;
            // Screen and XR state are not static fields of the listed types, so they are set to
            // the values the tests expect at start: full screen on (the graphics dropdown starts
            // at "Full screen") and XR off.
            Screen.fullScreen = true;
            UnityEngine.XR.XRSettings.enabled = false;
        }

        void IDisposable.Dispose()
        {
            // The settings are restored before the inherited Dispose, so that Dispose runs with
            // start-up values in place.
            RestoreStatics();
            Dispose();
        }

        // What the game prints while the action runs (OpenURL, Debug.Log).
        string Printed(string line)
        {
            // Console.Out is swapped for a StringWriter only for the length of one action; the
            // finally block puts the old writer back even if the action throws, so later tests
            // still print normally.
            var output = new StringWriter();
            var was = Console.Out;
            Console.SetOut(output);
            try { Do(line); }
            finally { Console.SetOut(was); }
            return output.ToString();
        }

        void Open<T>(string button) where T : Menu
        {
            // The click goes to a child of the main menu, and the wait lasts until the menu of
            // type T reports itself open; the type's name labels the wait.
            Do("click " + Main + button + "\"");
            WaitFor(() => Menu<T>().isOpen, typeof(T).Name);
        }

        [Fact]
        public void RegionAndLanguageChangeTheLanguageAndReloadTheAbbreviations()
        {
            LoggedIn();
            Open<RegionSettingsMenu>("regionSettingsButton");
            var screen = Actions.Show();
            Assert.Contains("dropdown Main Menu/PharmacyRegionSettingsMenu/languageDropdown = English [0: English, 1: Spanish]", screen);
            Assert.Contains("dropdown Main Menu/PharmacyRegionSettingsMenu/regionDropdown = au [0: au, 1: us]", screen);
            Assert.Contains("toggle Main Menu/PharmacyRegionSettingsMenu/autoTranslateToggle on", screen);

            // Emptied first so that the NotEmpty check after the language pick proves the pick
            // reloaded the abbreviations, rather than finding ones loaded earlier.
            SydaNex.LatinAbbrev.abbreviations.Clear();
            Do("pick \"Main Menu/PharmacyRegionSettingsMenu/languageDropdown\" 1");
            Assert.Equal("Spanish", I2.Loc.LocalizationManager.CurrentLanguage);
            Assert.NotEmpty(SydaNex.LatinAbbrev.abbreviations);
            Do("call \"Main Menu\" PharmacyRegionSettingsMenu.ReportChosenValue 7"); // no such language: ignored
            Assert.Equal(1, RegionSettingsMenu.language);
            Do("pick \"Main Menu/PharmacyRegionSettingsMenu/regionDropdown\" 1");
            Do("toggle \"Main Menu/PharmacyRegionSettingsMenu/autoTranslateToggle\" off");
            Do("click \"Main Menu/PharmacyRegionSettingsMenu/saveButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            // The account is saved asynchronously after the save button, so the test polls for the
            // last changed key before reading the others.
            WaitFor(() => Account().preferences.GetValueOrDefault("autoTranslate") == "False", "the saved region settings");
            // The language is stored as its dropdown index ("1" for Spanish), while the region is
            // stored as its code ("us").
            Assert.Equal(("1", "us"), (Account().preferences["language"], Account().preferences["region"]));
        }

        [Fact]
        public void GraphicsSettingsApplyAndSaveAndTheirSubMenus()
        {
            LoggedIn();
            Open<GraphicsSettingsMenu>("graphicsSettingsButton");
            var screen = Actions.Show();
            Assert.Contains("slider Main Menu/GraphicsSettingsMenu/shaderQualitySlider = 1000 (100 to 1000)", screen);
            Assert.Contains("dropdown Main Menu/GraphicsSettingsMenu/fullScreenDropdown = Full screen [0: Full screen, 1: Windowed]", screen);
            Assert.Contains("toggle Main Menu/GraphicsSettingsMenu/displayFpsToggle on", screen);
            const string G = "\"Main Menu/GraphicsSettingsMenu/";
            // Typing 300 into the slider sets the global shader LOD to 300 at once, with no save
            // needed.
            Do("type " + G + "shaderQualitySlider\" 300");
            Assert.Equal(300, Shader.globalMaximumLOD);
            Menu<GraphicsSettingsMenu>().SetShaderQuality(20); // below the lowest known acceptable value
            Assert.Equal(100, Shader.globalMaximumLOD);
            Do("pick " + G + "fullScreenDropdown\" 1");
            Assert.False(Screen.fullScreen);
            Do("toggle " + G + "displayAvatarToggle\" off");
            Do("toggle " + G + "displayFpsToggle\" off");
            Assert.False(Menu<GraphicsSettingsMenu>().fpsCounter.activeSelf);
            Do("type " + G + "maxNPCsSlider\" 12");
            // Asking for 45 cars leaves 30, as the assertion below shows, while 12 NPCs is kept as
            // typed.
            Menu<GraphicsSettingsMenu>().SetMaxNonCriticalCars(45);
            Assert.Equal((12, 30), (GraphicsSettingsMenu.maxNonCriticalNPCs, GraphicsSettingsMenu.maxNonCriticalCars));

            Do("click " + G + "resolutionButton\"");
            WaitFor(() => Menu<ResolutionMenu>().isOpen, "the resolution menu");
            Assert.Contains("dropdown Main Menu/ResolutionMenu/resolutionDropdown = 1280 * 720 [0: 1280 * 720, 1: 1920 * 1080]", Actions.Show());
            Do("pick \"Main Menu/ResolutionMenu/resolutionDropdown\" 1");
            // Picking index 1 applies 1920 by 1080 to the screen and stores the chosen index, not
            // the size, under resolutionSelected.
            Assert.Equal((1920, 1080, 1), (Screen.width, Screen.height, PlayerPrefs.GetInt("resolutionSelected")));
            Do("click \"Main Menu/ResolutionMenu/backButton\"");
            WaitFor(() => Menu<GraphicsSettingsMenu>().isOpen, "the graphics menu");
            Do("click " + G + "qualityButton\"");
            WaitFor(() => Menu<GraphicsQualitySettingsMenu>().isOpen, "the quality menu");
            Do("type \"Main Menu/GraphicsQualitySettingsMenu/qualityLevelSlider\" 2");
            Do("click \"Main Menu/GraphicsQualitySettingsMenu/backButton\"");
            // The quality level is applied and stored by the time the back button returns, so no
            // wait is needed here.
            Assert.Equal((2, 2), (QualitySettings.GetQualityLevel(), PlayerPrefs.GetInt("qualityLevel")));

            Do("click " + G + "backButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            // Leaving the graphics menu saves the display toggles to the account as "0" strings.
            WaitFor(() => Account().preferences.GetValueOrDefault("displayFps") == "0", "the saved display settings");
            Assert.Equal("0", Account().preferences["displayAvatar"]);
            // shaderLOD holds 100, the clamped value from SetShaderQuality(20), not the earlier
            // 300; full_screen holds the dropdown index, so 1 means Windowed.
            Assert.Equal((100, 12, 1), (PlayerPrefs.GetInt("shaderLOD"), PlayerPrefs.GetInt("maxNPCs"), PlayerPrefs.GetInt("full_screen")));
        }

        [Fact]
        public void LowFramesPerSecondOfferTheGraphicsSettingsOnce()
        {
            LoggedIn();
            Open<GraphicsSettingsMenu>("graphicsSettingsButton"); // the FPS display shows, with its tracker
            Do("click \"Main Menu/GraphicsSettingsMenu/backButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            foreach (var frame in new[] { 8f, 6f, 6f }) EngineLoop.Step(frame); // counting starts, then two slow periods
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the low performance offer");
            // hasAsked is written when the offer is shown, and it is what stops the second run of
            // slow periods below from asking again.
            Assert.Equal(1, PlayerPrefs.GetInt("hasAsked"));
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            WaitFor(() => Menu<GraphicsSettingsMenu>().isOpen, "the graphics menu");
            Do("click \"Main Menu/GraphicsSettingsMenu/backButton\"");
            foreach (var frame in new[] { 6f, 6f }) EngineLoop.Step(frame);
            // Gives the dialog time to open, so the closed check afterwards shows that no second
            // offer is made, not merely that it has not opened yet.
            actions.Settle(0.5f);
            Assert.False(ConfirmDialogBox.instance.isOpen); // asked once only
        }

        [Fact]
        public void AudioVolumesReachTheListenerAndTheSources()
        {
            LoggedIn();
            Open<AudioSettingsMenu>("audioSettingsButton");
            // The music slider starts at 0.35 on a fresh start; the other settings test later
            // depends on changing it to 0.2.
            Assert.Contains("slider Main Menu/AudioSettingsMenu/musicVolumeSlider = 0.35 (0 to 1)", Actions.Show());
            foreach (var (slider, value) in new[] { ("master", "0.5"), ("sfx", "0.3"), ("music", "0.2"), ("voice", "0.4") })
                Do($"type \"Main Menu/AudioSettingsMenu/{slider}VolumeSlider\" {value}");
            // The master slider drives AudioListener.volume directly, and the music slider drives
            // the music player's own source.
            Assert.Equal((0.5f, 0.2f), (AudioListener.volume, MusicPlayer.audioSource.volume));
            Do("click \"Main Menu/AudioSettingsMenu/backButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.Contains(Globals.audioSourceRoundRobin.GetComponentsInChildren<AudioSource>(true), a => a.volume == 0.3f); // the menu's closing sound
            var narrator = Globals.sceneManager.narrator;
            // The clip is 4410 samples at 44100 Hz, a tenth of a second of mono audio.
            narrator.PlayVoice(AudioClip.Create("line", 4410, 1, 44100, false), "Hello", 0.1f); // a line spoken with no voice mixer
            // The voice source takes the voice setting of 0.4 from the slider, whatever the volume
            // argument passed to PlayVoice.
            Assert.Equal(0.4f, narrator.voiceSource.volume);
            WaitFor(() => Account().preferences.GetValueOrDefault("VoiceVolume") == "0.4", "the saved volumes");
            // All four volumes are stored in the account as strings under their own keys.
            Assert.Equal(("0.5", "0.3", "0.2"), (Account().preferences["AudioVolume"], Account().preferences["SfxVolume"], Account().preferences["MusicVolume"]));
        }

        [Fact]
        public void AccessibilityFontSizeTutorialBugButtonAndPG13()
        {
            LoggedIn();
            Open<AccessibilitySettingsMenu>("accessibilitySettingsButton");
            const string A = "\"Main Menu/AccessibilitySettingsMenu/";
            // The font slider starts at 22 and allows 10 to 40.
            Assert.Contains("slider Main Menu/AccessibilitySettingsMenu/fontSizeSlider = 22 (10 to 40)", Actions.Show());
            Do("type " + A + "fontSizeSlider\" 30");
            Do("type " + A + "readSpeedSlider\" 1.5");
            Do("click " + A + "tutorialOffButton\"");
            Assert.Equal(0, AccessibilitySettingsMenu.tutorialMode);
            Do("toggle " + A + "displayBugButtonToggle\" off");
            Do("toggle " + A + "pg13Toggle\" on");
            Do("call \"Main Menu\" AccessibilitySettingsMenu.SetFontSize 55"); // clamped to 40
            Assert.Equal(40, AccessibilitySettingsMenu.baseFontSize);
            // Set again after the clamp, so the checks below see 31, the last value, and not the
            // clamped 40.
            Do("type " + A + "fontSizeSlider\" 31");
            Do("click " + A + "backButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            // Closing the menu applies the base font size to text on the main menu.
            Assert.Equal(31, GameObject.Find("Main Menu/MainMenu/fontSizeSample").GetComponent<UnityEngine.UI.Text>().fontSize);
            Assert.DoesNotContain("bugButton", Actions.Show());
            Assert.True(AccessibilitySettingsMenu.PG13mode);
            // Booleans are stored in PlayerPrefs as 0 or 1 ints alongside the font size.
            Assert.Equal((31, 0, 1), (PlayerPrefs.GetInt("FontSize"), PlayerPrefs.GetInt("DisplayBugButton"), PlayerPrefs.GetInt("PG13Mode")));
            WaitFor(() => Account().preferences.GetValueOrDefault("ReadSpeed") == "1.5", "the saved read speed");
            Assert.Equal("0", Account().preferences["tutorialMode"]); // one key, written by the buttons and the menu
            Assert.False(Account().preferences.ContainsKey("TutorialMode"));
        }

        [Fact]
        public void ControlSchemeShowsTheBasicControlsAndVirtualRealityAppliesAndRecentres()
        {
            // The preferences are put on the server account before logging in, so the values the
            // menus show come from the login, not from the device.
            var account = Registered("secret1");
            account.preferences["OculusVR"] = "1";
            account.preferences["gamerControls"] = "1";
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.True(VirtualRealitySettingsMenu.oculusVR);
            Open<ControlSettingsMenu>("controlSettingsButton");
            Assert.Contains("toggle Main Menu/ControlSettingsMenu/gamerControlsToggle on", Actions.Show());
            Do("toggle \"Main Menu/ControlSettingsMenu/gamerControlsToggle\" off");
            Do("click \"Main Menu/ControlSettingsMenu/saveButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.False(ControlSettingsMenu.gamerControls);
            // With gamer controls off and saved, the main menu also shows the basic control scheme
            // menu.
            Assert.Contains("[BasicControlSchemeMenu]", Actions.Show());
            WaitFor(() => Account().preferences.GetValueOrDefault("gamerControls") == "0", "the saved control scheme");

            Open<VirtualRealitySettingsMenu>("virtualRealitySettingsButton");
            Do("click \"Main Menu/VirtualRealitySettingsMenu/backButton\"");
            // With oculusVR loaded from the account, closing the VR menu enables XR, turns head
            // bob off and limits mouse look to the X axis.
            Assert.True(UnityEngine.XR.XRSettings.enabled);
            Assert.False(ControlSettingsMenu.headBob);
            Assert.Equal(DisableableMouseLook.RotationAxes.MouseX, DisableableMouseLook.axes);
            // The recentre key reports its work on the console, so the test captures it.
            Assert.Contains("recentred", Printed("key \"Reset OculusVR Orientation\""));
        }

        [Fact]
        public void TheAccountsSimpleControlsShowTheBasicControlsAfterALoginOnAFreshDevice()
        {
            // Only the account carries gamerControls "0"; the fresh device has no saved choice, so
            // the basic controls must come from the login.
            Registered("secret1").preferences["gamerControls"] = "0";
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.Contains("[BasicControlSchemeMenu]", Actions.Show());
        }

        [Fact]
        public void PlayerProfileNameAvatarAndManageAccountOnTheWebsite()
        {
            LoggedIn();
            Open<PlayerProfileSettingsMenu>("playerProfileSettingsButton");
            const string P = "\"Main Menu/PlayerProfileSettingsMenu/";
            var screen = Actions.Show();
            // A fresh profile shows the name "Player".
            Assert.Contains("field Main Menu/PlayerProfileSettingsMenu/playerNameInput = \"Player\"", screen);
            var avatars = Globals.spawnManager.GetPlayerPrefabsArray();
            // The avatar options are the spawn manager's player prefab names, listed by index.
            Assert.Contains($"dropdown Main Menu/PlayerProfileSettingsMenu/avatarDropdown = {avatars[0]} [0: {avatars[0]}, 1: {avatars[1]}]", screen);
            Assert.Equal(Role.FromStringToIndex("Pharmacist"), PlayerProfileSettingsMenu.playerDefaultRole);
            Do("type " + P + "playerNameInput\" Ada");
            Do("pick " + P + "avatarDropdown\" 1");
            Assert.Equal(("Ada", 1), (PlayerProfileSettingsMenu.playerName, PlayerProfileSettingsMenu.playerAvatar));

            Do("click " + P + "manageAccountButton\"");
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the confirmation");
            var printed = Printed("click \"Main Menu/ConfirmDialogBox/okButton\"");
            // The website is opened with a one-use login token of 32 lowercase hex digits, which
            // the game obtains from the server's website_login call.
            Assert.Matches("OpenURL: https://www.simserver.example/admin/manage_users/details\\?loginToken=[0-9a-f]{32}", printed);
            Assert.True(Called("website_login"));

            Do("click " + P + "saveButton\"");
            // The profile reaches the account only through the save button; before that, the name
            // and avatar live in the statics checked above.
            WaitFor(() => Account().preferences.GetValueOrDefault("playerAvatar") == "1", "the saved profile");
            Assert.Equal("Ada", Account().preferences["playerName"]);
        }

        [Fact]
        public void TheHospitalGamesProfileSavesTheDefaultRole()
        {
            // Starts the hospital variant, whose profile menu is the base one rather than the
            // pharmacy's.
            Start("hospital");
            LoggedIn();
            Open<PlayerProfileSettingsMenu>("playerProfileSettingsButton");
            Do("type \"Main Menu/PlayerProfileSettingsMenu/playerNameInput\" Ada");
            Do("click \"Main Menu/PlayerProfileSettingsMenu/saveButton\"");
            WaitFor(() => Account().preferences.GetValueOrDefault("playerName") == "Ada", "the saved profile");
            Assert.Equal(PlayerProfileSettingsMenu.playerDefaultRole.ToString(), Account().preferences["playerDefaultRole"]); // the base menu saves the role
        }

        [Fact]
        public void SettingsComeBackAfterLoggingOutAndInOnAnotherDevice()
        {
            LoggedIn();
            Open<AudioSettingsMenu>("audioSettingsButton");
            Do("type \"Main Menu/AudioSettingsMenu/musicVolumeSlider\" 0.2");
            Do("click \"Main Menu/AudioSettingsMenu/backButton\"");
            Open<PlayerProfileSettingsMenu>("playerProfileSettingsButton");
            Do("type \"Main Menu/PlayerProfileSettingsMenu/playerNameInput\" Ada");
            Do("click \"Main Menu/PlayerProfileSettingsMenu/saveButton\"");
            WaitFor(() => Account().preferences.GetValueOrDefault("playerName") == "Ada", "the saved settings");
            Do("call Managers SessionManager.Logout true");
            WaitFor(() => SimMainMenuSingleton.instance.LoginMenu.isOpen, "the login menu");
            Do("call Managers SessionManager.SavePreference playerName Bob"); // logged out: kept on this device only
            Assert.Equal("Bob", PlayerPrefs.GetString("playerName"));
            // The account still holds the name saved before the logout; only the device kept
            // "Bob".
            Assert.Equal("Ada", Account().preferences["playerName"]);

            RestoreStatics(); // a start of the game on another device
            // A new data directory hides the first device's PlayerPrefs, so anything restored
            // after login must come from the account.
            Environment.SetEnvironmentVariable("SIM_DATA_DIR", Path.Combine(data, "other device"));
            Start();
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            // The music volume is applied on login, before any menu is opened.
            Assert.Equal(0.2f, MusicPlayer.audioSource.volume);
            Open<AudioSettingsMenu>("audioSettingsButton");
            Assert.Contains("slider Main Menu/AudioSettingsMenu/musicVolumeSlider = 0.2 (0 to 1)", Actions.Show());
            Do("click \"Main Menu/AudioSettingsMenu/backButton\"");
            Open<PlayerProfileSettingsMenu>("playerProfileSettingsButton");
            Assert.Contains("field Main Menu/PlayerProfileSettingsMenu/playerNameInput = \"Ada\"", Actions.Show());
        }

        [Fact]
        public void TheBugButtonAndTheEmailLinkOpenTheReportWhichIsKeptLocally()
        {
            LoggedIn();
            Do("click " + Main + "bugButton\"");
            WaitFor(() => Menu<FeedbackFormMenu>().isOpen && Menu<FeedbackFormMenu>().feedbackForm.Form.gameObject.activeSelf, "the feedback form");
            // Opening the form writes exactly one debug screenshot to the persistent data folder.
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "debug-*.png"));
            var printed = Printed("click \"Main Menu/FeedbackFormMenu/feedbackForm/Form/submitButton\"");
            Assert.Contains("Feedback: Error: Failed to upload report!", printed); // no upload service: kept locally
            Assert.False(Menu<FeedbackFormMenu>().isOpen);
            // Exactly one report folder is expected, holding report.txt and screenshot.png.
            var report = Directory.GetDirectories(Path.Combine(Application.persistentDataPath, "Feedback")).Single();
            var text = File.ReadAllText(Path.Combine(report, "report.txt"));
            // The report text carries the user's name and email, the control scheme in force and
            // the build number.
            foreach (var line in new[] { "Username: " + name, "Email: " + name + "@example.com", "Gamer Controls: " + ControlSettingsMenu.gamerControls, "Build number: " + BuildInfo.buildNumber })
                Assert.Contains(line, text);
            // The report's screenshot is as large as the screen.
            AssertBlankPng(Path.Combine(report, "screenshot.png"), Screen.width, Screen.height);

            Do("call Managers SessionManager.Logout true");
            WaitFor(() => SimMainMenuSingleton.instance.LoginMenu.isOpen, "the login menu");
            // Clearing the confirmed flag makes the next login stop at the email confirmation
            // menu.
            Account().confirmedEmail = false;
            LogIn("secret1", false);
            WaitFor(() => SimMainMenuSingleton.instance.EmailConfirmationMenu.isOpen, "email confirmation");
            // The instructions' text, from the game's language source, names the address and holds the link.
            Assert.Matches("We have sent an email to " + name + "@example.com\\..*<link=\"bug_report\">", GameObject.Find("Main Menu/EmailConfirmationMenu/instructionsText").GetComponent<TMPro.TMP_Text>().text);
            // A click that hits no link in the text leaves the form closed; only the bug_report
            // link opens it.
            Do("click \"Main Menu/EmailConfirmationMenu\" elsewhere");
            Assert.False(Menu<FeedbackFormMenu>().isOpen);
            Do("click \"Main Menu/EmailConfirmationMenu\" bug_report");
            WaitFor(() => Menu<FeedbackFormMenu>().isOpen, "the feedback form");
        }

        /// <summary>
        /// Checks only the PNG signature and the image size from the header, not the pixel
        /// contents.
        /// </summary>
        static void AssertBlankPng(string file, int width, int height)
        {
            var png = File.ReadAllBytes(file);
            // Byte 0 of a PNG signature is not ASCII, so the letters "PNG" are read from bytes 1
            // to 3.
            Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
            // Width and height are the big-endian ints at bytes 16 to 19 and 20 to 23 of the IHDR
            // chunk; for example, 1280 is stored as 0, 0, 5, 0.
            Assert.Equal((width, height), (png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]));
        }

        [Fact]
        public void ScreenshotKeysWriteTheirFilesAndToggleTheOverlaysAndTheCamera()
        {
            var printed = Printed("key F9");
            // F9 writes to the working directory, so the newest screenshot file there is taken and
            // always deleted afterwards.
            var shot = Directory.GetFiles(".", "screenshot*.png").OrderBy(File.GetLastWriteTimeUtc).Last();
            try { AssertBlankPng(shot, Screen.width, Screen.height); }
            finally { File.Delete(shot); }

            Do("key F11");
            // The first F11 hides every overlay canvas, leaving only the web login menu; the
            // second brings them back.
            Assert.Equal("[WebLoginMenu]", Actions.Show().Trim()); // the overlay canvases are hidden
            Do("key F11");
            Assert.Contains("loginButton", Actions.Show());
            var main = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            // F10 switches rendering from the main camera to the promo camera, and the second F10
            // below switches back.
            Do("key F10");
            Assert.True(GameObject.Find("Capture Tools/Promo Camera").GetComponent<Camera>().enabled);
            Assert.False(main.enabled);
            Do("key F12"); // through the promo camera
            foreach (var (w, h) in new[] { (1280, 720), (1920, 1080) })
            {
                var file = Path.Combine(Application.persistentDataPath, $"screenshot_1_{w}x{h}.ppm");
                // A file counts as finished when its size equals the P6 header plus three bytes a
                // pixel; for 1280 by 720 that is 16 + 2,764,800 = 2,764,816 bytes.
                WaitFor(() => File.Exists(file) && new FileInfo(file).Length == $"P6\n{w} {h}\n255\n".Length + w * h * 3, file);
            }
            Do("key F10");
            Assert.True(main.enabled);
        }

        [Fact]
        public void LinksOpenTheirAddressesLabelsShowTheirValuesAndChatShowsItsEntries()
        {
            LoggedIn();
            var screen = Actions.Show();
            Assert.Contains("text Main Menu/MainMenu/buildLabel: Build " + BuildInfo.buildNumber, screen);
            Assert.Contains("text Main Menu/MainMenu/sessionLabel: Session " + Globals.authenticationInfo.sessionId, screen);
            Assert.Contains("OpenURL: https://www.simserver.example/", Printed("click " + Main + "websiteButton\""));
            // Clicking the help text opens the link given as the click's target, and a plain click
            // with no link opens nothing.
            Assert.Contains("OpenURL: https://www.simserver.example/", Printed("click " + Main + "helpText\" https://www.simserver.example/"));
            Assert.DoesNotContain("OpenURL", Printed("click " + Main + "helpText\""));

            // Chat entries appear on screen only once the chat window is open.
            Do("call ChatHUD ChatHUD.ChatMessage alice \"hello there\"");
            Do("call ChatHUD ChatHUD.open true");
            Assert.Contains("chat alice: hello there", Actions.Show());

            // Once the server reports a newer build, the next start shows the new version menu,
            // whose button opens the server's download address.
            server.currentBuild = BuildInfo.buildNumber + 1;
            Start();
            WaitFor(() => Menu<NewVersionMenu>().isOpen, "the new version menu");
            Assert.Contains("OpenURL: " + server.Url + "download", Printed("click \"Main Menu/NewVersionMenu/getNewVersionButton\""));
        }
    }
}
