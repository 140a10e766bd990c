/*
 * Holds scene-wide static references to managers and UI objects, and runs the login flow at
 * startup. Awake stores the instance and finds objects by name, mostly components on the Managers
 * object, and logs each one that is missing. Start then calls InitGame, which either logs in with
 * a saved token or opens the login menu. A successful login goes through OnInitialAuthenticate: it
 * stores the session via OnAuthenticate, then checks the EULA, then the e-mail confirmation, then
 * opens either first-time setup or the main menu. Scripts such as Footsteps and GroundSurface read
 * these statics in Start, so they rely on this Awake having run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DefaultNamespace;
using HighlightingSystem;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;

namespace EvleNor
{
    public class Globals : MonoBehaviour
    {
        public static GameObject managersGameObject = null;
        public static ContextMenu contextMenu = null;
        public static SfxManager sfxManager = null;
        protected IAPManager iapManager;
        public static ChatHUD chat;
        public static Fader fader;
        public static RoundRobinManager roundRobinManager;
        public static WeaponManager weaponManager;

        public static ExamManager examManager;

        public static AudioSourceRoundRobin audioSourceRoundRobin;

        public static HighlightingRenderer highlightRenderer;

        public static Dictionary<string, RegionBasedCanvasMenu> regionBasedCanvasMenus = new Dictionary<string, RegionBasedCanvasMenu>();

        public static Globals instance;

        public static TextController gameText;
        public static TextController objectText;
        public static SpawnManager spawnManager;
        public static SessionManager sessionManager;
        public static WebserverManager webserverManager;
        public static PlayerManager playerManager;
        public static GameObject MenuGameObject;
        public static Scenario scenario;
        public static ScenarioManager scenarioManager;
        public static ImageEffectsManager imageEffectsManager;
        public static StyleManager styleManager;
        public static MusicPlayer musicPlayer;
        public static SimSceneManager sceneManager;

        protected void Awake()
        {
            instance = this;

            // The object is only looked up by name when no reference is held yet.
            if (managersGameObject == null)
            {
                managersGameObject = GameObject.Find("Managers");
            }

            if (managersGameObject == null)
            {
                Debug.LogError("Globals::Start::Cannot find the Managers GameObject. It's not called Managers. You probably need to set it manually on the Globals component.");
            }

            if (contextMenu == null)
            {
                contextMenu = GameObject.Find("Context Menu").GetComponent<ContextMenu>();
            }

            if (contextMenu == null)
            {
                Debug.LogError("Globals::Start::Couldn't find the context menu.");
            }

            if (MenuGameObject == null)
            {
                MenuGameObject = GameObject.Find("Main Menu");
            }

            if (MenuGameObject == null)
            {
                Debug.LogError("Globals::Start::Couldn't find Main Menu game object. Is it called 'Main Menu'?");
            }

            // Unlike the fields above, these are reassigned on every Awake, replacing any earlier
            // value.
            gameText = GameObject.Find("Game Text").GetComponent<TextController>();
            objectText = GameObject.Find("Object Text").GetComponent<TextController>();
            spawnManager = managersGameObject.GetComponent<SpawnManager>();

            // Scenario may sit on any child of Managers; the other managers are taken from the
            // Managers object itself.
            scenario = managersGameObject.GetComponentInChildren<Scenario>();
            sessionManager = managersGameObject.GetComponent<SessionManager>();
            webserverManager = managersGameObject.GetComponent<WebserverManager>();
            playerManager = managersGameObject.GetComponent<PlayerManager>();
            sfxManager = managersGameObject.GetComponent<SfxManager>();
            scenarioManager = managersGameObject.GetComponent<ScenarioManager>();
            imageEffectsManager = managersGameObject.GetComponent<ImageEffectsManager>();
            roundRobinManager = managersGameObject.GetComponent<RoundRobinManager>();
            musicPlayer = managersGameObject.GetComponent<MusicPlayer>();
            weaponManager = managersGameObject.GetComponent<WeaponManager>();
            audioSourceRoundRobin = GameObject.Find("AudioSourceRoundRobin").GetComponent<AudioSourceRoundRobin>();
            styleManager = managersGameObject.GetComponent<StyleManager>();
            sceneManager = managersGameObject.GetComponent<SimSceneManager>();
            examManager = managersGameObject.GetComponent<ExamManager>();
            // Takes the renderer from the camera that Camera.main returns at this moment.
            highlightRenderer = Camera.main.GetComponent<HighlightingRenderer>();

            GameObject fade_go = GameObject.Find("GUI_FadeScreen");

            if (fade_go == null)
            {
                Debug.LogError("Globals::Start::Couldn't find GUI_FadeScreen gameobject.");
            }
            else
            {
                // When the fade screen is missing, fader keeps its earlier value, and the check
                // further down reports it if that is null.
                fader = fade_go.GetComponent<Fader>();
            }


            #pragma warning disable 618
            var chat_go = GameObject.Find("ChatHUD");
            #pragma warning restore 618

            // A missing Unity object tests as false, so chat is only reassigned when ChatHUD
            // exists.
            if (chat_go) { chat = chat_go.GetComponent<ChatHUD>(); }

            if (chat == null)
            {
                Debug.Log("Globals::Start:: Couldn't find chat HUD.");
            }

            // The checks come after all lookups: missing core pieces log errors, optional ones
            // such as chat, music or weapons log plain messages, and none of them stops Awake.
            if (gameText == null)
                Debug.LogError("Globals::Start::Couldn't find the Game Text gameobject with a TextController component.");

            if (objectText == null)
                Debug.LogError("Globals::Start::Couldn't find the Object Text gameobject with a TextController component.");

            if (spawnManager == null)
                Debug.LogError("Globals::Start::Couldn't find the SpawnManager component on the Managers gameobject.");

            if (scenario == null)
                Debug.LogError("Globals::Start::Couldn't find a Scenario component as a child of the managers gameobject.");

            if (sessionManager == null)
                Debug.LogError("Globals::Start::Couldn't find SessionManager component on the Managers gameobject.");

            if (sessionManager == null)
                Debug.LogError("Globals::Start::Couldn't find SessionManager component on the Managers gameobject.");

            if (playerManager == null)
                Debug.LogError("Globals::Start::Couldn't find PlayerManager component on the Managers gameobject.");

            if (chat == null)
                Debug.Log("Globals::Start::Couldn't find ChatHUD object in the scene.");

            if (sfxManager == null)
                Debug.LogError("Globals::Start::Couldn't find SfxManager component on the Managers gameobject. Sound effects won't play.");

            if (sceneManager == null)
                Debug.LogError("Globals::Start::Couldn't find sceneManager component on the Managers gameobject. Won't be able to load scenes!");

            if (scenarioManager == null)
                Debug.LogError("Globals::Start::Couldn't find a Scenario Manager component on the Managers gameobject.");

            if (fader == null)
                Debug.LogError("Globals::Start::Couldn't find a Fader component on the GUI_FadeScreen gameobject.");

            if (imageEffectsManager == null)
                Debug.LogError("Globals::Start::Couldn't find an ImageEffectsManager on the managers gameobject.");

            if (roundRobinManager == null)
                Debug.Log("Globals::Start::No Audio Round Robin Manager found on managers gameobject. Footsteps etc. won't work.");

            if (musicPlayer == null)
                Debug.Log("Globals::Start::Couldn't find a MusicPlayer component on the managers game object.");

            if (weaponManager == null) { Debug.Log("Globals::Start::Couldn't find a WeaponManager component on the managers game object."); }

            if (audioSourceRoundRobin == null) { Debug.Log("Globals::Start::Couldn't find AudioSourceRoundRobin. Will struggle with sound effects."); }

            if (styleManager == null) { Debug.Log("Globals::Start::Couldn't find StyleManager on Managers game object."); }

            if (examManager == null) { Debug.Log("Globals::Start::Couldn't find ExamManager on Managers game object."); }
        }

        /// <summary>
        /// Stays null until OnAuthenticate runs, and RunEmailConfirmationCheck reads it, so that
        /// check must only run after a login.
        /// </summary>
        [CanBeNull]
        public static AuthenticationInfo authenticationInfo;

        protected void Start()
        {
            // Start runs after the Awake calls, so the statics filled above are ready when
            // InitGame uses them.
            iapManager = new IAPManager();
            InitGame();
        }

        public void InitGame()
        {
            // Token login needs both a saved user name and a persistent token; if either is
            // missing, the login menu opens instead.
            if (PlayerPrefs.HasKey("user") && PlayerPrefs.HasKey("persistent_login_token"))
            {
                Debug.Log("Persistent login exists. Trying to authenticate using token.");
                
                // A null response counts as failure and opens the login menu; otherwise the
                // returned account data drives the full post-login flow.
                var authRequest = AuthenticateTokenRequest.Create(webserverManager.ApiCallBaseUrl, "Windows", webserverManager.simulationID, PlayerPrefs.GetString("persistent_login_token"), (request, response) =>
                {
                    if (response == null)
                    {
                        Debug.Log("Persistent login failed. Opening login menu");
                        SimMainMenuSingleton.instance.LoginMenu.open(true);
                    }
                    else
                    {
                        Debug.Log("Persistent login success. Running post authentication startup");
                        
                        OnInitialAuthenticate(
                            response.username,
                            response.email_address,
                            response.session_id,
                            response.player_id,
                            response.confirmed_email,
                            response.preferences,
                            response.is_free_trial
                        );
                    }
                });

                WebserverManager.RunWebRequest(authRequest);
            }
            else
            {
                SimMainMenuSingleton.instance.LoginMenu.open(true);
            }
        }

        /// <summary>
        /// Stores a session after a login. It records the session start time and
        /// authenticationInfo, puts the web server manager online with the player ID, replaces the
        /// session preferences with the server's, and asks for the scenario manifest.
        /// </summary>
        public void OnAuthenticate(string username, [CanBeNull] string email, string sessionId, string playerId, bool confirmedEmail, IEnumerable<Preference> preferences, bool isFreeTrial)
        {
            AuthenticateRequest.sessionStartTime = Time.time;
            authenticationInfo = new AuthenticationInfo(username, email, sessionId, confirmedEmail);

            if (webserverManager != null)
            {
                webserverManager.playerID = playerId;

                /// since we've logged in, we're no longer offline.
                webserverManager.offline = false;
            }
            else
            {
                Debug.LogError("Error::AuthenticateRequest::HandleResponse::No Globals.webserverManager was found! Could not save authenticated session data!");
            }

            if (preferences != null)
            {
                // Clearing first drops preferences left from an earlier account; if the list names
                // a preference twice, the last value wins.
                sessionManager.playerPreferences.Clear();

                foreach (Preference preference in preferences)
                {
                    sessionManager.playerPreferences[preference.simp_name] = preference.plap_value;
                    Debug.Log("AuthenticateRequest::HandleResponse Setting preference " + preference.simp_name + " to " + preference.plap_value);
                }

                sessionManager.LoadPreferences();
                // isFreeTrial is only updated when preferences were sent; with a null list the
                // previous value stays.
                sessionManager.isFreeTrial = isFreeTrial;
            }

            // The manifest is requested even when the web server manager was missing.
            scenarioManager.GetManifest(true);
        }

        /// <summary>
        /// Adds the startup checks to OnAuthenticate and can be overridden. It saves the user name,
        /// then compares the last accepted EULA version with the server's latest, and moves on to
        /// the e-mail check either at once or after the player accepts.
        /// </summary>
        public virtual void OnInitialAuthenticate(string username, string email, string sessionId, string playerId, bool confirmedEmail, IEnumerable<Preference> preferences, bool isFreeTrial)
        {
            // The username is set first, so that the preferences loaded at authentication are the account's.
            if (sessionManager != null) { sessionManager.username = username; }
            OnAuthenticate(username, email, sessionId, playerId, confirmedEmail, preferences, isFreeTrial);

            // With the name saved, the next InitGame tries token login, as long as the token key
            // is also set.
            PlayerPrefs.SetString("user", username);

            // check eula before proceeding

            var prev_eula_version = sessionManager.GetPreference("LatestAcceptedEula");

            // If the stored version equals the server's latest, the EULA menu is skipped; any
            // other stored value shows the licence text.
            WebserverManager.RunWebRequest(EulaCheckRequest.Create(webserverManager.ApiCallBaseUrl, prev_eula_version, response =>
            {
                if (prev_eula_version == response.latest)
                {
                    RunEmailConfirmationCheck();
                    return;
                }

                var menu = SimMainMenuSingleton.instance.EulaMenu;

                menu.SetLicenseText(response.eula_content);
                menu.open(true);

                // Old listeners are removed before the new one is added, so repeated logins don't
                // stack several accept handlers on the same button.
                menu.AcceptButton.onClick.RemoveAllListeners();
                menu.AcceptButton.onClick.AddListener(() =>
                {
                    // Accepting saves the latest version, so a later login skips this menu until
                    // the EULA changes.
                    sessionManager.SavePreference("LatestAcceptedEula", response.latest);
                    menu.close(true, false);
                    menu.AcceptButton.onClick.RemoveAllListeners();
                    RunEmailConfirmationCheck();
                });

                menu.QuitButton.onClick.RemoveAllListeners();
                // Declining quits the application.
                menu.QuitButton.onClick.AddListener(Application.Quit);
            }));
        }

        /// <summary>
        /// With an unconfirmed address the flow stops at the confirmation menu and does not go on
        /// to first-time setup.
        /// </summary>
        internal static void RunEmailConfirmationCheck()
        {
            if (!authenticationInfo.confirmedEmail)
            {
                SimMainMenuSingleton.instance.EmailConfirmationMenu.open(true);
            }
            else
            {
                RunFirstTimeSetup();
            }
        }
        
        public static void RunFirstTimeSetup()
        {
            // Setup runs when the flag is missing or stored as "0"; any other value, such as "1",
            // opens the main menu.
            if (!sessionManager.HasPreference("FirstTimeSetupCompleted") || sessionManager.GetPreference("FirstTimeSetupCompleted") == "0")
            {
                RegionSettingsMenu.FirstTimeUser();
            }
            else
            {
                MenuGameObject.GetComponent<MainMenu>().open(true);
            }
        }
    }
}
