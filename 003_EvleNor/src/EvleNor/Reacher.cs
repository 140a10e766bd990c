/*
 * Makes an avatar reach for a target Transform with one hand through Animator inverse kinematics.
 * StartReaching picks a hand and ramps the IK weight from 0 to 1 over reachTime, and StopReaching
 * ramps it from its current value back to 0 over half that time. OnAnimatorIK applies the weight
 * on each IK pass and starts or stops the reach as the target moves into or out of arm's length.
 * outOfRange, resetTarget and interpolater carry state between these calls, and both shoulder
 * transforms must be set before any of them run.
 */
using UnityEngine;
using System.Collections.Generic;
using EvleNor.Helpers;

namespace EvleNor
{
    public class Reacher : MonoBehaviour
    {
        public Transform target;      
        public bool useClosestHand = false;
        public bool useTargetRotation = false;
        public AvatarIKGoal limb;

        public Animator animator;
        public float reachTime = 0.5f;
        public float armLength = 1.0f;
        /// <summary>
        /// Hysteresis margin, used both for leaving reach range and for switching hands.
        /// </summary>
        public float stickyRange = 0.2f;
        /// <summary>
        /// IK weight ramp; null when no reach or fade is in progress.
        /// </summary>
        public FloatInterpolaterer interpolater = null;

        public Transform leftShoulder;
        public Transform rightShoulder;
        public TouchableObject requester;

        /// <summary>
        /// True once the target has been found out of reach, so OnAnimatorIK keeps testing for its
        /// return into range.
        /// </summary>
        bool outOfRange = false;
        bool resetTarget = false;

        private void Awake()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            if (animator == null)
            {
                Debug.Log("Reacher::Awake:: Could not find an Animator component on " + gameObject.name + ". Cannot function.");
            }
            if (leftShoulder == null)
            {
                Debug.Log("Reacher::Awake:: Left hand of avatar " + gameObject.name + " is unset! Please set this in the inspector.");
            }
            if (rightShoulder == null)
            {
                Debug.Log("Reacher::Awake:: Right hand of avatar " + gameObject.name + " is unset! Please set this in the inspector.");
            }
        }

