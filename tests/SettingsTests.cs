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
        const string Main = "\"Main Menu/MainMenu/";
        static readonly Type[] Settings = { typeof(RegionSettingsMenu), typeof(GraphicsSettingsMenu), typeof(GraphicsQualitySettingsMenu), typeof(AudioSettingsMenu),
            typeof(AccessibilitySettingsMenu), typeof(ControlSettingsMenu), typeof(VirtualRealitySettingsMenu), typeof(PlayerProfileSettingsMenu) };
        readonly List<(FieldInfo, object)> statics;
        readonly float volume = AudioListener.volume;

        // The settings live in statics, as in the engine; each test starts from those of a fresh start.
        public SettingsTests() => statics = Settings.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();

        void RestoreStatics()
        {
            foreach (var (f, v) in statics) f.SetValue(null, v);
            AudioListener.volume = volume;
            UnityEngine.XR.XRSettings.enabled = false;
        }

        void IDisposable.Dispose()
        {
            RestoreStatics();
            Dispose();
        }

        // What the game prints while the action runs (OpenURL, Debug.Log).
        string Printed(string line)
        {
            var output = new StringWriter();
            var was = Console.Out;
            Console.SetOut(output);
            try { Do(line); }
            finally { Console.SetOut(was); }
            return output.ToString();
        }

        void Open<T>(string button) where T : Menu
        {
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
            WaitFor(() => Account().preferences.GetValueOrDefault("autoTranslate") == "False", "the saved region settings");
            Assert.Equal(("1", "us"), (Account().preferences["language"], Account().preferences["region"]));
        }
    }
}
