// Stand-in for the game's web server: answers the API methods the game calls under <url>/api/,
// keeping accounts, sessions, preferences, scores and scenarios in memory. Licence redemption
// always refuses. Listens on 127.0.0.1 only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public class Account
    {
        public string id, username, email, firstName, lastName, password;
        public bool confirmedEmail, guest;
        public bool paid { get; private set; }

        // A paid account: only a test's own call makes one; no request, setting or start does.
        public void SetPaidForTest() => paid = true;
        public readonly ConcurrentDictionary<string, string> preferences = new ConcurrentDictionary<string, string>();
    }

    public partial class GameServer
    {
        public const string SessionCookie = "ci_session_sg", TokenCookie = "sg_persistent_login";
        public int currentBuild = 394, maxInactivitySeconds = 900;
        public string eulaVersion = "1", eulaText = "End-user licence agreement: use this training software for training only.";
        public readonly List<Account> accounts = new List<Account>();
        public readonly List<string> emailsSent = new List<string>(), calls = new List<string>();
        public readonly List<Dictionary<string, string>> scores = new List<Dictionary<string, string>>();
        readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>(), tokens = new Dictionary<string, Account>();
        WebApplication app;
        public string Url { get; private set; }

        public static async Task Main(string[] args)
        {
            var server = new GameServer();
            if (args.Length > 1) server.currentBuild = int.Parse(args[1]); // a newer build than the game's announces an update
            var url = server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Stand-in game server on " + url);
            await server.app.WaitForShutdownAsync();
        }

        static string NewId(int length) => Convert.ToHexString(RandomNumberGenerator.GetBytes(length)).ToLowerInvariant()[..length];

        // Starts on the given loopback port (0: a free one) and returns the base URL, e.g. http://127.0.0.1:5123/
        public string Start(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            app = builder.Build();
            app.Map("/api/{**method}", (Func<HttpContext, string, Task<IResult>>)Handle);
            app.MapGet("/confirm_email", (string user) => { lock (accounts) { var a = accounts.Find(x => x.id == user); if (a == null) return Results.NotFound(); a.confirmedEmail = true; } return Results.Text("Email confirmed"); });
            app.StartAsync().Wait();
            Url = app.Urls.First().TrimEnd('/') + "/";
            return Url;
        }

        public void Stop() => app?.StopAsync().Wait();

        static IResult Json(object o, int status = 200) => Results.Json(o, statusCode: status, options: new JsonSerializerOptions { IncludeFields = true });
        static IResult Message(string message, int status) => Json(new { message }, status);

        async Task<IResult> Handle(HttpContext context, string method)
        {
            var f = new Dictionary<string, string>();
            if (context.Request.HasFormContentType)
                foreach (var kv in await context.Request.ReadFormAsync()) f[kv.Key] = kv.Value.ToString();
            string F(string key) => f.TryGetValue(key, out var v) ? v : null;
            lock (accounts)
            {
                calls.Add(method);
                sessions.TryGetValue(context.Request.Cookies[SessionCookie] ?? "", out var user);
                bool badSimulation = f.ContainsKey("simulationID") && !(int.TryParse(F("simulationID"), out var sim) && sim > 0);
                if (badSimulation) return Message("Unknown simulation", 412);
                switch (method)
                {
                    case "register_player":
                        if (string.IsNullOrEmpty(F("player_name")) || string.IsNullOrEmpty(F("password")) || string.IsNullOrEmpty(F("email")))
                            return Message("Username, email and password are needed", 412);
                        if (accounts.Any(a => a.username == F("player_name"))) return Message("That username is taken", 412);
                        if (accounts.Any(a => a.email == F("email"))) return Message("That email address is already registered", 412);
                        var account = new Account { id = (accounts.Count + 1).ToString(), username = F("player_name"), email = F("email"), firstName = F("first_name"), lastName = F("last_name"), password = F("password") };
                        accounts.Add(account);
                        SendConfirmation(account);
                        return LoggedIn(context, account, false, 201);
                    case "register_guest":
                        var guest = new Account { id = (accounts.Count + 1).ToString(), username = "guest-" + NewId(8), guest = true, confirmedEmail = true };
                        accounts.Add(guest);
                        return LoggedIn(context, guest, false, 201);
                    case "player_login":
                        if (string.IsNullOrEmpty(F("player_name")) || string.IsNullOrEmpty(F("password"))) return Message("Username and password are needed", 401);
                        var found = accounts.Find(a => (a.username == F("player_name") || a.email == F("player_name")) && a.password == F("password"));
                        return found == null ? Message("Wrong username or password", 403) : LoggedIn(context, found, F("persistent") == "true", 200);
                    case "login_token":
                        return tokens.TryGetValue(F("persistent_login_token") ?? "", out var owner) ? LoggedIn(context, owner, true, 200) : Message("Unknown login token", 403);
                    case "iforgot":
                        if (!accounts.Any(a => a.email == F("email"))) return Results.Text("\"No account has that email address\"", statusCode: 400);
                        Mail(F("email") + ": password reset");
                        return Results.Text("\"A password reset link has been sent to " + F("email") + "\"");
                    case "keep_alive":
                        return Json(new { max_inactivity_seconds = maxInactivitySeconds });
                    case "current_version":
                        return Json(new { currentBuild = currentBuild.ToString(), url = Url + "download" });
                    case "redeem_license_key":
                    case "license_redemption":
                        return Message("This licence could not be validated", 403);
                }
                // The content: scenarios (GameServer.Library.cs), authoring (GameServer.Authoring.cs), products (GameServer.Products.cs).
                var answer = Library(context, method, F, user) ?? Authoring(context, method, F, user) ?? Products(context, method, F, user) ?? Exams(context, method, F, user);
                if (answer != null) return answer;
                if (user == null) return Message("Not logged in", 403);
                switch (method)
                {
                    case "logout":
                        sessions.Remove(context.Request.Cookies[SessionCookie]);
                        return Message("Logged out", 200);
                    case "save_preference":
                        user.preferences[F("name") ?? ""] = F("value") ?? "";
                        return Message("Preference saved", 200);
                    case "check_eula":
                        return Json(new { latest = eulaVersion, eula_content = eulaText });
                    case "check_email_confirmation":
                        return Json(new { email_confirmed = user.confirmedEmail, email_bouncy = false });
                    case "send_confirmation_email":
                        SendConfirmation(user);
                        return Message("Confirmation email sent", 200);
                    case "update_email_and_resend_confirmation":
                        var email = F("new_email") ?? "";
                        if (!email.Contains('@') || accounts.Any(a => a != user && a.email == email))
                            return Json(new { successful = false, email_changed = false, message = "That email address can't be used" });
                        user.email = email;
                        user.confirmedEmail = false;
                        SendConfirmation(user);
                        return Json(new { successful = true, email_changed = true, message = "" });
                    case "record_session":
                        return Message("Session recorded", 200);
                    case "website_login":
                        return Json(new { message = "", token = NewId(32) });
                }
                return Message("Unknown method " + method, 404);
            }
        }

        void SendConfirmation(Account account) => Mail($"{account.email}: confirm at {Url}confirm_email?user={account.id}");

        // The mail the server sends, also written out, so that a user of the host can follow its link.
        void Mail(string mail)
        {
            emailsSent.Add(mail);
            Console.WriteLine("Email to " + mail);
        }

        IResult LoggedIn(HttpContext context, Account account, bool persistent, int status)
        {
            var session = NewId(32);
            sessions[session] = account;
            context.Response.Cookies.Append(SessionCookie, session, new CookieOptions { Path = "/" });
            if (persistent)
            {
                var token = NewId(39);
                tokens[token] = account;
                context.Response.Cookies.Append(TokenCookie, token, new CookieOptions { Path = "/" });
            }
            var preferences = account.preferences.Select(p => new { simp_name = p.Key, plap_value = p.Value }).ToArray();
            return Json(new { session_id = session, player_id = account.id, preferences, username = account.username, email_address = account.email, confirmed_email = account.confirmedEmail, formsVersion = 0, is_free_trial = !account.paid }, status);
        }
    }
}
