// Stand-in game server: the pharmacy product databases and drug forms. They start from the plain
// data files in data/products/ (<region>-database.xml, forms.xml); suggested additions, updates and
// deletions are applied in memory, each raising its database's version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class GameServer
    {
        static readonly string productsFolder = Path.Combine(AppContext.BaseDirectory, "data", "products");
        // The databases by region ("au", "us"), each with its version on the root.
        public readonly Dictionary<string, XDocument> productDatabases = Directory.GetFiles(productsFolder, "*-database.xml")
            .ToDictionary(f => Path.GetFileName(f).Replace("-database.xml", ""), f => XDocument.Load(f));
        public readonly XDocument drugForms = XDocument.Load(Path.Combine(productsFolder, "forms.xml"));

        static IResult Errors(int status, params string[] errors) => Json(new { errors }, status);

        // The products' answer to a method, or null when the method is not a product one.
        IResult Products(HttpContext context, string method, Func<string, string> F, Account user)
        {
            if (!method.StartsWith("products/")) return null;
            if (user == null) return Message("Not logged in", 403);
            var region = method.StartsWith("products/database/") ? method.Substring("products/database/".Length) : F("region");
            var form = context.Request.HasFormContentType ? context.Request.Form : FormCollection.Empty;
            switch (method)
            {
                case "products/manifest":
                    return Results.Text(new XElement("databases", productDatabases.Select(d => new XElement("database",
                        new XAttribute("databaseName", d.Key + "-database"), new XAttribute("version", d.Value.Root.Attribute("version").Value), new XAttribute("region", d.Key)))).ToString(), "text/xml");
                case "products/forms_version":
                    return Json(new { version = drugForms.Root.Attribute("version").Value });
                case "products/forms":
                    return Results.Text(drugForms.ToString(), "text/xml");
                case "products/new_product":
                case "products/product_update":
                case "products/delete_product":
                    if (string.IsNullOrWhiteSpace(F("reason"))) return Errors(406, "A reason is needed");
                    var existing = productDatabases.Values.SelectMany(d => d.Root.Element("products").Elements("product")).FirstOrDefault(p => method != "products/new_product" && p.Attribute("id").Value == F("id"));
                    if (method != "products/new_product" && existing == null) return Errors(412, "No product has the id " + F("id"));
                    if (method == "products/delete_product")
                    {
                        var database = existing.Document;
                        existing.Remove();
                        RaiseVersion(database);
                        return Results.Text(F("id"));
                    }
                    if (region == null || !productDatabases.ContainsKey(region)) return Errors(412, "No product database for the region " + region);
                    var invalid = ProductErrors(F, form);
                    if (invalid.Length > 0) return Errors(406, invalid);
                    var id = existing?.Attribute("id").Value ?? (productDatabases.Values.SelectMany(d => d.Root.Element("products").Elements("product")).Max(p => (int?)int.Parse(p.Attribute("id").Value)) + 1 ?? 1).ToString();
                    existing?.Remove();
                    productDatabases[region].Root.Element("products").Add(Product(id, F, form));
                    RaiseVersion(productDatabases[region]);
                    return Results.Text(id, statusCode: existing == null ? 201 : 200);
            }
            if (!method.StartsWith("products/database/")) return null;
            return productDatabases.TryGetValue(region, out var requested) ? Results.Text(requested.ToString(), "text/xml") : Errors(412, "No product database for the region " + region);
        }

        static void RaiseVersion(XDocument database)
        {
            var version = database.Root.Attribute("version");
            version.Value = (float.Parse(version.Value, System.Globalization.CultureInfo.InvariantCulture) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        string[] ProductErrors(Func<string, string> F, IFormCollection form)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(F("name"))) errors.Add("A product needs a name");
            if (!int.TryParse(F("shelf"), out var shelf) || shelf < 0) errors.Add("The shelf must be a number from 0");
            if (!drugForms.Root.Elements("form").Any(f => f.Attribute("name").Value == F("form"))) errors.Add("Unknown form " + F("form"));
            if (form["generic[]"].Count == 0 || form["generic[]"].Any(string.IsNullOrWhiteSpace)) errors.Add("Each component needs a generic name");
            return errors.ToArray();
        }

        // A database product from a suggestion's fields, as the game's database XML holds it.
        static XElement Product(string id, Func<string, string> F, IFormCollection form) =>
            new XElement("product", new XAttribute("id", id),
                new XElement("shelf", F("shelf")), new XElement("ATCcode", F("atc") ?? ""), new XElement("pack_size", F("pack_size") ?? ""),
                new XElement("name", F("name")), new XElement("form", F("form")), new XElement("default_score", F("default_score") ?? "0"),
                new XElement("canAdminister", F("canAdminister") ?? "0"),
                new XElement("details", form["generic[]"].Select((g, i) => new XElement("detail", new XElement("generic", g),
                    new XElement("strength", form["strength[]"].ElementAtOrDefault(i) ?? ""), new XElement("units", form["units[]"].ElementAtOrDefault(i) ?? "")))));
    }
}
