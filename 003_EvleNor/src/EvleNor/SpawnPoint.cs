using System;
using System.Collections;
using System.Collections.Generic;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.AI;

namespace EvleNor {
    /// <summary>
    /// SpawnPoint - basically a kind of proxy for a location that an interaction can use to spawn
    /// something in. Can tell the spawning code that a GameObject should be spawned, and where to manage the
    /// spawned objects.
    /// </summary>
    public class SpawnPoint : MonoBehaviour {

        public List<GameObject> spawnedObjects = new List<GameObject>();

        public GameObject spawningPrefab;

        /// <summary>
        /// Used only for the final error check; the retry loop itself is capped at 20.
        /// </summary>
        public static int MAX_SPAWN_ATTEMPTS = 10;
        /// <summary>
        /// Added to a sampled navmesh point so the spawned object starts a little above the floor
        /// and doesn't sink into it.
        /// </summary>
        public static Vector3 VERTICAL_FUDGE_FACTOR = new Vector3(0f, .2f, 0f);

        public bool isPlayer;

        public InteractiveChair chair;
        public InteractiveBed bed;

        /// <summary>
        /// A value of -1 means no limit. With the default of 1, a second spawn reports an error
        /// and, outside edit mode, unloads the first object.
        /// </summary>
        public int itemLimit = 1;

        // Max distance away from the Spawn Point that a spawned object could be located
        protected const float SPAWN_RANGE = 1.5f;

        /// <summary>
        /// The isPlayer parameter is never read; player-specific setup uses the isPlayer field.
        /// </summary>
        public GameObject Spawn(GameObject prefab, bool isPlayer = false) {
        
            spawningPrefab = prefab;
            
            Transform startLocation = this.transform;
            GameObject spawned;

            // Only spawnedObjects[0], the oldest object, is removed, and only when not in edit
            // mode. In edit mode the count can therefore rise above the limit.
            if (itemLimit != -1 && (spawnedObjects.Count) >= itemLimit) {
                GameObject oldestItem = spawnedObjects[0];
                Debug.LogError("SpawnPoint::Spawn::Item limit was reached, unloaded oldest one:" + oldestItem.name, this.gameObject);

                if (!Scenario.editMode) {
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Multiple Actors tried to spawn on a spawn point that does not support this") + ": " + gameObject.name, "Error");
                    // Unload the oldest object, since we're only allowing one thing at a time
                    Unload(oldestItem);
                } else {
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Multiple Actors tried to spawn on a spawn point that does not support this") + ": " + gameObject.name, "Error");
                }
                
            }

            if (spawningPrefab != null) {
                spawned = AttemptSpawn(startLocation);

            } else {
                Debug.LogError("SpawnPoint::Spawn::Tried to spawn a null object. You probably need to register it in the SpawnManager.");
                return null;
            }

            if (spawned != null) {

                if (!this.name.Contains("Pedestrian")) {
                    Debug.Log("SpawnPoint::Spawn:: " + this.name + " spawned " + spawningPrefab.name + " at " + startLocation.position);
                }
            } else {
                Debug.LogError("SpawnPoint::Spawn:: " + this.name + " FAILED to spawn " + spawningPrefab.name);
            }
            return spawned;
        }

