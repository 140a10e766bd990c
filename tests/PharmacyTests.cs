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
    
        [Fact]
        public void ProvidedProductsAreJudgedByTheProvisionRulesOrTheDefaultScore()
        {
            Products();
            PharmacyPatientNPC npc = null;
            var rules = new System.Xml.XmlDocument();
            rules.LoadXml("<products>" +
                "<provided_product id='485' type='0' strength='500'><score modifier='10'>Paracetamol for the headache</score><dependencies/>" +
                "<instructions><text>2//qid//0//False//1//d</text><score modifier='5'>Right label</score></instructions>" +
                "<doseAdministration minDose='1' maxDose='2' route='0'><score modifier='3'>Right dose</score></doseAdministration></provided_product>" +
                "<provided_product id='R06' type='1' strength='0'><score modifier='4'>An antihistamine</score><dependencies/></provided_product></products>");
            void Patient()
            {
                npc = new GameObject("Patient").AddComponent<PharmacyPatientNPC>();
                foreach (System.Xml.XmlNode n in rules.SelectNodes("products/provided_product"))
                {
                    var rule = ScriptableObject.CreateInstance<ProductProvision>();
                    rule.LoadFromXml(n);
                    npc.productProvisionRules.Add(rule.id, rule);
                }
            }
            Patient();
            TakeableProduct Give(string id, string label, float dose)
            {
                var box = new GameObject("box " + id).AddComponent<PhysicalTakeableProduct>();
                box.CopyFrom(PharmacyGlobals.productDatabase.FindById(id));
                box.instructionsLabel = ScriptableObject.CreateInstance<InstructionsLabel>();
                box.instructionsLabel.LoadFromCodedText(label);
                box.administeringDose = dose;
                npc.productsProvided.Add(box);
                return box;
            }
            Give("485", "2//qid//0//False//1//d", 4);
            Give("494", "1//d//0//False//1//d", 0);
            Give("495", "1//d//0//False//1//d", 0);
            Give("487", "1//d//0//False//1//d", 0);
            npc.EvaluateProvidedProducts();
            var scores = Globals.scenario.scoreEvents.Values.Select(e => e.score.score + " " + e.score.rationale).ToList();
            Assert.Equal(new[] { "10 Paracetamol for the headache", "5 Right label", "-5 Dose Administration/Incorrect dose administered",
                "4 An antihistamine", "-5 ScoreCard/Dispensed same group", "-2 ScoreCard/Wrong product" }.OrderBy(x => x), scores.OrderBy(x => x));

            Globals.scenario.scoreEvents.Clear();
            Patient();
            Give("485", "1//bd//0//False//1//d", 2);
            npc.EvaluateProvidedProducts();
            Assert.Contains(Globals.scenario.scoreEvents.Values, e => e.score.score == 0 && e.score.rationale == "Incorrect usage instructions on label.");
            Assert.Contains(Globals.scenario.scoreEvents.Values, e => e.score.score == 3 && e.score.rationale == "Right dose");
        }
    }
}
