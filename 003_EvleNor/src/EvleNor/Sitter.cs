using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.AI;

namespace EvleNor
{
    /// <summary>
    /// Drives an NPC through walking to a chair or bed, sitting or lying, and getting up, keeping
    /// its flags in line with the Animator states.
    /// </summary>
    [RequireComponent(typeof(Walker))]
    public class Sitter : MonoBehaviour
    {
        public Transform targetPoint;
        public Transform intermediateTargetPoint;
        protected float uprightness = 1;
        protected float legScale = 1f;
        protected bool sitInitialised;
        protected bool sitStarted;
        protected bool sitComplete;

        protected bool lieInitialised;
        protected bool lieStarted;
        protected bool lieComplete;

        protected Vector3 arrivalPosition;
        protected Quaternion arrivalRotation;
        protected float arrivalTime;

        protected Animator animator;
        protected InteractiveChair occupyingObject;
        protected bool objectIsBed = false;

        //Anti-bug stuff
        protected float timeStartedStanding;

        private void Awake()
        {
            // This is scaled by (1 - uprightness) when the seated position is set, so a fully
            // upright sit (1) adds no offset and 0 adds the whole offset.
            uprightOffset = new Vector3(0.1f, -0.01f, 0.1f);
            animator = GetComponent<Animator>();
            if (animator == null)
            {
                Debug.LogError("Sitter::Awake::No Animator found on " + gameObject.name, gameObject);
            }
            walker = GetComponent<Walker>();
            agent = GetComponent<NavMeshAgent>();
        }

        protected Walker walker;
        protected NavMeshAgent agent;

        protected Vector3 uprightOffset;

        protected State currentState;
        protected enum State
        {
            Standing, Sitting, Laying, GettingUp, LayingDown, SittingDown
        }

        protected virtual void LateUpdate()
        {
            if (!enabled || !gameObject.activeInHierarchy || targetPoint == null)
            {
                return;
            }

            //Check if we need to bail. We don't want to take some of these actions if, for example, we were in the middle of approaching a target but the user jumped in to trigger something.
            if (sitStarted || lieStarted)
            {
                // Starting to sit or lie and then being sent elsewhere cancels it through standUp.
                CheckMovement();
            }

            //Uninitialised sitting occurs when the NPC has just arrived at the chair and is still facing in the wrong direction.
            if (sitInitialised && !animator.GetBool("sitting_chair"))
            {
                //This is for when a user hits "stand-up" on a multiple choice UI dialog
                standUp();
            }
            else if (!sitInitialised && !lieInitialised && (animator.GetCurrentAnimatorStateInfo(0).IsName("StandToSit") || animator.GetCurrentAnimatorStateInfo(0).IsName("LieDownInBed")))
            {
                //When the NPC has reached the chair/bed and has just started their animation we establish our location
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("StandToSit")) { sitInitialised = true; }
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("LieDownInBed")) { lieInitialised = true; }
            }
            else if (sitInitialised && (!animator.GetCurrentAnimatorStateInfo(0).IsName("SitIdle") && !animator.GetNextAnimatorStateInfo(0).IsName("SitIdle")))
            {
                //This just realigns the NPC to where they should be if they are sitting
                transform.rotation = Quaternion.Lerp(arrivalRotation, targetPoint.rotation, Time.time - arrivalTime);
                // The Lerp factor is seconds since arrival, so the realignment reaches the seat in
                // one second and then stays clamped there.
                transform.position = Vector3.Lerp(arrivalPosition, targetPoint.position + ((1f - uprightness) * uprightOffset), Time.time - arrivalTime);
            }
            else if (lieInitialised && (currentState == State.Laying) && (!animator.GetCurrentAnimatorStateInfo(0).IsName("LieIdle") && !animator.GetNextAnimatorStateInfo(0).IsName("LieIdle")))
            {
                //This just realigns the NPC to where they should be if they are lying down
                transform.rotation = Quaternion.Lerp(arrivalRotation, targetPoint.rotation, Time.time - arrivalTime);
                transform.position = Vector3.Lerp(arrivalPosition, targetPoint.position, Time.time - arrivalTime);
            }
            else if (sitInitialised && !sitComplete)
            {
                //This turns off unnecessary reoutines after the realignment phase is complete by setting flags to true
                sitComplete = true;
            }
            else if (lieInitialised && !lieComplete)
            {
                InteractiveBed lieObj = occupyingObject as InteractiveBed;
                if (lieObj != null)
                {
                    if (lieObj.HasBlanket())
                    {
                        GameObject actor = walker.gameObject;
                        if (actor != null)
                        {
                            //Make the NPC shorter if they are underneith a blanket
                            ScaleLegs(actor, 0.5f);
                        }
                    }
                }

                //This turns off unnecessary reoutines after the realignment phase is complete by setting flags to true
                lieComplete = true;
            }

