/*
 * Rolls on a timer to spawn a random NPC at this object's SpawnPoint while the main camera is
 * near, then turns the spawned model into a Walker that heads for a waypoint and disappears on
 * arrival. RollForSpawn starts in OnEnable and is stopped by OnDisable or
 * SetSpawningEnabled(false); each successful spawn raises a static counter shared by every
 * spawner, which is checked against the graphics setting cap. SetDestination runs after a short
 * delay and reads the spawnedModel field written by the most recent spawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class PedestrianSpawner : MonoBehaviour
    {
        protected SpawnPoint spawnPoint;
        /// <summary>
        /// Compared with Random.value in [0,1], so 0.1 means roughly one roll in ten spawns, once
        /// the cap and camera checks pass.
        /// </summary>
        public float spawnChance = 0.1f;
        /// <summary>
        /// Each wait is rollFrequency plus up to fudgeFactor seconds, so the defaults give 5 to 7
        /// seconds between rolls.
        /// </summary>
        public float rollFrequency = 5f;
        public float fudgeFactor = 2f;
        protected bool spawningEnabled = true;
        /// <summary>
        /// Static, so every spawner raises the same count and sees the same cap.
        /// </summary>
        public static int SPAWNED_PEDESTRIANS = 0;
        /// <summary>
        /// Spawns happen only when the camera is closer than this; the same value is given to each
        /// Walker.
        /// </summary>
        public static float MAX_DISTANCE_TO_CAMERA = 100f;

        /// <summary>
        /// When set, every pedestrian from this spawner walks here instead of to a random
        /// DefinedWaypoint.
        /// </summary>
        public Transform targetWaypoint;

        /// <summary>
        /// Written on each successful spawn and read later by SetDestination.
        /// </summary>
        protected GameObject spawnedModel;

        /// <summary>
        /// Kept so OnDisable and SetSpawningEnabled can stop the running loop.
        /// </summary>
        protected Coroutine rollRoutine;

        protected virtual void Awake()
        {
            spawnPoint = GetComponent<SpawnPoint>();
            if (spawnPoint == null)
            {
                spawnPoint = gameObject.AddComponent<SpawnPoint>();
            }

            //Override to remove limit
            spawnPoint.itemLimit = -1;
        }

        protected virtual void OnEnable()
        {
            // If spawningEnabled is false, the loop ends at once without rolling.
            rollRoutine = StartCoroutine(RollForSpawn());
        }

        protected virtual void OnDisable()
        {
            if (rollRoutine != null)
            {
                StopCoroutine(rollRoutine);
            }
        }

        protected virtual IEnumerator RollForSpawn()
        {
            while (spawningEnabled)
            {
                //Every <rollFrequency + some random jitter>, determined by fudgeFactor, "roll the dice" to determine if we should
                //spawn or not.
                yield return new WaitForSeconds(rollFrequency + UnityEngine.Random.value * fudgeFactor);

                // Over the cap, this roll is skipped but the loop keeps waiting and rolling.
                if (SPAWNED_PEDESTRIANS < GraphicsSettingsMenu.maxNonCriticalNPCs)
                {
                    if (UnityEngine.Random.value <= spawnChance)
                    {
                        // The roll has already succeeded, so this waits in half-second steps for a
                        // camera rather than dropping the spawn.
                        while (PlayerManager.mainCamera == null)
                        {
                            Debug.Log("No main camera");
                            yield return new WaitForSeconds(0.5f);
                        }
                        if (Vector3.Distance(PlayerManager.mainCamera.transform.position, this.transform.position) < MAX_DISTANCE_TO_CAMERA)
                        {
                            //Select an NPC to spawn at random
                            int refInt = UnityEngine.Random.Range(0, Globals.spawnManager.getAvailableNPCs().Length);
                            GameObject refObject = Globals.spawnManager.getAvailableNPCs()[refInt];
                            // Models named with "PlayerAvatar" are skipped, so this roll produces
                            // nothing.
                            if (!refObject.name.Contains("PlayerAvatar"))
                            {
                                spawnedModel = spawnPoint.Spawn(refObject, false);

                                //If we can't spawn because we hit the limit, then we know it's spawning on the player
                                if (spawnedModel != null)
                                {
                                    //Configure navmeshagent
                                    UnityEngine.AI.NavMeshAgent agent = spawnedModel.GetComponent<UnityEngine.AI.NavMeshAgent>();
                                    agent.enabled = true;
                                    agent.obstacleAvoidanceType = UnityEngine.AI.ObstacleAvoidanceType.HighQualityObstacleAvoidance;
                                    // Sets a minimum radius, for example 0.2 becomes 0.3 while 0.5
                                    // stays as it is.
                                    if (agent.radius < 0.3f)
                                    {
                                        agent.radius = 0.3f;
                                    }
                                    agent.avoidancePriority = 5;

                                    // Counted only when Spawn returned a model.
                                    SPAWNED_PEDESTRIANS++;

                                    //Make the walker go to a random defined waypoint
                                    Walker w = spawnedModel.GetComponent<Walker>();
                                    if (w == null)
                                    {
                                        w = spawnedModel.AddComponent<Walker>();
                                    }
                                    w.enabled = true;
                                    w.maxTime = 120f;
                                    w.maxDistanceToCamera = MAX_DISTANCE_TO_CAMERA;
                                    // The destination is set in a separate coroutine, so the roll
                                    // loop moves on to its next wait.
                                    StartCoroutine(SetDestination());
                                }
                            }
                        }
                    }
                }
            }
        }

        protected virtual IEnumerator SetDestination()
        {
            // Setting the destination waits 0.15 seconds after the spawn.
            yield return new WaitForSeconds(0.15f);

            // The model may already be destroyed, which Unity's null check also catches.
            if (spawnedModel != null)
            {
                Walker currentWalker = spawnedModel.GetComponent<Walker>();
                currentWalker.disappearOnArrival = true;
                Transform target = targetWaypoint;
                if (target == null)
                {
                    // The first try selects a waypoint relative to this transform; the fallback
                    // passes no transform.
                    DefinedWaypoint waypoint = DefinedWaypoint.SelectRandomWaypoint(transform, 3f, 150f, 10, 20);
                    if (waypoint == null)
                    {
                        Debug.Log("PedestrianSpawner::SetDestination::Couldn't find a suitable DefinedWaypoint destination that met the rules. Picked one at random instead! You may see strange behaviour with pedestrians walking to very nearby waypoints and disappearing quickly.");
                        waypoint = DefinedWaypoint.SelectRandomWaypoint(null, 0f, 150f, 10, 20);
                    }
                    // With no waypoint in the scene the pedestrian gets no destination.
                    if (waypoint == null)
                        yield break;
                    target = waypoint.transform;
                }
                // SetTarget and then Go start the walk.
                currentWalker.SetTarget(target, null);
                currentWalker.Go();
            }
        }

        public void SetSpawningEnabled(bool flag)
        {
            // Repeating the current value does nothing, so a second loop is never started over a
            // running one.
            if (spawningEnabled != flag)
            {
                spawningEnabled = flag;
                if (spawningEnabled)
                {
                    rollRoutine = StartCoroutine(RollForSpawn());
                }
                else
                {
                    if (rollRoutine != null)
                    {
                        StopCoroutine(rollRoutine);
                    }
                }
            }
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            // Draws a yellow sphere of radius 1 in the editor when the spawner is selected.
            Gizmos.DrawSphere(transform.position, 1);
        }
    }
}
