using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// Opens when the player avatar or any object tagged "NPC" is within doorOpeningRange, and
    /// closes otherwise.
    /// </summary>
    public class AutomaticSlidingDoor : MonoBehaviour
    {
        /// <summary>
        /// The animator we will affect. If not set, we will check on this GameObject and on a parent.
        /// </summary>
        public Animator animator;

        /// <summary>
        /// The distance for a person to be from the door to open it.
        /// </summary>
        public float doorOpeningRange = 2.5f;

        private byte triggerCount;


        private bool personNearby;

        private void Awake()
        {
            //Fill in animator if not done so in the inspector.
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            //If the animator is still null, try to find on parent.
            if (animator == null)
            {
                animator = GetComponentInParent<Animator>();
            }

            // If the animator is still null, disable the script and leave.
            if (animator == null)
            {
                Debug.Log("AutomaticSlidingDoor::Awake:: Animator was not set in inspector and could not find Animator component on gameobject " +
                    "or in parent. " + gameObject.name + " will not work.");
                enabled = false;
            }

        }

        private void FixedUpdate()
        {
            // Searches the whole scene by tag on every physics step.
            List<GameObject> collidables = GameObject.FindGameObjectsWithTag("NPC").ToList();

            if (Globals.playerManager != null && Globals.playerManager.avatar != null)
            {
                collidables.Add(Globals.playerManager.avatar);
            }

            // Reset each step so the door closes once everyone has left the range.
            personNearby = false;

            foreach (GameObject go in collidables)
            {
                if (Vector3.Distance(go.transform.position, this.transform.position) < doorOpeningRange)
                {
                    animator.SetBool("open", true);
                    personNearby = true;
                }
            }

            if (!personNearby)
            {
                animator.SetBool("open", false);
            }
        }
    }

}
