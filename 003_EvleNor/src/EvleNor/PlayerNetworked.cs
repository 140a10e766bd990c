using EvleNor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;
using CrazyMinnow.SALSA;
using EvleNor.Helpers;

namespace EvleNor
{
    /// <summary>
    /// This script handles all the player behavior in a standalone app.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(PushScript))]
    [RequireComponent(typeof(UnityEngine.AI.NavMeshObstacle))]
    [RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
    [RequireComponent(typeof(Reacher))]
    public class PlayerNetworked : MonoBehaviour
    {
        /// <summary>
        /// Where on the player's body they can hold and wear things.
        /// </summary>
        public Transform headMount;
        /// <summary>
        /// Camera attachment point used while head bob is on; LateUpdate copies its position to the
        /// head attachment every frame.
        /// </summary>
        public Transform cameraMount;
        /// <summary>
        /// Camera attachment point used while head bob is off, so the view stays level while
        /// walking.
        /// </summary>
        public Transform cameraMountNoBob;
        public Transform shoulderMount;
        /// <summary>
        /// Found by name in OnStartLocalPlayer and moved to this object's position every
        /// LateUpdate.
        /// </summary>
        public Transform playerParent;

        public bool mountOnHead = true;

        public string playerName;
        public string sex;
        public int role;   // travel dropdown value 
        public Animator animator;

        public Texture profilePic;

        private GameObject ath;
        
        protected virtual void Start()
        {
            animator = transform.GetComponent<Animator>();

            if (animator == null)
            {
                // If it isn't, get the animator from the first child (this is learner-var dependent for some reason).
                animator = transform.GetComponentInChildren<Animator>();
            }
            OnStartLocalPlayer();
        }

        /// <summary>
        /// Runs after animation has moved the mounts, so the head attachment follows this frame's
        /// pose rather than the last one.
        /// </summary>
        void LateUpdate()
        {
            // The head bob setting is read every frame, so toggling it in the menu switches mounts
            // straight away.
            if (ath && mountOnHead && ControlSettingsMenu.headBob)
            {
                ath.transform.position = cameraMount.position;
            }

            if (ath && mountOnHead && !ControlSettingsMenu.headBob)
            {
                ath.transform.position = cameraMountNoBob.position;
            }
			
			// Only the position is copied; the parent keeps its own rotation.
			if (playerParent != null)
            {
                playerParent.position = gameObject.transform.position;
            }
        }

        /// <summary>
        /// Order matters here: the head attachment and control globals are set before the menus are
        /// initialised and before spawn events are sent.
        /// </summary>
        public virtual void OnStartLocalPlayer()
        {
            Debug.Log("PlayerNetworked::OnStartLocalPlayer::Setting up local player");
            
            // Throws if no object named "Player Parent" is in the scene; the same holds for
            // "AttachToPlayerHead" and "Context Menu" below.
            playerParent = GameObject.Find("Player Parent").transform;
            playerParent.position = gameObject.transform.position;

            ath = GameObject.Find("AttachToPlayerHead");
            Globals.playerManager.headAttachment = ath;
            if (ControlSettingsMenu.headBob)
            {
                ath.transform.position = cameraMount.position;
            }
            else
            {
                ath.transform.position = cameraMountNoBob.position;
            }
            // Rotation is set only once here; LateUpdate afterwards updates position alone.
            ath.transform.rotation = this.transform.rotation;

            // Turn on the interaction UI!
            GameObject.Find("Context Menu").GetComponent<ContextMenu>().enabled = true;

            // Add animations to Player
            PlayerAnimationController pac = gameObject.AddComponent<PlayerAnimationController>();
            pac.speedMultiplier = 1;

            // Setup for Avatar control
            DisableableMouseLook.avatarToRotate = this.gameObject;
            // A range of -720 to 720 gives two full turns each way before the horizontal look
            // clamps.
            DisableableMouseLook.minimumX = -720;
            DisableableMouseLook.maximumX = 720;
            DisableableMouseLook.rotateAvatar = true;
            Menu.player = this.gameObject;

            // Initialize the control menu. This is necessary to take over from the non-static default player when networked players are enabled.
            ControlSettingsMenu[] cmenu = FindObjectsOfType<ControlSettingsMenu>();
            foreach (var c in cmenu)
            {
                // Re-initialising every control menu makes it act on this player rather than on
                // the default one.
                c.OnInit();
            }

            // PlayerManager Initialization
            if (Globals.playerManager != null)
            {
                Debug.Log("PlayerNetworked::OnStartLocalPlayer Setting playerManager avatar");
                // The name comes from the profile menu's static field, not from this component's
                // playerName.
                Globals.playerManager.playerName = PlayerProfileSettingsMenu.playerName;
                Globals.playerManager.avatar = gameObject;
            }

            DisableableMouseLook.Unpause();

            // The tutorial mode is checked first, because the tutorialMode test below depends on
            // it.
            Globals.MenuGameObject.GetComponent<AccessibilitySettingsMenu>().CheckTutorialMode();

            if (AccessibilitySettingsMenu.tutorialMode > 0)
            {
                Globals.playerManager.ActivateTutorialMessages();
            }
            
            //Feed the player spawn events to the monitor
            Globals.scenario.NotifyEvents("player.spawn");

            // Sky mapping - alters the Enviro setup so the camera can render the sky properly.
            if (EnviroSkyMgr.instance != null)
            {
                // Both the player object and the main camera are handed over, so the sky renders
                // for this camera.
                EnviroSkyMgr.instance.AssignAndStart(gameObject, Camera.main);
            }

            // Exactly one of the two control-mode events is sent on each spawn.
            if (ControlSettingsMenu.gamerControls)
            {
                Globals.scenario.NotifyEvents("player.gamerControls");
            }
            else
            {
                Globals.scenario.NotifyEvents("player.simpleControls");
            }
        }
    }
}
