// Stand-in game server: authoring (uploads, collaborators, moderation). An upload is kept in the
// library's store (GameServer.Library.cs) as a new scenario or a new version of one, so the manifest
// lists it; collaborators may edit a scenario as its owner does; those who may edit a scenario set
// its versions' moderation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class GameServer
    {
        // The collaborators added: ssed_id -> (scenario, account).
        readonly Dictionary<int, (StoredScenario scenario, Account account)> collaborations = new Dictionary<int, (StoredScenario, Account)>();
        int lastSsedId;

        // The authoring answer to a method, or null when the method is not an authoring one.
        IResult Authoring(HttpContext context, string method, Func<string, string> F, Account user)
        {
            if (!new[] { "upload_new_scenario", "update_scenario", "add_collaborator", "get_collaborators", "delete_collaborator", "set_scenario_version_moderated" }.Contains(method))
                return null;
            if (user == null) return Message("Not logged in", 403);
            int.TryParse(F("simulation_version_id") ?? F("scenario_version_id") ?? F("from_version_id"), out var simvId);
            var scenario = store.WithVersion(simvId);
            switch (method)
            {
                case "upload_new_scenario":
                case "update_scenario":
                    if (user.guest) return Message("Guests can't upload scenarios", 403);
                    var file = context.Request.Form.Files["scenario_file"];
                    if (file == null) return Message("No scenario file was sent", 400);
                    var files = Unzip(file);
                    if (files == null) return Message("The scenario file holds no scenario.xml", 400);
                    if (method == "upload_new_scenario")
                    {
                        if (!int.TryParse(F("simulationID"), out var simulation)) return Message("Unknown simulation", 412);
                        scenario = store.Add(simulation, user.username, false, Numbered(files, 1));
                    }
                    else
                    {
                        if (scenario == null) return Message("Unknown scenario version", 400);
                        if (!scenario.CanEdit(user)) return Message("You may not edit this scenario", 403);
                        store.AddVersion(scenario, Numbered(files, scenario.versions.Count + 1));
                    }
                    return Json(new { message = "Scenario uploaded", scenario_version_id = scenario.Latest.simvId.ToString(), scenario_id = scenario.simsId.ToString() });
                case "add_collaborator":
                    if (scenario == null) return Message("Unknown scenario version", 400);
                    if (!scenario.CanEdit(user)) return Message("You may not edit this scenario", 403);
                    var name = F("username_or_email") ?? "";
                    var added = accounts.Find(a => a.username == name || a.email == name);
                    if (added == null) return Message("No account has that username or email address", 400);
                    if (added.username == scenario.owner || scenario.collaborators.Contains(added.username)) return Message("That account can already edit this scenario", 400);
                    scenario.collaborators.Add(added.username);
                    collaborations[++lastSsedId] = (scenario, added);
                    return Message("Collaborator added", 200);
                case "get_collaborators":
                    if (scenario == null) return Message("Unknown scenario version", 400);
                    var items = collaborations.Where(c => c.Value.scenario == scenario).Select(c => new
                        { ssed_id = c.Key.ToString(), usr_id = c.Value.account.id, usr_name_user = c.Value.account.username, usr_email = c.Value.account.email });
                    return Json(new { collaboratorItems = items.ToArray() });
                case "delete_collaborator":
                    if (!int.TryParse(F("ssed_id"), out var ssedId) || !collaborations.TryGetValue(ssedId, out var collaboration)) return Message("Unknown collaborator", 400);
                    if (!collaboration.scenario.CanEdit(user)) return Message("You may not edit this scenario", 403);
                    collaboration.scenario.collaborators.Remove(collaboration.account.username);
                    collaborations.Remove(ssedId);
                    return Message("Collaborator removed", 200);
                case "set_scenario_version_moderated":
                    if (scenario == null) return Message("Unknown scenario version", 400);
                    if (user.guest || !scenario.CanEdit(user)) return Message("You may not moderate this scenario", 403);
                    if (string.IsNullOrWhiteSpace(F("reason"))) return Message("A reason is needed", 400);
                    scenario.versions.Find(v => v.simvId == simvId).moderated = F("moderated") == "True";
                    return Message("Moderation saved", 200);
            }
            return null;
        }

        // The uploaded zip's files by path under the scenario's folder (the zip holds the folder itself).
        static Dictionary<string, byte[]> Unzip(IFormFile file)
        {
            using var zip = new ZipArchive(file.OpenReadStream(), ZipArchiveMode.Read);
            var entries = zip.Entries.Where(e => e.Name != "").ToList();
            var xml = entries.Find(e => e.Name == "scenario.xml" && e.FullName.Count(ch => ch == '/') <= 1);
            if (xml == null) return null;
            var root = xml.FullName.Substring(0, xml.FullName.Length - "scenario.xml".Length);
            var files = new Dictionary<string, byte[]>();
            foreach (var e in entries.Where(e => e.FullName.StartsWith(root)))
            {
                using var content = e.Open();
                var bytes = new MemoryStream();
                content.CopyTo(bytes);
                files[e.FullName.Substring(root.Length)] = bytes.ToArray();
            }
            return files;
        }

        // The scenario.xml of a version carries its version number, as the manifest gives it.
        static Dictionary<string, byte[]> Numbered(Dictionary<string, byte[]> files, int version)
        {
            var xml = new XmlDocument();
            using (var stream = new MemoryStream(files["scenario.xml"])) xml.Load(stream);
            var node = xml.SelectSingleNode("/scenario/meta/version");
            if (node != null) node.InnerText = version.ToString("f2", CultureInfo.InvariantCulture);
            var output = new MemoryStream();
            xml.Save(output);
            files["scenario.xml"] = output.ToArray();
            return files;
        }
    }
}
