/*
 * An interactive object that makes the player's avatar reach toward the nearest of its interact
 * points when highlighted and stop reaching when unhighlighted. The avatar's Reacher component is
 * looked up on each call rather than kept from Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    // interactive object that a player's avatar can reach out to
    public class TouchableObject : InteractiveObject
    {
        /// <summary>
        /// When false, highlighting does not start a reach, and unhighlighting does not stop one.
        /// </summary>
        public bool reachOnHighlight = true;
        public List<UnityEngine.Transform> interactPoints = new List<UnityEngine.Transform>();
        public bool useClosestHand = true;
        public bool rotateHand = false;
        public Reacher handReacher;
        public override void Awake()
        {
            base.Awake();
            // Guarantees at least one interact point, the object's own transform, when none were
            // assigned.
            if (interactPoints.Count == 0)
            {
                interactPoints.Add(transform);
            }
        }
        public void StartTouching()
        {
            if (Globals.playerManager.avatar != null)
            {
                // Looked up on each call, so a changed avatar is picked up. Unlike StopTouching,
                // this path does not check playerManager for null.
                handReacher = Globals.playerManager.avatar.GetComponent<Reacher>();
                if (handReacher == null)
                {
                    Debug.Log("TouchableObject::StartTouching:: Can't reach out and touch " + this.gameObject.name + ". No HandReacher component on player avatar.");
                }
                else
                {
                    if(interactPoints != null)
                    {
                        // No reach starts when the Reacher returns no nearest point.
                        Transform nearestInteractPoint = handReacher.FindNearestInteractPoint(interactPoints);
                        if (nearestInteractPoint != null)
                        {
                            handReacher.StartReaching(nearestInteractPoint, useClosestHand, rotateHand, this);
                        }
                    }else
                    {
                        Debug.LogWarning("TouchableObject::StartTouching::interactPoints have not been defined for " + this.gameObject.name, this);
                    }
                }
            }
        }

        public void StopTouching()
        {
            // Returns without logging when there is no player manager or avatar.
            if (Globals.playerManager == null || Globals.playerManager.avatar == null)
            {
                return;
            }
            handReacher = Globals.playerManager.avatar.GetComponent<Reacher>();
            if (handReacher == null)
            {
                Debug.Log("TouchableObject::StartTouching:: Can't reach out and touch " + this.gameObject.name + ". No HandReacher component on player avatar.");
            }
            else
            {
                handReacher.StopReaching(true);
            }
        }

        public override void highlight()
        {
            // An object that is already selected or cannot be interacted with does not trigger a
            // reach.
            if (canInteract && !isSelected && reachOnHighlight)
            {
                StartTouching();
            }
            base.highlight();
        }

        public override void unhighlight()
        {
            // Stops reaching regardless of canInteract or selection, so a reach that has started
            // can always be cancelled.
            if (reachOnHighlight)
            {
                StopTouching();
            }
            base.unhighlight();
        }
    }
}
