/*
 * Switches the player into a top-down waypoint navigation view. Opening it enables the avatar's
 * walker and may swap the main and UI cameras for the scene's nav camera and its follow
 * controller. That swap happens when the nav camera was found or custom waypoint mode is set.
 * Closing reverses the swap, resets the mouse facing and clears custom mode. After each scene load
 * a coroutine looks up the nav camera and falls back to simple mode if it is absent.
 */
using System.Collections;
using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// This menu manages the Waypoint Navigation Menu,
    /// which overrides the native wayfinding of the engine.
    /// </summary>
    [RequireComponent(typeof(Teleporter))]
    public class WaypointNavigationMenu : Menu
    {
        bool walkerState = false;
        public bool teleporting = false;

        private Teleporter teleporter;
        protected Camera navCamera;
        private Camera mainCamera;

        protected PlayerWalker walker;
        protected NavMenuCameraController navCameraController;

        public Canvas mainCanvas;

        /// <summary>
        /// Set by callers before a custom open; close always resets it to false.
        /// </summary>
        public bool customWaypointMode;

        protected override void Start()
        {
            if (teleporter == null)
            {
                teleporter = GetComponent<Teleporter>();
            }

            // Cached because Camera.main changes with the scene; SceneLoaded refreshes it.
            mainCamera = Camera.main;
        }

        void SceneLoaded(UnityEngine.SceneManagement.Scene s, UnityEngine.SceneManagement.LoadSceneMode m)
        {
            StartCoroutine(LoadWayPoints());

            // clear camera references so they will be properly assigned at new change scene is complete
            if (mainCamera != null)
                mainCamera.enabled = true;

            // Camera.main only returns an enabled camera tagged MainCamera, which is why the
            // previous camera is re-enabled just before this lookup.
            mainCamera = Camera.main;
        }

        IEnumerator LoadWayPoints()
        {
            // Waits for the end of two frames after the load before searching the new scene.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Starts by assuming a nav camera exists; each failure below falls back to simple
            // mode, where open and close leave the cameras untouched.
            simpleMenu = false;
            // NavMenu Camera and Canvas are set from the scene
            GameObject navCameraGO = GameObject.Find("NavMenu Camera");
            if (navCameraGO != null)
            {
                navCamera = navCameraGO.GetComponent<Camera>();
            }
            else
            {
                Debug.LogError("WaypointNavigationMenu::LoadWayPoints::Could not find NavMenu Camera in scene.");
                simpleMenu = true;
            }

            if (navCamera == null && navCameraGO != null)
            {
                Debug.LogError("WaypointNavigationMenu::Start::NavMenu Camera did not have a Camera component.");
                // The object gets a Camera, but navCamera is not assigned from it, so simple mode
                // stays on.
                navCameraGO.AddComponent<Camera>();
                simpleMenu = true;
            }
        }

        protected override void OnEnable()
        {
            // Subscribes to scene loads so the waypoint setup reruns for each new scene.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
            base.OnEnable();
        }

        /// <summary>
        /// Starts true so the nav camera is not used until a scene load has found it.
        /// </summary>
        private bool simpleMenu = true;

        /// <summary>
        /// Open this instance.
        /// </summary>
        public override void open(bool playSound = true)
        {
            // With gamer controls the menu does not open unless custom waypoint mode is set.
            if (!customWaypointMode && ControlSettingsMenu.gamerControls)
            {
                return;
            }

            if (Globals.playerManager != null && Globals.playerManager.avatar != null)
            {
                walker = Globals.playerManager.avatar.GetComponent<PlayerWalker>();
                walker.enabled = true;
            }
            else
            {
                Debug.Log("WaypointNavigationMenu::open::Tried to open navigation menu when there's no player. Cancelling.");
                close();
                return;
            }

            if (!simpleMenu || customWaypointMode)
            {
                mainCamera.enabled = false;
                navCamera.enabled = true;
                SimMainMenuSingleton.instance.uiCamera.enabled = false;

                if (mainCanvas != null)
                {
                    // While open, the main canvas renders through the nav camera.
                    mainCanvas.worldCamera = navCamera;
                }

                navCameraController = navCamera.GetComponent<NavMenuCameraController>();
                if (navCameraController != null)
                {
                    navCameraController.enabled = true;
                }
                walker.topDown = true;
            }

            base.open();
        }

        /// <summary>
        /// Close this instance.
        /// </summary>
		public override void close(bool playSound = true, bool immediately = false)
        {
            if (walker != null)
            {
                // Signals that the target was reached before the walker is disabled further down.
                walker.OnTargetReached();
            }

            if (!simpleMenu || customWaypointMode)
            {
                if (navCamera != null)
                {
                    navCamera.enabled = false;

                    if (navCameraController != null)
                        navCameraController.enabled = false;
                }

                if (mainCamera != null)
                {
                    mainCamera.enabled = true;

                    if (mainCanvas != null)
                        mainCanvas.worldCamera = SimMainMenuSingleton.instance.uiCamera;
                }

                if (SimMainMenuSingleton.instance.uiCamera != null)
                    SimMainMenuSingleton.instance.uiCamera.enabled = true;
            }

            DisableableMouseLook.ResetFacing();

            if (walker != null)
            {
                walker.enabled = false;
                walker.topDown = false;
            }
            // Cleared on every close, so each custom open must set the flag again.
            customWaypointMode = false;
            base.close(playSound, immediately);
        }
    }
}
