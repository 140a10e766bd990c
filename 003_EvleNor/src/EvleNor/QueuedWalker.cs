/*
 * Walks a Walker through an ordered list of waypoints. At each one it can pause for an arrival
 * animation or a fixed wait, then advances, wraps to the first, destroys itself, or stops. The
 * locked flag makes repeated arrival callbacks during a pause trigger only one advance.
 * arrivalAnimations is indexed by currentWaypoint, parallel to queuedWaypoints.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class QueuedWalker : Walker
    {
        public Transform[] queuedWaypoints;
        /// <summary>
        /// Index into queuedWaypoints that Go and NextWaypoint use to pick the target.
        /// </summary>
        public int currentWaypoint;

        public bool loop = true;
        public bool animateOnArrival;

        /// <summary>
        /// Seconds paused at a waypoint that has no arrival animation.
        /// </summary>
        public float defaultWaitTime = 1f;
        public

        Helpers.AnimationOverrider[] arrivalAnimations;
        /// <summary>
        /// Set on arrival and cleared when the pause ends, so the waypoint advances only once.
        /// </summary>
        bool locked = false;

        // Start is called before the first frame update
        void Start()
        {
            // Turns every overrider off so none plays before its waypoint is reached.
            if (arrivalAnimations != null)
            {
                foreach (Helpers.AnimationOverrider ao in arrivalAnimations)
                {
                    if (ao != null)
                    {
                        ao.enabled = false;
                    }
                }
            }
        }

        public override void Go(MonoBehaviour requester = null)
        {
            if (requester != null)
            {
                requestingScript = requester;
            }
            SetTarget(queuedWaypoints[currentWaypoint].position);
            agent.SetDestination(target);
        }

        public override void OnTargetReached()
        {
            if (!locked)
            {
                locked = true;
                if (animateOnArrival)
                {
                    // Started by name; the coroutine calls NextWaypoint after its pause.
                    StartCoroutine("ArrivalAnimation");
                }
                else
                {
                    NextWaypoint();
                }
            }
            // Runs on every arrival callback, locked or not.
            SharedReachLogic();
        }

        public void NextWaypoint()
        {
            locked = false;

            Debug.Log("Proceeding to next waypoint.");
            // With 3 waypoints at index 2 there is no next one; disappearOnArrival is checked
            // before loop.
            if (queuedWaypoints.Length > currentWaypoint + 1)
            {
                currentWaypoint += 1;
                SetTarget(queuedWaypoints[currentWaypoint].position);
            }
            else
            {
                if (disappearOnArrival)
                {
                    Destroy(gameObject);
                }
                else if (loop)
                {
                    currentWaypoint = 0;
                    SetTarget(queuedWaypoints[currentWaypoint].position);
                }
                else
                {
                    // With neither option set, the walker stops: the target is zeroed and Speed
                    // goes to 0.
                    target = Vector3.zero;
                    animator.SetFloat("Speed", 0f);
                }
            }
        }

        protected IEnumerator ArrivalAnimation()
        {
            if (arrivalAnimations[currentWaypoint] != null)
            {
                Stop();
                arrivalAnimations[currentWaypoint].enabled = true;
                // Waits for the length the overrider reports, then turns it off again.
                float length = arrivalAnimations[currentWaypoint].lengthOfCurrentAnimation(0);
                yield return new WaitForSeconds(length);
                arrivalAnimations[currentWaypoint].enabled = false;
                locked = false;
                NextWaypoint();
            }
            else
            {
                Stop();
                yield return new WaitForSeconds(defaultWaitTime);
                locked = false;
                NextWaypoint();
            }
        }
    }
}