        /// <summary>
        /// Spawn an object at the place where this object is located (with a bit of safety/randomness)
        /// </summary>
        /// <param name="startLocation"></param>
        /// <returns></returns>
        protected GameObject AttemptSpawn(Transform startLocation) {

            // The minimum amount of safe space (nothing colliding with us when we spawn) we require on startup. 
            float MIN_SPAWN_CLEARENCE_RADIUS = .12f;

            // This "fudge factor" helps make sure that the player doesn't fall a few mm/cm and land in the colliders.
            // We just nudge them up a couple mm at spawn to ensure this doesn't happen.
            Vector3 checkSpot = startLocation.position;

            // Make sure we're on the navmesh
            NavMeshHit hit;
            // This first check snaps to the navmesh without the vertical lift. If no navmesh lies
            // within 1 unit, the raw transform position is used.
            if (NavMesh.SamplePosition(checkSpot, out hit, 1f, NavMesh.AllAreas)) {
                checkSpot = hit.position;
            }

            // Do the ol' context check to make sure there's enough space to spawn safely
            Collider[] underneathColliders = Physics.OverlapSphere(checkSpot, MIN_SPAWN_CLEARENCE_RADIUS);
            
            // Floor colliders and colliders tagged "CanSpawnIn" don't count as blocking.
            underneathColliders = RemoveSafeCollisions(underneathColliders);

            // It found a hit on a collider
            if (underneathColliders.Length > 0) {
                bool foundSpawnPoint = false;
                int tries = 0;

                // Keep trying up to 20 times to spawn randomly, in a circle around our startLocation
                while (!foundSpawnPoint && tries < 20) {
                    
                    // Each try picks a new offset from the start location.
                    // Each try moves up to 1.5 on both x and z.
                    checkSpot.x = startLocation.position.x + UnityEngine.Random.Range(-SPAWN_RANGE, SPAWN_RANGE);
                    checkSpot.z = startLocation.position.z + UnityEngine.Random.Range(-SPAWN_RANGE, SPAWN_RANGE);

                    // Make sure we're on the navmesh
                    if (NavMesh.SamplePosition(checkSpot, out hit, 1f, NavMesh.AllAreas)) {

                        checkSpot = hit.position + VERTICAL_FUDGE_FACTOR;

                        underneathColliders = Physics.OverlapSphere(checkSpot, MIN_SPAWN_CLEARENCE_RADIUS);
                        underneathColliders = RemoveSafeCollisions(underneathColliders);

                        if (underneathColliders.Length == 0) {
                            foundSpawnPoint = true;
                        } else {
                            Debug.Log(this.gameObject.name + "::AttemptSpawn but collided with " + underneathColliders[0].gameObject.name);
                        }
                    }

                    tries++;
                }

                // Tries stop at 20 or on success, so a success on try 10 or later still logs this
                // error.
                if (tries >= MAX_SPAWN_ATTEMPTS) {
                    Debug.LogError("SpawnPoint::AttemptSpawn:: Couldn't find a safe/empty location to spawn " + spawningPrefab + " around " + startLocation + ", just spawned anyway", this.gameObject);
                }
            }
            
            // The rotation comes from the spawn point, not from the point where the object ended
            // up.
            GameObject spawn = GameObject.Instantiate(spawningPrefab, checkSpot, startLocation.rotation);
            
            spawnedObjects.Add(spawn);

            if (isPlayer) {
                // Version 0.9.8- updates for NPC Interactions.
                // If the scenario asked for a specific animation to be set for the player, set it!
                if (Globals.scenario.animFlagToOverride != "") {
                    Animator a = spawn.GetComponent<Animator>();

                    // This assumes the player prefab has an Animator at its root; without one, the
                    // call throws.
                    a.SetBool(Globals.scenario.animFlagToOverride, Globals.scenario.animFlagValue);
                }

                DisableableMouseLook.ResetFacing();

                FCG.TrafficSystem t = UnityEngine.Object.FindObjectOfType<FCG.TrafficSystem>();
                if (t != null) {
                    // Points the traffic system at the new player so traffic behaves around them.
                    t.player = spawn.transform;
                }

            }

            // Chair spawn code - make sure the chair isn't occupied, then start the delayed sitting co-routine
            if (chair != null && bed == null) {
                StartCoroutine(DelayedSit(spawn));
            }

            // Bed spawn code. If we have a bed (yaaay!), call the delayed lie.
            if (bed != null) {
                StartCoroutine(DelayedLie(spawn));
            }

            // Done, return the object
            return spawn;
        }

        // Executes an object's sit animation after a bit, to prevent it from fighting it's sit position
        protected IEnumerator DelayedSit(GameObject spawnedObject) {

            // Waits one physics step so the spawn position settles before the sit pose moves the
            // object.
            yield return new WaitForFixedUpdate();

            // The chair may have been cleared during the wait, so it is checked again.
            if (chair != null)
            {
                chair.interactingEntity = spawnedObject;
                chair.sitDown();
            }            
        }

        // Executes an object's laying down animation after a bit, to prevent it from fighting it's lying position
        protected IEnumerator DelayedLie(GameObject spawnedObject) {

            yield return new WaitForFixedUpdate();
            if (bed != null)
            {
                bed.interactingEntity = spawnedObject;
                bed.lieDown();
            }
        }

        /// <summary>
        /// This function returns a copy of the collider array, with any safe colliders removed.
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        protected Collider[] RemoveSafeCollisions(Collider[] arr) {

            List<Collider> safeCollisions = new List<Collider>();

            foreach(Collider g in arr) {
                if (g.gameObject.tag != "Floor" && g.gameObject.tag != "CanSpawnIn") {
                    safeCollisions.Add(g);
                }
            }

            return safeCollisions.ToArray();
        }

        public void UnloadAll(bool unloadPlayer = true) {
            // Goes backwards because Unload removes items from the list during the loop.
            for (int i = spawnedObjects.Count - 1; i >= 0; i--) {
                GameObject g = spawnedObjects[i];

                Unload(g, unloadPlayer);
            }
            // Clear also drops a kept player avatar, so that avatar is no longer tracked.
            spawnedObjects.Clear();
        }

        public void Unload(GameObject spawnedObject, bool unloadPlayer = true) {
            // Unload the GameObject and remove it from the list
            if (spawnedObject != null) {
                // The current avatar is kept unless unloadPlayer is true. Other objects are always
                // destroyed.
                if (spawnedObject != Globals.playerManager.avatar || unloadPlayer) {

                    Debug.Log("SpawnPoint::Unload:: Unloaded " + spawnedObject.name);

                    if (spawnedObjects != null && spawnedObjects.Count > 0) {
                        spawnedObjects.Remove(spawnedObject);
                    }

                    GameObject.Destroy(spawnedObject);
                }
                
            }
        }

        public void UnloadPlayer() {
            if (spawningPrefab != null && spawningPrefab.GetComponent<PlayerNetworked>() != null) {
                for (int i = spawnedObjects.Count - 1; i >= 0; i--) {
                    GameObject g = spawnedObjects[i];
                    if (g.GetComponent<PlayerNetworked>() != null) {
                        // Destroyed objects are removed from spawnedObjects, so they no longer
                        // count toward itemLimit.
                        spawnedObjects.RemoveAt(i);
                        GameObject.Destroy(g);
                    }
                }
            }
        }
    }
}
