/*
 * Drives a door's Animator "Open" bool from menu actions, playing an optional sound and swapping
 * the default action between open and close to match the door's state. Awake finds the Animator on
 * this object or its nearest ancestor and seeds the animator and default action from the inspector
 * values. getMenuOptions exposes OpenDoor and CloseDoor, which route through DoOpen and DoClose,
 * and each successful toggle starts TestNSet to block further interaction briefly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EvleNor
{
	public class OpenableDoor : TouchableObject
	{
		private bool initialised;
		public AudioClip openSound;
		public AudioClip closeSound;

		public Animator animator;

		public string openAnimation = "OpenDoor";
		public string closeAnimation = "CloseDoor";

		public bool open;
		public bool openOtherWay;

		public bool locked;

		/// <summary>
		/// Awake this instance.
		/// Find the animator and set its initial state.
		/// </summary>
		protected void Awake()
		{   
			base.Awake ();

            // Grab the animator.
            if (animator == null)
                animator = gameObject.GetComponent<Animator>();
            // find animator in parents
            if (animator == null)
            {
                // Climbs one parent at a time and stops at the first ancestor that has an
                // Animator, or at the root.
                Transform  curr = this.transform;
                while (curr.parent != null && animator == null)
                {
                    curr = curr.parent;
                    animator = curr.GetComponent<Animator>();
                }
            }
            if (animator == null)
            {
                Debug.Log("OpenableDoor::Awake::Couldn't find an animator for openable door " + name);
            }

            // default behaviour logic
            if (defaultBehaviour == null || defaultBehaviour.Equals("") || defaultBehaviour.Equals("examine"))
            {
                if (open)
                    defaultBehaviour = "close";
                else
                    defaultBehaviour = "open";
            }

            if (animator != null)
            {
                animator.SetBool("OpenOtherWay", openOtherWay);
                animator.SetBool("Open", open);
            }
        }
	

		// Use this for initialization
		void Start ()
		{
            // Sets the Open bool again when Start runs, which Unity does after every Awake has
            // been called.
            if (animator != null)
                animator.SetBool("Open", open);
		}

        protected void DoOpen()
        {
            // Locked doors ignore open requests, as do requests that arrive while TestNSet has
            // canInteract cleared.
            if (canInteract && !locked)
            {
                if (!open && !locked)
                {
                    animator.SetBool("Open", true);
                    open = true;
                    if (openSound != null && GetComponent<AudioSource>() != null && !GetComponent<AudioSource>().isPlaying)
                    {
                        audioSource.clip = openSound;
                        audioSource.Play();
                    }
                    if (defaultBehaviour.Equals("open"))
                        defaultBehaviour = "close";
                    // Blocks the next toggle for 0.2 seconds of scaled game time, so a repeated
                    // click cannot undo the door straight away.
                    StartCoroutine(TestNSet());
                }
            }
        }

        public IEnumerator TestNSet()
        {
            canInteract = false;
            yield return new WaitForSeconds(0.2f);
            canInteract = true;
        }

        protected void DoClose()
        {
            // Closing is not gated by locked, so an open locked door can still be closed.
            if (canInteract)
            {
                if (open)
                {
                    animator.SetBool("Open", false);
                    if (closeSound != null && GetComponent<AudioSource>() != null && !GetComponent<AudioSource>().isPlaying)
                    {
                        audioSource.clip = closeSound;
                        audioSource.Play();
                    }
                    open = false;
                    if (defaultBehaviour.Equals("close"))
                        defaultBehaviour = "open";
                    StartCoroutine(TestNSet());
                }
            }
        }

        public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, System.Func<InteractiveObject, string>> returnDict = new Dictionary<string, System.Func<InteractiveObject, string>>();
            // With fetchAll every option is listed whatever the state; otherwise exactly one of
            // "open" and "close" appears, chosen by the open flag.
            if (canExamine | fetchAll)
                returnDict.Add("examine", examine);
            if (canSmell | fetchAll)
                returnDict.Add("smell", smell);
            if (!open | fetchAll)
                returnDict.Add("open", OpenDoor);
            if (open | fetchAll)
                returnDict.Add("close", CloseDoor);
            return returnDict;

        }

        /// <summary>
        /// Returns an empty string so the method fits the Func&lt;InteractiveObject, string&gt;
        /// values of the menu dictionary; the target is not used.
        /// </summary>
        public string OpenDoor(InteractiveObject target = null)
        {
            DoOpen();
            return "";
        }

        public string CloseDoor(InteractiveObject target = null)
        {
            DoClose();
            return "";
        }
    }
}
