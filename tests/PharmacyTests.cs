using System.IO;
using System.Linq;
using EvleNor;
using Host;
using SydaNex;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The pharmacy game's own jobs, driven as a user drives the game.
    public class PharmacyTests : GameTest
    {
        [Fact]
        public void StartUpLoadsTheProductManifestDrugFormsUnitsAndATCCodes()
        {
            LoggedIn();
            WaitFor(() => ProductDatabaseManager.allDatabases.ContainsKey("au-database") && DrugForms.verbs.ContainsKey("Tablet"), "the manifest and the drug forms");
            Assert.Equal(1f, ProductDatabaseManager.allDatabases["us-database"]);
            Assert.Contains("us", RegionSettingsMenu.regions);
            Assert.Equal("Inhale", DrugForms.verbs["Inhaler"]);
            Assert.Contains("microgram", DrugForms.units);
            Assert.Equal("paracetamol", ATCCode.allATCCodes["N02BE01"]);
            Assert.True(ATCCode.generics.ContainsKey("R03AC02"));
            Assert.Equal("Instructions/Abbreviations/TWICE a day", LatinAbbrev.ReplaceAbbreviation("bd"));
        }
    }
}