        /// <summary>
        /// Range uses hysteresis: a reach starts when either shoulder is within armLength and stops
        /// only when both are beyond armLength + stickyRange. With armLength 1.0 and stickyRange
        /// 0.2, a target 1.1 from the nearer shoulder keeps an existing reach but does not start a
        /// new one.
        /// </summary>
        void OnAnimatorIK()
        {
            if (target != null)
            {
                float distLeft = Vector3.Distance(leftShoulder.position, target.position);
                float distRight = Vector3.Distance(rightShoulder.position, target.position);

                if (outOfRange)
                {
                    if (distLeft < armLength || distRight < armLength)
                    {
                        // StartReaching clears outOfRange when it succeeds, so this runs once each
                        // time the target comes back into range.
                        StartReaching(target);
                    }
                    
                } else  if (distLeft > armLength + stickyRange && distRight > armLength + stickyRange)
                {
                    StopReaching();
                    outOfRange = true;
                }

                if (animator != null && interpolater != null)
                {
                    // Re-checks the hand on each pass; a hand switch fades the current reach out.
                    CalculateClosestHand(true);
                    animator.SetIKPosition(limb, target.position);
                    animator.SetIKPositionWeight(limb, interpolater.CurrentValue());
                    if (useTargetRotation)
                    {
                        animator.SetIKRotation(limb, target.rotation);
                        animator.SetIKRotationWeight(limb, interpolater.CurrentValue());
                    }
                    // Once a fade-out has finished at weight 0 the ramp is discarded; the target
                    // is also forgotten only if StopReaching was called with resetTarget.
                    if (!interpolater.isActive() && interpolater.CurrentValue() == 0.0f)
                    {
                        interpolater = null;
                        if (resetTarget)
                            target = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the options and requester before reaching; the requester is deselected if the
        /// reach later switches hands.
        /// </summary>
        public void StartReaching(Transform t, bool useClosestHand, bool useTargetRotation, TouchableObject requester = null)
        {
            this.requester = requester;
            this.useClosestHand = useClosestHand;
            this.useTargetRotation = useTargetRotation;
            StartReaching(t);
        }
        /// <summary>
        /// t must be non-null, since its position is read at once. Out of range, it still becomes
        /// the target, so OnAnimatorIK begins the reach once it comes within armLength.
        /// </summary>
        public void StartReaching(Transform t)
        {
            target = t;
            float distLeft = Vector3.Distance(leftShoulder.position, target.position);
            float distRight = Vector3.Distance(rightShoulder.position, target.position);
            if (distLeft < armLength || distRight < armLength)
            {

                CalculateClosestHand();
                interpolater = new FloatInterpolaterer(Time.time, reachTime, 0.0f, 1.0f);
                outOfRange = false;
            }
            else
            {
                    outOfRange = true;
                StopReaching();
            }
        }

        /// <summary>
        /// Fades from the present weight, so stopping mid-reach causes no jump: at weight 0.6 with
        /// reachTime 0.5, the weight runs from 0.6 to 0 over 0.25.
        /// </summary>
        public void StopReaching(bool resetTarget = false)
        {
            float start = 0.0f;
            if (interpolater != null)
            {
                start = interpolater.CurrentValue();
            }
            interpolater = new FloatInterpolaterer(Time.time, reachTime / 2.0f, start, 0.0f);
            this.resetTarget = resetTarget;
        }

        /// <summary>
        /// Without checkHandChanged the hand on the nearer shoulder is chosen outright, with ties
        /// going to the right hand. With it, the hand changes only when the other shoulder is
        /// closer by more than stickyRange, and the switch stops the reach, clears ContextMenu's
        /// looking-at state and deselects the requester.
        /// </summary>
        protected void CalculateClosestHand(bool checkHandChanged = false)
        {
            if (useClosestHand && target != null)
            {
                float distLeft = Vector3.Distance(leftShoulder.position, target.position);
                float distRight = Vector3.Distance(rightShoulder.position, target.position);

                if (distLeft < distRight)
                {
                    if (checkHandChanged)
                    {
                        if (limb != AvatarIKGoal.LeftHand && distRight - distLeft > stickyRange)
                        {
                            Debug.Log("changing hand from right to left");
                            limb = AvatarIKGoal.LeftHand;
                            StopReaching();
                            ContextMenu.UnsetLookingAt();
                            if (requester != null)
                            {
                                requester.isSelected = false;
                            }
                        }
                    }
                    else
                    {
                        limb = AvatarIKGoal.LeftHand;
                    }
                }
                else
                {
                    if (checkHandChanged)
                    {
                        if (limb != AvatarIKGoal.RightHand && distLeft - distRight > stickyRange)
                        {
                            Debug.Log("changing hand from left to right");
                            limb = AvatarIKGoal.RightHand;
                            StopReaching();
                            ContextMenu.UnsetLookingAt();
                            if (requester != null)
                            {
                                requester.isSelected = false;
                            }
                        }
                    }
                    else
                    {
                        limb = AvatarIKGoal.RightHand;
                    }
               }
            }
        }


        /// <summary>
        /// Returns the point nearest to either shoulder; null entries are skipped, an empty or
        /// all-null list gives null, and on equal distances the earlier point wins.
        /// </summary>
        public Transform FindNearestInteractPoint(List<Transform> interactPoints)
        {
            Transform closest = null;
            float closestDistance = float.MaxValue;
            foreach (Transform t in interactPoints)
            {
                if (t != null)
                {
                    float distLeft = Vector3.Distance(t.position, leftShoulder.position);
                    float distRight = Vector3.Distance(t.position, rightShoulder.position);
                    if (distLeft < closestDistance)
                    {
                        closestDistance = distLeft;
                        closest = t;
                    }
                    if (distRight < closestDistance)
                    {
                        closestDistance = distRight;
                        closest = t;
                    }
                }


            }
            return closest;
        }
    }
}
