using System;
using System.IO;
using System.Linq;
using EvleNor;
using Host;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // A game's jobs, driven as a user drives the game through host's typed actions, against the
    // stand-in server on loopback. Each test starts the game afresh with its own data folder.
    public abstract class GameTest : IDisposable
    {
        protected static readonly GameServer server = Scenes.StartServer();
        protected readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly Actions actions = new Actions();
        protected readonly string name = "user" + Guid.NewGuid().ToString("N")[..8];

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("SIM_DATA_DIR", data);
            server.currentBuild = BuildInfo.buildNumber;
            server.maxInactivitySeconds = 900;
            Start();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(data, true); } catch (IOException) { } // a download may still be writing
        }

        // A start of the game, as `dotnet run --project host -- pharmacy` does.
        protected void Start(string game = "pharmacy")
        {
            EngineLoop.Reset();
            Scenes.Load(game);
            actions.Settle(0.5f);
        }

        protected static T Menu<T>() where T : Menu => Globals.MenuGameObject.GetComponent<T>();
        protected void Do(string line) => actions.Run(line);
        protected static void WaitFor(Func<bool> condition, string what) => Assert.True(EngineLoop.RunUntil(condition, 10), "waited for " + what);

        protected Account Account() { lock (server.accounts) return server.accounts.Single(a => a.username == name); }
        protected static bool Called(string method) { lock (server.accounts) return server.calls.Contains(method); }

        // An account that has already been through the EULA, email confirmation and first-time setup.
        protected Account Registered(string password)
        {
            var account = new Account { username = name, email = name + "@example.com", password = password, confirmedEmail = true };
            account.preferences["LatestAcceptedEula"] = server.eulaVersion;
            account.preferences["FirstTimeSetupCompleted"] = "1";
            lock (server.accounts)
            {
                account.id = (server.accounts.Count + 1).ToString();
                server.accounts.Add(account);
            }
            return account;
        }

        protected void Register(string email, string password, string repeated)
        {
            Do("click \"Main Menu/WebLoginMenu/registerButton\"");
            foreach (var (field, value) in new[] { ("Username", name), ("Email", email), ("FirstName", "Ada"), ("LastName", "Lovelace"), ("Password", password), ("Repassword", repeated) })
                Do($"call \"Main Menu\" RegisterAccountMenu.Set{field} {value}");
            Do("call \"Main Menu\" RegisterAccountMenu.RegisterAccount");
        }

        protected void LogIn(string password, bool remember)
        {
            Do("type \"Main Menu/WebLoginMenu/usernameInput\" " + name);
            Do("type \"Main Menu/WebLoginMenu/passwordInput\" " + password);
            Do("toggle \"Main Menu/WebLoginMenu/rememberMeToggle\" " + (remember ? "on" : "off"));
            Do("click \"Main Menu/WebLoginMenu/loginButton\"");
        }

        // A set-up account logged in, at the main menu.
        protected Account LoggedIn()
        {
            var account = Registered("secret1");
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            return account;
        }
    }
}
