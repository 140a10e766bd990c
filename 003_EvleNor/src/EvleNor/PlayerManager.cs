/*
 * Holds the local player's state: inventory, hand germ level, avatar and its PlayerWalker.
 * SimulationStarted must run first, because it creates the inventory list that take fills and
 * looks up the walker that LateUpdate drives. Scripted moves arrive through the SetDestination
 * coroutine, which waits out the destination delay and then walks the avatar to a named waypoint.
 * Hand germs build up through AddHandGerms and cost score when hands had to be clean beforehand.
 * LateUpdate re-fetches the main camera whenever it is missing or inactive and, in simple controls
 * or waypoint picking, runs tap-to-walk each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;


using EvleNor;
using EvleNor.Helpers;


namespace EvleNor {
    public class PlayerManager : MonoBehaviour
    {
        // player attributes
        public string playerName;
        public Role.roles role;
        public GameObject avatar;

        public bool spawnWithFists = false;
        public bool spawnWithThermometer = false;
        public List <TakeableObject> inventory;

        // attachment point where you can show the simple world icon above the head plus a player name...
        public GameObject headAttachment;

        /// <summary>
        /// Starts at 1, so a first AddHandGerms call that requires clean hands costs 1 point unless
        /// SetHandGerms(0) ran earlier.
        /// </summary>
        protected float handGerms = 1f;

        // quick access to this
        public InventoryMenu inventoryMenu;

        // quick reference to the walker
        protected PlayerWalker playerWalker;

        // a reference to the player's fists (not yet taken!)
        private GameObject playerFists;

        // a reference to the player's thermometer (not yet taken!)
        private GameObject playerThermometer;

        //cam
        public static Camera mainCamera;

        public void SimulationStarted()
        {
            // Rebuilt on every start, so items taken in an earlier run are dropped.
            inventory = new List<TakeableObject>();

            // if this spawns with fists, spawn the fists prefab
            if (spawnWithFists)
            {
                // Destroys fists left from a previous start so repeated starts keep only one copy.
                if (playerFists != null)
                {
                    Destroy(playerFists);
                }

                playerFists = Instantiate(Resources.Load<GameObject>("Fists"));

                // The object is parked 1000 units below the origin, out of view, while still
                // counting as taken.
                if (playerFists != null)
                {
                    // put the fists 1km away
                    playerFists.transform.position = new Vector3(0, -1000, 0);

                    // take the fists - they're in the player's inventory by default
                    take(playerFists.GetComponent<TakeableProjectileWeapon>());
                }
                else
                {
                    Debug.LogError("PlayerManager::SimulationStarted::Tried to spawn with fists but couldn't.");
                }
            }

            if (spawnWithThermometer)
            {
                if (playerThermometer != null)
                {
                    Destroy(playerThermometer);
                }

                playerThermometer = Instantiate(Resources.Load<GameObject>("Thermometer"));

                if (playerThermometer != null)
                {
                    // put the thermometer 1km away
                    playerThermometer.transform.position = new Vector3(0, -1000, 0);

                    // take the thermometer - it's in the player's inventory by default
                    take(playerThermometer.GetComponent<TakeableThermometer>());
                }
            }

            // Globals.MenuGameObject has to exist by the time the simulation starts.
            inventoryMenu = Globals.MenuGameObject.GetComponent<InventoryMenu>();

            if (inventoryMenu == null)
            {
                Debug.LogError("PlayerManager::SimulationStarted::Couldn't find an InventoryMenu on the Menus game object.");
            }

            if (avatar != null)
            {
                playerWalker = avatar.GetComponent<PlayerWalker>();
            }
            else
            {
                Debug.LogError("PlayerManager::SimulationStarted::The simulation has started but no player has been spawned!");
            }
        }

        /// <summary>
        /// Ignores an object that is already held, so each object is added and marked taken only
        /// once.
        /// </summary>
        public void take(TakeableObject t)
        {
            if (!inventory.Contains(t))
            {
                inventory.Add(t);
                t.isTaken = true;
            }
        }

        public void SetWalkerParameters(WalkerDestination wd)
        {
            Walker w = GetComponent<Walker>();
            if (w != null)
            {
                w.SetWalkerDestination(wd);
            }
        }

        /// <summary>
        /// Coroutine; a null destination finishes at once without moving the player.
        /// </summary>
        public IEnumerator SetDestination(WalkerDestination destination)
        {
            if (destination != null)
            {
                // As WalkerDestination contains a delay, the coroutine needs to wait before doing the rest
                yield return new WaitForSeconds(destination.delay);

                // first set the walker's parameters (run, walk, and targetRange)
                Globals.playerManager.SetWalkerParameters(destination);

                // a waypoint could be a destination
                GameObject waypoint = destination.GetWaypoint();
           
				if (waypoint != null)
				{
					Debug.Log("PlayerManager::SetDestination:: Trying to walk to " + destination.destination);
				
					// walk to the chosen waypoint
					playerWalker = avatar.GetComponent<PlayerWalker>();

					if (playerWalker != null)
					{
						playerWalker.enabled = true;
						// Mouse look pauses during the walk; PlayerWalker.OnTargetReached unpauses
						// it.
						DisableableMouseLook.Pause();
						playerWalker.Stop();
						playerWalker.walkTo(waypoint.transform.position);
						playerWalker.Go();
					}
					else
					{
						Debug.Log("PlayerManager::SetDestination::Tried to set destination of " + this.name + " but no PlayerWalker component found.");
					}

					// The avatar's obstacle is switched off so it does not block its own
					// navigation; PlayerSitter.standUp turns it back on.
					avatar.GetComponent<NavMeshObstacle>().enabled = false;
				}
				else
				{
					Debug.Log("PlayerManager::SetDestination::Could not find waypoint '" + destination.destination + " Waypoint'.");
				}
            }

            yield return null;
        }

        public void ActivateTutorialMessages()
        {
            // Searches the whole scene on each call, covering every InteractiveObject present at
            // that moment.
            InteractiveObject[] iOs = FindObjectsOfType<InteractiveObject>();
            foreach (InteractiveObject iO in iOs)
            {
                if (iO.tutorialMessage != null)
                {
                    iO.tutorialMessage.TurnOn();
                }
            }
        }

        public void DisableTutorialMessages()
        {
            InteractiveObject[] iOs = FindObjectsOfType<InteractiveObject>();
            foreach (InteractiveObject iO in iOs)
            {
                if (iO.tutorialMessage != null)
                {
                    iO.tutorialMessage.TurnOff();
                }
            }
        }

        void LateUpdate()
        {
            // Camera.main is looked up again only when the cached camera is gone or disabled.
            if (mainCamera == null || !mainCamera.isActiveAndEnabled)
            {
                mainCamera = Camera.main;
            }

            if (playerWalker != null)
            {
                // Tap-to-walk runs in simple controls, and also in gamer controls while a custom
                // waypoint is being picked.
                if (ControlSettingsMenu.gamerControls == false || playerWalker.customWaypointMode)
                {
                    playerWalker.DoSimpleControlMovement();
                }   
            }
        }

        public void SetHandGerms(float f)
        {
            handGerms = f;
        }

        /// <summary>
        /// When clean hands are required and germs are above zero, the penalty is the rounded
        /// current level, e.g. 2.6 scores -3; f is added afterwards either way.
        /// </summary>
        public void AddHandGerms(float f, bool mustBeCleanBefore = false, string context = "")
        {
            if(mustBeCleanBefore && handGerms > 0)
            {
                Globals.scenario.AddScoreEvent(-1 * Mathf.RoundToInt(handGerms), EvleNor.Helpers.SafeLocalize.Localize("ScoreCard/Hands were not clean"), EvleNor.Helpers.SafeLocalize.Localize(context), false);
            }
            handGerms += f;
        }

        public float GetHandGerms()
        {
            return handGerms;
        }

    }
}
