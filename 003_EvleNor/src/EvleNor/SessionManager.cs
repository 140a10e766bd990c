using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvleNor
{
    /// <summary>
    /// Contains the logic and data for session monitoring and storage, and storage of player settings to and from the
    /// webserver.
    /// </summary>
    public class SessionManager : MonoBehaviour
    {
        /// <summary>
        /// The session data for the current session.
        /// </summary>
        public SessionLog sessionLog;
        /// <summary>
        /// The session data of all uncommitted outstanding sessions.
        /// </summary>
        public LogStore logStore;
        /// <summary>
        /// The scores for scenarios played this session
        /// </summary>
        public List<ScenarioScore> scenarioScores;

        /// <summary>
        /// The username of the current user
        /// </summary>
        [System.NonSerialized, CanBeNull]
        public string username = "";
        /// <summary>
        /// The newest upload request; SubmitOutstandingLogs waits on it before starting the next
        /// one.
        /// </summary>
        public RecordSessionRequest currentRecordSessionRequest;

        /// <summary>
        /// The settings previously stored to or loaded from the webserver for an account.
        /// </summary>
        public Dictionary<string, string> playerPreferences;

        public bool isFreeTrial;

        private bool logoutActive;

        private void Awake()
        {
            playerPreferences = new Dictionary<string, string>();
        }

        // Use this for initialization
        private void Start()
        {
            logStore = new LogStore();
            scenarioScores = new List<ScenarioScore>();
        }

        [UsedImplicitly]
        public void Logout(bool clearStoredCredentials)
        {
            // Guards against a second logout while the coroutine is still running; it is cleared
            // only near the end of LogoutCoroutine.
            if (logoutActive)
            {
                return;
            }

            logoutActive = true;

            LogAction("logout", username);
            StartCoroutine(LogoutCoroutine(clearStoredCredentials));
        }

        /// <summary>
        /// Order matters: logs are submitted before credentials and username are cleared, since the
        /// upload only runs while a username is set.
        /// </summary>
        private IEnumerator LogoutCoroutine(bool clearStoredCredentials)
        {
            EndSession();

            var timeStarted = Time.time;
            // Waits at most about 3 seconds for the session upload, then logs out anyway.
            while (!RecordSessionRequest.isFinished && Time.time - timeStarted < 3)
            {
                yield return new WaitForSeconds(0.1f);
            }

            // tell the webserver that the user has logged out
            WebserverManager.RunWebRequest(new LogoutRequest(Globals.webserverManager.ApiCallBaseUrl));

            // Clearing the username makes preference lookups fall back to local PlayerPrefs.
            username = "";
            Globals.authenticationInfo = null;

            if (clearStoredCredentials)
            {
                PlayerPrefs.DeleteKey("user");
                PlayerPrefs.DeleteKey("persistent_login_token");

                Globals.MenuGameObject.GetComponent<RegisterAccountMenu>().ClearUserDetails();
            }

            if (Globals.scenario != null)
            {
                Globals.scenario.UnloadScenario();
            }

            // Scene index 0 is loaded unless the loading scene is already active.
            if (SceneManager.GetActiveScene().name != "Pharmacy Loading Scene")
                SceneManager.LoadScene(0);

            logoutActive = false;

            Menu.closeAllMenus();
            Menu.EnableTopBanner(false);
            Menu.EnableSimpleModeButtons(false);

            SimMainMenuSingleton.instance.LoginMenu.open(true);
        }


        /// <summary>
        /// Begin a new session for the defined username.
        /// </summary>
        public void StartSession(string newUsername)
        {
            username = newUsername;
            // Scores start empty for each new session.
            scenarioScores = new List<ScenarioScore>();

            // add previously unsubmitted logs to the store
            logStore.LoadSessionLogs();

            // A started but uncompleted log from the previous user is finalised and queued so
            // BeginSession does not overwrite it.
            if (sessionLog.started && !sessionLog.completed)
            {
                // save log from previous session being inappropriately overwritten after the log is submitted i.e. if no player
                // data is provided by the server
                sessionLog.FinaliseLog();
                logStore.sessionLogs.Add(sessionLog);
            }

            sessionLog.BeginSession();

            // With no username nothing can be uploaded, so submission is skipped.
            if (!string.IsNullOrEmpty(username))
            {
                StartCoroutine(SubmitOutstandingLogs());
            }

            Globals.scenarioManager.GetManifest();
        }

        public void LoadPreferences()
        {
            Globals.MenuGameObject.GetComponent<AccessibilitySettingsMenu>().LoadPreferences();
            Globals.MenuGameObject.GetComponent<AudioSettingsMenu>().LoadPreferences();
            Globals.MenuGameObject.GetComponent<ControlSettingsMenu>().LoadPreferences();
            Globals.MenuGameObject.GetComponent<PlayerProfileSettingsMenu>().LoadPreferences();
            Globals.MenuGameObject.GetComponent<RegionSettingsMenu>().LoadPreferences();
            Globals.MenuGameObject.GetComponent<VirtualRealitySettingsMenu>().LoadPreferences();
            Globals.MenuGameObject.GetComponent<GraphicsSettingsMenu>().LoadPreferences();
            Globals.MenuGameObject.GetComponent<GraphicsQualitySettingsMenu>().LoadPreferences();
        }

        /// <summary>
        /// End the session and upload all profiles sessions not yet submitted to the server.
        /// </summary>
        public void EndSession()
        {
            // Finalises the current log only once; a completed log is never queued twice.
            if (sessionLog.started && !sessionLog.completed)
            {
                sessionLog.FinaliseLog();
                logStore.sessionLogs.Add(sessionLog);
            }

            StartCoroutine(SubmitOutstandingLogs());
        }

        /// <summary>
        /// Log an action to the current session.
        /// </summary>
        /// <param name="action">An identifier for the action being logged.</param>
        /// <param name="value">A value associated with that action.</param>
        public void LogAction(string action, string value)
        {
            // Actions outside a running session are dropped silently.
            if (sessionLog.started && !sessionLog.completed)
            {
                sessionLog.LogAction(action, value);
            }
        }

        /// <summary>
        /// Tell the webserver to store this setting against a username.
        /// The setting is also saved to the local device.
        /// </summary>
        public SavePreferenceRequest SavePreference(string name, string value)
        {
            // Written to memory, the device and the server, so the value survives offline and on
            // other devices.
            playerPreferences[name] = value;

            PlayerPrefs.SetString(name, value);
            PlayerPrefs.Save();

            return Globals.webserverManager.SavePreference(name, value);
        }

        public string GetPreference(string name)
        {
            // A logged-in user reads only the server-backed dictionary; otherwise only local
            // PlayerPrefs are read. Returns null when the name is missing.
            if(!string.IsNullOrEmpty(username))
            {
                if (playerPreferences != null && playerPreferences.ContainsKey(name))
                {
                    return playerPreferences[name];
                }
            }
            else
            {
                if(PlayerPrefs.HasKey(name))
                {
                    return PlayerPrefs.GetString(name);
                }
            }

            return null;
        }

        public bool HasPreference(string name)
        {
            // Returns false if playerPreferences is null, even when PlayerPrefs has the key.
            if (playerPreferences != null)
            {
                if (!string.IsNullOrEmpty(username))
                {
                    if (playerPreferences.ContainsKey(name))
                    {
                        return true;
                    }
                }
                else
                {
                    if (PlayerPrefs.HasKey(name))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Go through stored session logs and tell the web server about them.
        /// </summary>
        /// <returns></returns>
        public IEnumerator SubmitOutstandingLogs()
        {
            // wipe old out-of-date logs
            logStore.CleanLogs();

            // there's nothing we can do with these to give anyone's progress further context if we don't know who is playing
            if (!string.IsNullOrEmpty(username))
            {
                foreach (var sl in logStore.sessionLogs)
                {
                    var timeSinceSessionRequestStarted = 0f;
                    // Sends one request at a time, waiting up to about 6 seconds in 0.5 s steps
                    // for the previous one before sending anyway.
                    while (currentRecordSessionRequest != null && currentRecordSessionRequest.status == 0)
                    {
                        // don't wait forever
                        if (timeSinceSessionRequestStarted > 6f)
                            break; // while loop

                        // every half second check if we can record the next outstanding record session request
                        timeSinceSessionRequestStarted += 0.5f;
                        yield return new WaitForSeconds(.5f);
                    }

                    // Logs the server already has are skipped, but still wait their turn above.
                    if (!sl.serverReceived)
                    {
                        currentRecordSessionRequest = RecordSessionRequest.Create(
                          Globals.webserverManager.ApiCallBaseUrl, sl);
                        WebserverManager.RunWebRequest(currentRecordSessionRequest);
                    }
                }
            }

            yield return null;
        }

        private bool WantsToQuit()
        {
            // Quit is refused only while a user is logged in and logs are queued; the submit runs
            // and the quit must be requested again.
            if (!string.IsNullOrEmpty(username) && logStore.sessionLogs != null && logStore.sessionLogs.Count > 0)
            {
                if (sessionLog.started && !sessionLog.completed)
                {
                    sessionLog.FinaliseLog();
                    logStore.sessionLogs.Add(sessionLog);
                }

                // Prevent quit until session has been submitted
                StartCoroutine(SubmitOutstandingLogs());
                return false;
            }
            return true;
        }
    }
}
