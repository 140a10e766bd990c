using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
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
        const string Product = "\"Main Menu/EditProductMenu/populator/editProductPrefab(Clone)/";

        // Logged in with the "au" product database on its shelves.
        void Products()
        {
            LoggedIn();
            for (var i = 0; i < 6; i++)
            {
                var shelf = new GameObject("Shelf_" + i).AddComponent<InteractiveInventory>();
                shelf.contents = new List<TakeableObject>();
                shelf.objectName = "Shelf " + i;
            }
            Do("call \"Main Menu\" EditProductDatabaseMenu.open true");
            WaitFor(() => PharmacyGlobals.productDatabase.ready, "the products");
        }

        static void SetServerVersion(string region, int version) { lock (server.accounts) server.productDatabases[region].Root.SetAttributeValue("version", version); }

        [Fact]
        public void StartUpLoadsTheProductManifestDrugFormsUnitsAndATCCodes()
        {
            LoggedIn();
            WaitFor(() => ProductDatabaseManager.allDatabases.ContainsKey("au-database") && DrugForms.verbs.ContainsKey("Tablet"), "the manifest and the drug forms");
            Assert.Contains("us", RegionSettingsMenu.regions);
            Assert.Equal("Inhale", DrugForms.verbs["Inhaler"]);
            Assert.Contains("microgram", DrugForms.units);
            Assert.Equal("paracetamol", ATCCode.allATCCodes["N02BE01"]);
            Assert.True(ATCCode.generics.ContainsKey("R03AC02"));
            Assert.Equal("Instructions/Abbreviations/TWICE a day", LatinAbbrev.ReplaceAbbreviation("bd"));
        }

        [Fact]
        public void AProductIsSuggestedAppliedByTheServerAndDeletedWithAReason()
        {
            Products();
            var version = ProductDatabaseManager.allDatabases["au-database"];
            Do("call \"Main Menu\" EditProductDatabaseMenu.AddNewProduct");
            Do("type " + Product + "nameInput\" \"Naproxen 250 mg tablets\"");
            Do("type " + Product + "packSizeInput\" 50");
            Do("type " + Product + "ATCproductSearchForm/searchInput\" propionic");
            Do("click " + Product + "ATCproductSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/ATC Search Result Propionic acid derivatives\"");
            Do("type " + Product + "drugComponentPopulator/formPrefab(Clone)/genericComponentSearchForm/searchInput\" ibupro");
            Do("click " + Product + "drugComponentPopulator/formPrefab(Clone)/genericComponentSearchForm/resultsPopulator/searchResultColumnPrefab(Clone)/Generic Search Result ibuprofen\"");
            Do("type " + Product + "drugComponentPopulator/formPrefab(Clone)/strength\" 250");
            Do("click " + Product + "submitButton\"");
            WaitFor(() => Menu<ErrorMenu>().isOpen, "the server's refusal");
            Assert.Contains("Add suggestion failed! A reason is needed", Actions.Show());

            Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("type " + Product + "reasonInput\" \"Not in the database\"");
            Do("click " + Product + "submitButton\"");
            WaitFor(() => ProductDatabaseManager.allDatabases["au-database"] > version, "the raised version in the manifest");
            var added = PharmacyGlobals.productDatabase.AllProducts.Single(p => p.Value.productName == "Naproxen 250 mg tablets" && p.Key != "0").Value;
            lock (server.accounts)
            {
                var product = server.productDatabases["au"].Descendants("product").Single(p => p.Attribute("id").Value == added.id);
                Assert.Equal("M01AE", product.Element("ATCcode").Value);
                Assert.Equal("ibuprofen 250 mg", string.Join(" ", product.Descendants("detail").Elements().Select(e => e.Value)));
            }

            Assert.Contains("Menus/Product DB/Add suggestion received", Actions.Show());
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("type " + Product + "reasonInput\" \"\"");
            Do("click " + Product + "deleteButton\"");
            Assert.Contains("ErrorMessage/You must enter a reason", Actions.Show());
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("type " + Product + "reasonInput\" Duplicate");
            Do("click " + Product + "deleteButton\"");
            WaitFor(() => Actions.Show().Contains("Menus/Product DB/Delete suggestion received"), "the deletion");
            lock (server.accounts) Assert.DoesNotContain(server.productDatabases["au"].Descendants("product"), p => p.Attribute("id").Value == added.id);
            Do("click \"Main Menu/ErrorMenu/okButton\"");
            Do("click " + Product + "deleteButton\"");
            WaitFor(() => Actions.Show().Contains("Delete suggestion failed! No product has the id " + added.id), "the unknown id refused");
        }
    }
}
