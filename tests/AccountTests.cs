/*
 * Each test drives an account flow through the game's menus, using the commands a user's clicks
 * and typing produce, then waits for the menu or saved state it expects. The flows cover
 * registration, the EULA, email confirmation, first-time setup, login with and without remember
 * me, token login at the next start, guest access, password reset, logout, idle logout and the
 * new-build check. Checks read the game's side (open menus, Globals.authenticationInfo,
 * PlayerPrefs) and the server's recorded accounts, calls and emails, the latter under a lock on
 * server.accounts. Clearing server.calls before an action lets a later Called check see only what
 * followed.
 */
using System.Net.Http;
using EvleNor;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The account jobs, driven as a user drives the pharmacy game.
    public class AccountTests : GameTest
    {
        [Fact]
        public void RegisterAcceptTheEulaChangeAndConfirmTheEmailThenFirstTimeSetup()
        {
            // Matching six-character passwords pass the form's own checks, so unlike the next
            // test's cases this registration reaches the server and opens the EULA.
            Register(name + "@example.com", "secret1", "secret1");
            WaitFor(() => SimMainMenuSingleton.instance.EulaMenu.isOpen, "the EULA");
            Assert.Contains(server.eulaText, Actions.Show());
            Do("click \"Main Menu/EulaMenu/acceptButton\"");
            WaitFor(() => SimMainMenuSingleton.instance.EmailConfirmationMenu.isOpen, "email confirmation");
            // Acceptance must be saved in two places: the server must hold the EULA version in the
            // account's preferences, and PlayerPrefs must hold it on this machine.
            WaitFor(() => Account().preferences.TryGetValue("LatestAcceptedEula", out var v) && v == server.eulaVersion, "LatestAcceptedEula saved");
            Assert.Equal(server.eulaVersion, PlayerPrefs.GetString("LatestAcceptedEula"));

            // The new address typed into the confirmation menu replaces the account's email, and
            // the confirmation mail goes to that new address.
            Do("type \"Main Menu/EmailConfirmationMenu/emailInput\" new-" + name + "@example.com");
            Do("click \"Main Menu/EmailConfirmationMenu/updateAndSendButton\"");
            WaitFor(() => Account().email == "new-" + name + "@example.com", "the address changed");
            lock (server.accounts) Assert.Contains(server.emailsSent, m => m.StartsWith("new-" + name + "@example.com: confirm at"));
            // Calls are cleared so that the wait sees a poll made after the change; the menu still
            // being open half a second later shows that a poll alone does not move on before
            // confirmation.
            lock (server.accounts) server.calls.Clear();
            WaitFor(() => Called("check_email_confirmation"), "a poll");
            actions.Settle(0.5f);
            Assert.True(SimMainMenuSingleton.instance.EmailConfirmationMenu.isOpen);

            // Confirmation is a plain HTTP request to the server's confirm link for this account
            // id; the next poll then opens first-time setup: region, controls, then profile.
            new HttpClient().GetStringAsync(server.Url + "confirm_email?user=" + Account().id).Wait();
            WaitFor(() => Menu<RegionSettingsMenu>().isOpen, "first-time setup: region");
            Do("click \"Main Menu/PharmacyRegionSettingsMenu/saveButton\"");
            WaitFor(() => Menu<ControlSettingsMenu>().isOpen, "first-time setup: controls");
            Do("click \"Main Menu/ControlSettingsMenu/saveButton\"");
            WaitFor(() => Menu<PlayerProfileSettingsMenu>().isOpen, "first-time setup: profile");
            Do("click \"Main Menu/PlayerProfileSettingsMenu/saveButton\"");
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the tutorial question");
            // Declining the tutorial still ends first-time setup: the main menu opens and
            // FirstTimeSetupCompleted is saved as "1".
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\"");
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.Equal("1", Account().preferences["FirstTimeSetupCompleted"]);
        }

        [Fact]
        public void TheRegisterFormChecksAndAWrongPasswordFails()
        {
            var register = Menu<RegisterAccountMenu>();
            // Each case breaks one rule of the form: an invalid address, a four-character password
            // against the five-character minimum, and two different passwords; the form shows the
            // matching message and stays open.
            foreach (var (email, password, repeated, feedback) in new[] {
                ("not-an-email", "secret1", "secret1", "You must enter a valid email address."),
                (name + "@example.com", "abcd", "abcd", "Your password must be at least 5 characters."),
                (name + "@example.com", "secret1", "secret2", "Your two passwords do not match.") })
            {
                Register(email, password, repeated);
                Assert.Equal(feedback, register.feedbackText.text);
                Assert.True(register.isOpen);
                // The form is closed through its own openLastMenu method before the next case.
                Do("call \"Main Menu\" RegisterAccountMenu.openLastMenu");
            }
            // None of the three cases may reach the server: no account with this test's name may
            // exist afterwards.
            lock (server.accounts) Assert.DoesNotContain(server.accounts, a => a.username == name);

            Registered("secret1");
            // A wrong password shows the localisation key of the failure message, keeps the login
            // menu open and sets no authentication info.
            LogIn("wrong", false);
            WaitFor(() => SimMainMenuSingleton.instance.LoginMenu.errorText.text == "Menus/Login/Login Failure", "the login failure message");
            Assert.True(SimMainMenuSingleton.instance.LoginMenu.isOpen);
            Assert.Null(Globals.authenticationInfo);
        }

        [Fact]
        public void LogInWithAndWithoutRememberMe()
        {
            Registered("secret1");
            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.Equal(name, Globals.authenticationInfo.username);
            Assert.Equal(name, PlayerPrefs.GetString("user"));
            Assert.False(PlayerPrefs.HasKey("persistent_login_token"));

            Do("call Managers SessionManager.Logout true");
            WaitFor(() => SimMainMenuSingleton.instance.LoginMenu.isOpen, "the login menu");
            LogIn("secret1", true);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            Assert.Equal(39, PlayerPrefs.GetString("persistent_login_token").Length);
        }

        [Fact]
        public void AutoLoginAtTheNextStartWithTheSavedToken()
        {
            Registered("secret1");
            LogIn("secret1", true);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");

            // A second Start with the token saved logs in through the login_token call and reaches
            // the main menu with the login menu closed.
            Start();
            WaitFor(() => Globals.authenticationInfo != null && Menu<EvleNor.MainMenu>().isOpen, "the main menu after the token login");
            Assert.True(Called("login_token"));
            Assert.False(SimMainMenuSingleton.instance.LoginMenu.isOpen);
            Assert.Equal(name, Globals.authenticationInfo.username);
        }

        [Fact]
        public void GuestAccessReachesTheEulaAndDecliningQuits()
        {
            Do("click \"Main Menu/WebLoginMenu/guestLoginButton\"");
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the guest confirmation");
            Do("click \"Main Menu/ConfirmDialogBox/okButton\"");
            WaitFor(() => SimMainMenuSingleton.instance.EulaMenu.isOpen, "the EULA");
            Assert.StartsWith("guest-", Globals.authenticationInfo.username);
            Do("click \"Main Menu/EulaMenu/quitButton\"");
            Assert.True(Application.quitRequested);
        }

        [Fact]
        public void DecliningGuestAccessOpensTheFreeTrialRegistration()
        {
            Do("click \"Main Menu/WebLoginMenu/guestLoginButton\"");
            WaitFor(() => ConfirmDialogBox.instance.isOpen, "the guest confirmation");
            Do("click \"Main Menu/ConfirmDialogBox/cancelButton\"");
            WaitFor(() => Menu<RegisterAccountMenu>().isOpen, "the registration form");
            Assert.False(SimMainMenuSingleton.instance.LoginMenu.isOpen);
        }

        [Fact]
        public void ForgotPasswordSendsAResetEmail()
        {
            Registered("secret1");
            Do("click \"Main Menu/WebLoginMenu/forgotPasswordButton\"");
            WaitFor(() => Menu<ForgotPasswordMenu>().isOpen, "the forgot password menu");
            Do("type \"Main Menu/ForgotPasswordMenu/emailInput\" " + name + "@example.com");
            Do("click \"Main Menu/ForgotPasswordMenu/submitButton\"");
            WaitFor(() => Menu<ForgotPasswordMenu>().feedbackText.text.StartsWith("A password reset link has been sent"), "the server's answer");
            lock (server.accounts) Assert.Contains(name + "@example.com: password reset", server.emailsSent);
        }

        [Fact]
        public void LogOutFlushesTheSessionAndIdleLogsOut()
        {
            // The server's inactivity limit is lowered to 60 s so that the idle logout below comes
            // after a short simulated wait.
            server.maxInactivitySeconds = 60;
            Registered("secret1");
            LogIn("secret1", true);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            // Starting a session gives the logout something to record: record_session must come
            // before logout in the server's call list.
            Globals.sessionManager.StartSession(name); // as a scenario's start does
            lock (server.accounts) server.calls.Clear();
            Do("call Managers SessionManager.Logout true");
            WaitFor(() => SimMainMenuSingleton.instance.LoginMenu.isOpen && Called("logout"), "logout");
            lock (server.accounts) Assert.True(server.calls.IndexOf("record_session") >= 0 && server.calls.IndexOf("record_session") < server.calls.IndexOf("logout"));
            Assert.Null(Globals.authenticationInfo);
            Assert.False(PlayerPrefs.HasKey("persistent_login_token"));

            LogIn("secret1", false);
            WaitFor(() => Menu<EvleNor.MainMenu>().isOpen, "the main menu");
            // Idle time counts from the last key. Key A at about 740 s leaves 50.5 s of idleness
            // at the check, which is under 60 s. The next 15 s step brings it to 65.5 s, which
            // logs out.
            Input.PressKey(KeyCode.A);
            EngineLoop.Step(690f); // active, and past the keep-alive interval of the default 900 s
            WaitFor(() => Called("keep_alive"), "keep_alive");
            EngineLoop.Step(50f);
            Do("key A");
            EngineLoop.Step(50f);
            actions.Settle(0.5f);
            Assert.True(Menu<EvleNor.MainMenu>().isOpen);
            EngineLoop.Step(15f);
            WaitFor(() => SimMainMenuSingleton.instance.LoginMenu.isOpen, "the idle logout");
            Assert.Null(Globals.authenticationInfo);
        }

        [Fact]
        public void ANewerBuildOpensTheNewVersionMenu()
        {
            // A server build one above the game's own number opens the new version menu at start,
            // with the download link taken from the server.
            server.currentBuild = BuildInfo.buildNumber + 1;
            Start();
            WaitFor(() => Menu<NewVersionMenu>().isOpen, "the new version menu");
            Assert.Equal(server.Url + "download", Menu<NewVersionMenu>().currentVersionRequest.newVersionURL);
            Do("call \"Main Menu\" NewVersionMenu.GetNewVersion");
        }
    }
}
