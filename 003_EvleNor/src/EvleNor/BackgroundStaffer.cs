using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvleNor {
    /// <summary>
    /// A BackgroundStaffer is an ambient background medical staff actor who wanders from place to place in the scene.
    /// They are wholly automated. If they walk too close to the player after they've got a new destination, 
    /// they reset their navigation to present a new one. If they get interrupted by the player stepping in front of them, 
    /// they'll stop and continue when the player is out of the way.
    /// </summary>
    public class BackgroundStaffer : MonoBehaviour {

        protected Walker walker;

        /// <summary>
        /// Shuffled waypoints followed by one despawn waypoint, which is always last.
        /// </summary>
        protected Transform[] destinationQueue;

        // How often to check for players going too close to them to move
        protected float playerProximityCheckFreq = .8f;

        // how far away should a player be from staffers, for them to avoid the player
        protected float acceptablePlayerDistance = 3f;

        // The index to what point we're headed towards (only increases, staff never head back to the previous point!)
        protected int destinationIndex;

        // Count for the number of times the player has been in an avoidance-related frame (step into 
        // staffer's path, etc)
        protected int avoidCount;

        // The number of successive player-avoidance frames required to trigger avoiding the player by changing their destination.
        public int avoidCountThreshold = 5;

        /// <summary>
        /// Needs SetDestinationQueue to have run first, because both coroutines read
        /// destinationQueue.
        /// </summary>
        public void StartBehaviour() {
            walker = GetComponent<Walker>();

            // A short delay before the first walk.
            StartCoroutine(SetDestination(.15f));

            StartCoroutine(CheckProximityToPlayer());
        }

        // Convert a bunch of traffic system waypoints into a destination queue
        public void SetDestinationQueue(Transform[] waypoints, Transform[] despawnWaypoints) {

            // Shuffle the waypoints to put them in a random order
            waypoints = ShuffleArray(waypoints);
            
            // Add a random waypoint in the "Pedestrian" despawn waypoint list as the last waypoint for the NPC
            destinationQueue = waypoints.Append(despawnWaypoints[UnityEngine.Random.Range(0, despawnWaypoints.Length)]).ToArray();
        }

        /// <summary>
        /// Check for the player coming too close to the staffer in their position - if they get close, 
        /// assume they're out of the way and set the staffer moving again (toward a new destination).
        /// 
        /// Also check to see if the player is going to walk near the staffer - this handles 
        /// staffer-player collisions.
        /// </summary>
        /// <returns></returns>
        private System.Collections.IEnumerator CheckProximityToPlayer() {
            // The loop ends for good once the component is disabled; re-enabling it doesn't
            // restart the loop.
            while (this.isActiveAndEnabled) {
                yield return new WaitForSeconds(playerProximityCheckFreq);

                if (Globals.playerManager.avatar != null) {

                    // For case of player walking towards NPC - if they're near where you were going, quickly reset your destination
                    // and get walking to a new location.
                    if (destinationIndex < destinationQueue.Length - 1) {
                        float distToPlayerTarget = Vector3.Distance(walker.target, Globals.playerManager.avatar.transform.position);
                        // Uses twice the avoid distance, so with 3 the staffer re-routes when the
                        // player is within 6 of its target.
                        if (distToPlayerTarget < acceptablePlayerDistance * 2) {
                            StartCoroutine(SetDestination(.1f));
                        }
                    }
                    
                    // For case of player stepping in front of NPC
                    float distToPlayerNPC = Vector3.Distance(Globals.playerManager.avatar.transform.position, transform.position);
                    if (distToPlayerNPC < acceptablePlayerDistance) {
                        // Needs more than 5 checks in a row, about 0.8s apart; that is roughly
                        // 4.8s of blocking before a re-route.
                        if (avoidCount > avoidCountThreshold) {
                            StartCoroutine(SetDestination(.1f));
                        }
                        // Keeps counting after the threshold. SetDestination resets it to zero
                        // when it starts.
                        avoidCount++;
                    } else {
                        avoidCount = 0;
                    }
                }
            }
        }

        // Randomly swap elements in an array so that they are in a different  order
        private Transform[] ShuffleArray(Transform[] array) {
            int n = array.Length;
            System.Random rng = new System.Random();
            while (n > 1) {
                n--;
                // Fisher-Yates shuffle: each position swaps with a random index from 0 to n
                // inclusive, so every order is equally likely.
                int k = rng.Next(n + 1);
                Transform value = array[k];
                array[k] = array[n];
                array[n] = value;
            }
            return array;
        }

        /// <summary>
        /// Method called by the Walker when they complete a walk and arrive
        /// </summary>
        public void WalkerArrived(Walker w) {

            // If we aren't supposed to disappear, start another random walk
            if (!w.disappearOnArrival) {
                // Waits between 0.15 and 15 seconds before walking again, so staff don't all leave
                // at the same moment.
                StartCoroutine(SetDestination(UnityEngine.Random.Range(.15f, 15f)));
                FindAndFaceNearbyStaffers();
            }
        }

        /// <summary>
        /// Designate the next destination. This is called when the NPC arrives there.
        /// </summary>
        protected virtual System.Collections.IEnumerator SetDestination(float waitTime) {

            // Resets before the wait, so the avoid count starts fresh when the re-route is
            // scheduled.
            avoidCount = 0;

            yield return new WaitForSeconds(waitTime);

            if (gameObject != null) {
                
                // Once the queue has run out, the index is only clamped and no new target is set.
                if (destinationIndex == destinationQueue.Length) {
                    destinationIndex = destinationQueue.Length - 1;
                } else {

                    Transform nextDestination = destinationQueue[destinationIndex];
                    destinationIndex++;

                    // If we're on the last stop, set us for disappearance once they get there!
                    if (destinationIndex >= destinationQueue.Length - 1) {
                        walker.disappearOnArrival = true;
                        destinationIndex = destinationQueue.Length - 1;
                    }

                    // For case of walking cutting the player off, check where they're going and skip it if the player's still there. 
                    while (Globals.playerManager.avatar != null
                           && Vector3.Distance(nextDestination.position, Globals.playerManager.avatar.transform.position) < acceptablePlayerDistance * 2) {

                        // Skips to the next waypoint while the player is within twice the avoid
                        // distance of it. The loop stops at the end of the queue even if the
                        // player is still close.
                        nextDestination = destinationQueue[destinationIndex];
                        destinationIndex++;
                        if (destinationIndex == destinationQueue.Length) {
                            destinationIndex = destinationQueue.Length - 1;
                            break;
                        }
                    }
                    
                    // Clears any facing target set by FindAndFaceNearbyStaffers before the new
                    // walk starts.
                    walker.facingTarget = null;
                    // Set the target destination
                    walker.SetTarget(nextDestination, this);
                    walker.Go(this);
                }
            }
        }

        /// <summary>
        /// When destroyed, tell the PedestrianSpawner that one has disappeared, freeing a slot up for a new one to spawn
        /// </summary>
        void OnDestroy() {
            // Paired with the increment in OnEnable. Disabling without destroying leaves the count
            // one too high.
            PedestrianSpawner.SPAWNED_PEDESTRIANS--;

            StaffSpawner.spawned.Remove(this.gameObject);
        }

        /// <summary>
        /// When enabled (spawned), tell the PedestrianSpawner that a new one has come online, keeping the count of
        /// Pedestrians spawned accurate
        /// </summary>
        void OnEnable() {
            PedestrianSpawner.SPAWNED_PEDESTRIANS++;

            StaffSpawner.spawned.Add(this.gameObject);
        }

        // Find staff near the NPC (bit of hardcoded values here) and if they find someone nearby, stop and face them and vice-versa.
        // This way the NPCs may converse with one another, additionally adding some ambient life.
        private void FindAndFaceNearbyStaffers() {
            
            // Only staff within 1.5 units are paired.
            float NPC_DIST = 1.5f;
            BackgroundStaffer[] allStaff = GameObject.FindObjectsOfType<BackgroundStaffer>();
            
            foreach (BackgroundStaffer bgs in allStaff) {
                // Check for nearby staffers who aren't us
                if (bgs != this && Vector3.Distance(bgs.transform.position, this.transform.position) < NPC_DIST) {
                    
                    // Co-face them, walkers face each other and then continue.
                    walker.facingTarget = bgs.transform;
                    // Sets facing on both staffers, then stops at the first match so each pairs
                    // with at most one other.
                    bgs.walker.facingTarget = this.transform;
                    
                    // Exit
                    return;
                }
            }
        }
    }
}
