// Stand-in game server: the exams, by access code, from the plain data file data/exams.xml (each exam's
// times, attempts, time limit in seconds and its scenarios by sims_id, in order).
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class GameServer
    {
        public readonly XDocument exams = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "data", "exams.xml"));

        // The exams' answer to a method, or null when the method is not an exam one.
        IResult Exams(HttpContext context, string method, Func<string, string> F, Account user)
        {
            if (method != "get_exam_details") return null;
            if (user == null) return Message("Not logged in", 403);
            var exam = exams.Root.Elements("exam").FirstOrDefault(e => (string)e.Attribute("access_code") == F("access_code"));
            if (exam == null) return Message("Access code not recognised", 412);
            // The details travel as JSON inside the answer's "response" field.
            var details = new
            {
                start_time = (string)exam.Attribute("start_time"), end_time = (string)exam.Attribute("end_time"),
                num_attempts = (int)exam.Attribute("num_attempts"), time_limit = (int)exam.Attribute("time_limit"),
                scenario_list = exam.Elements("scenario").Select(s => (int)s.Attribute("sims_id")).ToArray(),
            };
            return Json(new { message = "Exam found", response = JsonSerializer.Serialize(details) });
        }
    }
}