            // This runs after the branches above on every frame while getting up.
            if (currentState == State.GettingUp)
            {
                float n = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

                if (legScale < 1f)
                {
                    //Return the leg scale to default when we are getting up
                    ScaleLegs(walker.gameObject, 1f);
                }

                if (animator.GetCurrentAnimatorStateInfo(0).IsName("GetUpFromBed") || animator.GetCurrentAnimatorStateInfo(0).IsName("SitToStand"))
                {
                    // From 0.4 to 0.95 of the get-up clip, the NPC is eased toward the exit point
                    // on the horizontal plane, keeping its own height.
                    if (n < 0.95f)
                    {
                        // This is 0 until n passes 0.8, then at most 0.15 before 0.95, so it
                        // always stays under 0.8 here.
                        float vectorLerp = Mathf.Max(n - 0.8f, 0f);
                        if (vectorLerp < 0.8f && n > 0.4f)
                        {
                            //We translate the NPC towards the exit point before their animation completes
                            Vector3 initPos = transform.position;
                            // Each frame moves n*0.1 of the remaining distance; at n = 0.5 that is
                            // 5 percent per frame.
                            transform.position = Vector3.Lerp(transform.position, new Vector3(targetPoint.position.x, transform.position.y, targetPoint.position.z), n * 0.1f);

                            Vector3 translate = transform.position - initPos;
                            float sign = 1f;
                            // The turn direction depends on which side of the body the step went,
                            // so the NPC turns toward the way it is moving.
                            if (Vector3.Dot(transform.right, translate) > 0f)
                            {
                                sign = -1f;
                            }

                            //If they are getting up from a bed, we also rotate them to a standing rotation
                            if (objectIsBed)
                            {
                                transform.Rotate(Vector3.up, Time.deltaTime * sign * -50f * n);
                            }
                        }
                        else if (n > 0.4f)
                        {
                            transform.position = Vector3.Lerp(transform.position, targetPoint.position, vectorLerp);
                        }
                    }
                    else if (n >= 0.95f)
                    {
                        //Return the NPC to default position and the walker to their last target
                        currentState = State.Standing;
                        // Clearing targetPoint makes LateUpdate return early from the next frame
                        // on.
                        targetPoint = null;

                        //Return control
                        if (GetType() != typeof(PlayerSitter) || !ControlSettingsMenu.gamerControls)
                        {
                            if (walker.transformTarget != null)
                            {
                                walker.SetTarget(walker.transformTarget, this);
                            }
                            else
                            {
                                walker.SetTarget(walker.target, this);
                            }
                        }
                    }
                }
            }
        }

        protected virtual void CheckMovement()
        {
            Walker currentWalker = gameObject.GetComponent<Walker>();
            if (currentWalker != null)
            {
                // The sit is cancelled only when the walker is heading somewhere other than the
                // approach point.
                if (intermediateTargetPoint != null)//If we have no target, we can barrel on and keep sitting presumably
                {
                    if (!currentWalker.targetReached)
                    {
                        //If the walker is not currently stopped
                        if (currentWalker.target != intermediateTargetPoint.position)
                        {
                            //If we are not at the point where we can comfortably get up
                            //Cancel the sitting
                            standUp();
                            Debug.Log("Sitter::CheckMovement::Cancelled Sit");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// uprightness runs from 0 to 1 and feeds the Animator's sitting_upright value and the seat
        /// offset.
        /// </summary>
        public virtual void SitDown(Transform target = null, InteractiveChair obj = null, float uprightness = 1f)
        {
            //If the avatar is already occupying an object
            if (occupyingObject != null)
            {
                //Forcibly stand up
                standUp();
            }

            //Set the new object
            occupyingObject = obj;
            objectIsBed = false;
            if (occupyingObject != null)
            {
                occupyingObject.avatar = gameObject;
            }

            currentState = State.SittingDown;

            //If no target, just sit where they are
            if (target == null)
            {
                target = gameObject.transform;
            }

            this.uprightness = uprightness;
            intermediateTargetPoint = target;
            targetPoint = target;

            //Return active control to the walker
            Walker currentWalker = gameObject.GetComponent<Walker>();
            if (currentWalker != null)
            {
                currentWalker.enabled = true;
                // The walker counts as arrived within 1.5 units, and WalkerArrived then snaps the
                // NPC onto the seat.
                currentWalker.walkerDestination.targetRange = 1.5f;
                currentWalker.targetReached = false;
                currentWalker.SetTarget(targetPoint, this);
            }

            sitInitialised = false;
            sitStarted = true;
            lieInitialised = false;
            lieStarted = false;
            lieComplete = false;
        }

        public virtual void LieDown(Transform target = null, Transform intermediateTarget = null, InteractiveChair obj = null)
        {
            //If the avatar is already occupying an object
            if (occupyingObject != null)
            {
                //Forcibly stand up
                standUp();
            }

            //Set the new object
            occupyingObject = obj;
            if (occupyingObject != null)
            {
                //Set the object occupied
                occupyingObject.avatar = gameObject;
            }

            objectIsBed = true;
            currentState = State.LayingDown;

            //If no target, just sit where they are
            if (target == null)
            {
                target = gameObject.transform;
            }

            //If no target, just sit where they are
            if (intermediateTarget == null)
            {
                intermediateTarget = gameObject.transform;
            }

            intermediateTargetPoint = intermediateTarget;
            targetPoint = target;

            //Return active control to the walker, to give NPCs the ability to roam whilst standing
            Walker currentWalker = gameObject.GetComponent<Walker>();

            if (currentWalker != null)
            {
                currentWalker.enabled = true;
                currentWalker.walkerDestination.targetRange = 1.5f;
                // The walker heads for the approach point, not the bed itself; WalkerArrived later
                // places the NPC on targetPoint.
                currentWalker.SetTarget(intermediateTarget.position, this);
            }

            sitInitialised = false;
            sitStarted = false;
            sitComplete = false;
            lieStarted = true;
            lieInitialised = false;
            lieComplete = false;
        }

        protected void ScaleLegs(GameObject actor, float size)
        {
            if (actor != null)
            {
                //Scale legs to make NPCs smaller under blanket as a placeholder for lying down
                Transform leftleg = actor.transform.FindRecursively(x => x.name == "mixamorig:LeftUpLeg");
                Transform rightleg = actor.transform.FindRecursively(x => x.name == "mixamorig:RightUpLeg");
                leftleg.localScale = new Vector3(size, size, size);
                rightleg.localScale = new Vector3(size, size, size);

                legScale = size;
            }
        }

        public virtual void standUp()
        {
            //If we're getting up from bed, we need to give a rotation to make sure the walking animation doesn't trigger in any weird way.
            if (currentState == State.Laying)
            {
                // Going back to the rotation from before lying keeps the walk animation from
                // starting at the lying angle.
                transform.rotation = arrivalRotation;
                timeStartedStanding = Time.time;
            }

            currentState = State.GettingUp;

            //Remove all parameters from the NPC, causing them to play the animation and leave.
            gameObject.GetComponent<Animator>().SetFloat("sitting_upright", 0);
            gameObject.GetComponent<Animator>().SetBool("sitting_chair", false);
            gameObject.GetComponent<Animator>().SetBool("lying", false);

            targetPoint = null;

            //Clear the flags for stopping coroutines
            sitInitialised = false;
            sitStarted = false;
            sitComplete = false;
            lieInitialised = false;
            lieStarted = false;
            lieComplete = false;

            InteractiveChair iChair = occupyingObject as InteractiveChair;
            if (iChair != null)
            {
                // Chairs give an exit point, which the get-up code in LateUpdate moves toward;
                // without one, targetPoint stays null and that code never runs.
                targetPoint = iChair.exitMountPoint.transform;
            }

            //Free up the object
            if (occupyingObject != null && occupyingObject.avatar == gameObject)
            {
                occupyingObject.avatar = null;
            }

            ScaleLegs(walker.gameObject, 1f);
        }

        public void standUpAndCallbackWalker()
        {
            standUp();
        }

        //This is called from walker
        public virtual void WalkerArrived(Walker w)
        {
            if (targetPoint != null)
            {
                //Turn off navmesh, it will be impossible to sit otherwise without weird repositioning
                agent.enabled = false;

                //If laying down
                if (currentState == State.LayingDown)
                {
                    //We're still in laying phase, so we do a couple of things here primarily to set NPC in place.
                    currentState = State.Laying;
                    // The NPC snaps straight onto the bed, while a sitter is eased onto the chair
                    // by LateUpdate.
                    transform.position = targetPoint.position;
                    transform.rotation = targetPoint.rotation;
                    //Start animation
                    gameObject.GetComponent<Animator>().SetBool("lying", true);
                }

                if (currentState == State.SittingDown)
                {
                    //Start animation
                    gameObject.GetComponent<Animator>().SetBool("sitting_chair", true);

                    //Allow rotation of upper body
                    gameObject.GetComponent<Animator>().SetFloat("sitting_upright", uprightness);
                    currentState = State.Sitting;
                }

                // This is where the seat realignment Lerp starts.
                arrivalPosition = gameObject.transform.position;
                arrivalRotation = gameObject.transform.rotation;
                arrivalTime = Time.time;
            }
        }

        public virtual bool isSittingOrLaying()
        {
            //If the NPC is currently sitting or laying down
            return currentState == State.Sitting || currentState == State.Laying;
        }

        public virtual bool isSitting()
        {
            //If the NPC is currently sitting down
            return currentState == State.Sitting;
        }

        /// <summary>
        /// This also counts the walk toward the bed, unlike isSittingOrLaying.
        /// </summary>
        public virtual bool isLaying()
        {
            //If the NPC is currently laying down
            return currentState == State.Laying || currentState == State.LayingDown;
        }
    }
}
