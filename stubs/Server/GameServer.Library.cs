// Stand-in game server: the scenario library (manifest, stream_scenario, ratings, scores).
// Its scenarios start from the data folder (data/scenarios.xml says the layout: one folder a scenario,
// as the game unzips it) and are kept in memory with what is uploaded later (GameServer.store).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Microsoft.AspNetCore.Http;

namespace Server
{
    // One version of a scenario: its files by path under the scenario's folder ("scenario.xml", "Images/a.png").
    public class ScenarioVersion
    {
        public int simvId;
        public bool moderated;
        public readonly Dictionary<string, byte[]> files;
        public readonly XmlDocument xml = new XmlDocument();

        public ScenarioVersion(Dictionary<string, byte[]> files)
        {
            this.files = files;
            using (var stream = new MemoryStream(files["scenario.xml"])) xml.Load(stream);
        }

        // A /scenario/meta value, or null when the scenario has none.
        public string Meta(string name) => xml.SelectSingleNode("/scenario/meta/" + name)?.InnerText;
        public float Version => float.TryParse(Meta("version"), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
        // The folder the game keeps it in: <name>_<language>_<region>.
        public string Folder => Meta("name") + "_" + Meta("language") + "_" + Meta("region");
    }

    // A scenario on the server: its versions and what only the server knows.
    public class StoredScenario
    {
        public int simsId, simulationId;
        public string owner = "";
        public bool free;
        public readonly List<ScenarioVersion> versions = new List<ScenarioVersion>();
        public readonly List<string> collaborators = new List<string>();
        public readonly Dictionary<string, int> ratings = new Dictionary<string, int>(); // by account id
        public ScenarioVersion Latest => versions[versions.Count - 1];

        public bool CanPlay(Account user) => free || (user != null && user.paid);
        public bool CanEdit(Account user) => user != null && (user.username == owner || collaborators.Contains(user.username));
    }

    // The scenarios the server holds, for every simulation.
    public class ScenarioStore
    {
        public readonly List<StoredScenario> scenarios = new List<StoredScenario>();
        int lastSimvId;

        public StoredScenario Add(int simulationId, string owner, bool free, Dictionary<string, byte[]> files)
        {
            var scenario = new StoredScenario { simsId = scenarios.Count + 1, simulationId = simulationId, owner = owner, free = free };
            scenarios.Add(scenario);
            AddVersion(scenario, files);
            return scenario;
        }

        public ScenarioVersion AddVersion(StoredScenario scenario, Dictionary<string, byte[]> files)
        {
            var version = new ScenarioVersion(files) { simvId = ++lastSimvId };
            scenario.versions.Add(version);
            return version;
        }

        public StoredScenario WithVersion(int simvId) => scenarios.Find(s => s.versions.Any(v => v.simvId == simvId));

        // The data folder's scenarios (data/scenarios.xml and a folder for each under data/scenarios/).
        public void Load(string dataFolder)
        {
            var index = new XmlDocument();
            index.Load(Path.Combine(dataFolder, "scenarios.xml"));
            foreach (XmlElement e in index.SelectNodes("/scenarios/scenario"))
            {
                var folder = Path.Combine(dataFolder, "scenarios", e.GetAttribute("folder"));
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .ToDictionary(f => Path.GetRelativePath(folder, f).Replace('\\', '/'), File.ReadAllBytes);
                var scenario = Add(int.Parse(e.GetAttribute("simulationID")), e.GetAttribute("owner"), e.GetAttribute("free") == "1", files);
                scenario.Latest.moderated = e.GetAttribute("moderated") == "1";
            }
        }

