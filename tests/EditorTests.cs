using System.IO;
using System.Xml;
using EvleNor;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The scenario editor's jobs, driven as a user drives the pharmacy game.
    public class EditorTests : GameTest
    {
        static string Local(string folder) => Path.Combine(ScenarioManager.localScenarioFolder, folder, "scenario.xml");
        // The message shown, closed with its OK button.
        string Error()
        {
            if (!Menu<ErrorMenu>().isOpen) return null;
            var message = Menu<ErrorMenu>().messageText.text;
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            return message;
        }

        void NewScenario(string name, int scene)
        {
            Do("call \"Main Menu\" MainMenu.CreateNewScenario");
            Do($"call \"Main Menu\" NewScenarioMenu.SetScenarioName \"{name}\"");
            Do($"call \"Main Menu\" NewScenarioMenu.SetScene {scene}");
            Do("call \"Main Menu\" NewScenarioMenu.Save");
        }

        [Fact]
        public void CreateANewScenarioWithTheNameChecks()
        {
            LoggedIn(); // a free trial: creating has no trial check
            NewScenario("", 0);
            Assert.Equal("You must set all values.", Error());
            NewScenario("Bad/Name", 0);
            Assert.Equal("ErrorMessage/Must only use valid filename characters", Error());

            NewScenario("Refill", 1);
            var xml = new XmlDocument();
            xml.Load(Local("Refill_en_au"));
            Assert.Equal("Refill", xml.SelectSingleNode("/scenario/meta/name").InnerText);
            Assert.Equal("Clinic", xml.SelectSingleNode("/scenario/meta/scene").InnerText);
            Assert.Equal(name, xml.SelectSingleNode("/scenario/meta/authors").InnerText);
            Assert.True(Scenario.editMode);

            NewScenario("Refill", 0);
            Assert.StartsWith("ErrorMessage/You already have local edits", Error());
            xml.Load(Local("Refill_en_au"));
            Assert.Equal("Clinic", xml.SelectSingleNode("/scenario/meta/scene").InnerText);
        }
    }
}