        // The version zipped as the game unzips it: its files under <name>_<language>_<region>/.
        public static byte[] Zip(ScenarioVersion version)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true, Encoding.UTF8))
                foreach (var (path, content) in version.files)
                    using (var entry = zip.CreateEntry(version.Folder + "/" + path).Open())
                        entry.Write(content);
            return stream.ToArray();
        }

        // The manifest of a simulation as the account sees it.
        public string Manifest(int simulationId, Account user)
        {
            var xml = new StringBuilder("<scenarios>");
            string A(string name, object value) => value == null ? "" : $" {name}=\"{SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture))}\"";
            foreach (var s in scenarios.Where(s => s.simulationId == simulationId))
            {
                var latest = s.Latest;
                var moderated = s.versions.LastOrDefault(v => v.moderated);
                xml.Append("<scenario" + A("name", latest.Meta("name")) + A("version", latest.Version.ToString("f2", CultureInfo.InvariantCulture))
                    + A("language", latest.Meta("language")) + A("region", latest.Meta("region"))
                    + A("rating", s.ratings.Count > 0 ? s.ratings.Values.Average() : 0) + A("ratingCount", s.ratings.Count)
                    + A("owner", s.owner) + A("authors", latest.Meta("authors") ?? "") + A("latest_simv_id", latest.simvId) + A("sims_id", s.simsId)
                    + A("latest_moderated_simv_id", moderated?.simvId.ToString() ?? "")
                    + A("canPlay", s.CanPlay(user) ? "1" : "0") + A("canEdit", s.CanEdit(user) ? "1" : "0")
                    + A("difficulty", latest.Meta("difficulty")) + A("role", latest.Meta("role")) + A("timeLimit", latest.Meta("timeLimit"))
                    + A("enforce_hand_hygiene", latest.Meta("enforce_hand_hygiene")) + A("dispensing_robot_enabled", latest.Meta("dispensing_robot_enabled"))
                    + A("busyness", latest.Meta("busyness")) + A("narrator_voice", latest.Meta("narrator_voice"))
                    + ">" + SecurityElement.Escape(latest.Meta("description") ?? "") + "</scenario>");
            }
            return xml.Append("</scenarios>").ToString();
        }
    }

    public partial class GameServer
    {
        // The scenarios, loaded at start from the data folder beside the server (copied to its output).
        public readonly ScenarioStore store = NewStore();

        static ScenarioStore NewStore()
        {
            var store = new ScenarioStore();
            store.Load(Path.Combine(AppContext.BaseDirectory, "data"));
            return store;
        }

        // The library's answer to a method, or null when the method is not the library's.
        IResult Library(HttpContext context, string method, Func<string, string> F, Account user)
        {
            int.TryParse(F("simulationID"), out var simulation);
            int.TryParse(F("simv_id") ?? context.Request.Query["simv_id"].ToString(), out var simvId);
            switch (method)
            {
                case "manifest":
                    if (simulation <= 0) return Message("Unknown simulation", 412);
                    return Results.Text(store.Manifest(simulation, user), "text/xml");
                case "stream_scenario":
                    var scenario = store.WithVersion(simvId);
                    if (scenario == null) return Message("Unknown scenario version", 404);
                    if (context.Request.Query["sim_id"] != scenario.simulationId.ToString()) return Message("Unknown simulation", 412);
                    if (!scenario.CanPlay(user) || user == null) return Message("Scenario unauthorised", 403);
                    return Results.Bytes(ScenarioStore.Zip(scenario.versions.Find(v => v.simvId == simvId)), "application/zip");
            }
            if (user == null) return null; // the server's "Not logged in"
            switch (method)
            {
                case "rating":
                    var rated = store.WithVersion(simvId);
                    if (rated == null || !int.TryParse(F("rating"), out var rating) || rating < 1 || rating > 5) return Message("Unknown scenario version or rating", 400);
                    rated.ratings[user.id] = rating;
                    return Message("Rating saved", 200);
                case "add_score":
                    scores.Add(new Dictionary<string, string>(new[] { "simulationID", "simv_id", "scenario_score", "time_taken" }.ToDictionary(k => k, k => F(k) ?? ""))
                        { ["user"] = user.id, ["created_dt"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") });
                    return Json(new { simc_simv_id = simvId, simc_created_dt = scores[^1]["created_dt"], simc_score = int.TryParse(F("scenario_score"), out var s) ? s : 0, simc_usr_id = int.Parse(user.id), simc_id = scores.Count });
                case "get_scores":
                    return Scores(simulation, F);
            }
            return null;
        }

        // The best scores of a scenario (by name, in the simulation), optionally of one version, a page at a time.
        IResult Scores(int simulation, Func<string, string> F)
        {
            var versions = store.scenarios.Where(s => s.simulationId == simulation).SelectMany(s => s.versions).Where(v => v.Meta("name") == F("scenario_name")).ToList();
            var all = scores.Select(score => (score, version: versions.Find(v => v.simvId.ToString() == score["simv_id"]))).Where(x => x.version != null).ToList();
            var filtered = all.Where(x => F("scenario_version") == null || x.version.Version.ToString("f2", CultureInfo.InvariantCulture) == F("scenario_version") || x.version.Meta("version") == F("scenario_version"))
                .OrderByDescending(x => int.TryParse(x.score["scenario_score"], out var points) ? points : 0).ToList();
            int perPage = int.TryParse(F("results_per_page"), out var n) && n > 0 ? n : 10, page = int.TryParse(F("results_page"), out var p) && p > 0 ? p : 1;
            var rows = filtered.Skip((page - 1) * perPage).Take(perPage).Select(x => new
            {
                continent = "", city = "", scenario_version = x.version.Meta("version"),
                pla_name = accounts.Find(a => a.id == x.score["user"])?.username ?? "", created_dt = x.score["created_dt"], simc_score = x.score["scenario_score"],
            });
            // "scores" last: the game reads the array from it to the end.
            return Json(new { total_rows = all.Count.ToString(), total_filtered_rows = filtered.Count.ToString(), scenario_name = F("scenario_name"), results_per_page = perPage.ToString(), scores = rows.ToArray() });
        }
    }
}
