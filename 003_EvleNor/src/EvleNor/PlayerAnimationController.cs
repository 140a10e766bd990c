/*
 * Drives the avatar's Animator from keyboard axes while gamer controls are on, and feeds it the
 * measured CharacterController speed and the horizontal mouse movement every frame.
 * PlayerManager's walker and PlayerWalker turn doMovement off and on again, so that the animator
 * and the click-to-walk walker take turns moving the avatar. movementKeyIsPressed is read by
 * PlayerSitter to cancel a sit when the player steers.
 */
using UnityEngine;
using System.Collections;
using EvleNor.Helpers;

namespace EvleNor
{

	public class PlayerAnimationController : MonoBehaviour {

		public Animator animator;
		public bool doMovement = true;
		protected bool canAction = true;
		protected int punchesThrown = 0;

		public float speedMultiplier = 1f;

		public bool movementKeyIsPressed = false;
		
		// Use this for initialization
		void Start () {
			animator = this.transform.GetComponent<Animator>();

			if(animator == null)
			{
				// try to get animator in children (usually for player models with complex skeletons)
				animator = this.transform.GetComponentInChildren<Animator>();
			}

			if(animator == null)
			{
				Debug.LogError("PlayerAnimationController::Start::Couldn't find animator component on the player.");
			}
		}
		
		// Update is called once per frame
		void Update () {

			// Only gamer controls report key presses, so in simple controls a sit is never
			// cancelled by this flag.
			if(ControlSettingsMenu.gamerControls == false)
			{
				movementKeyIsPressed = false;
			}

			if(doMovement && ControlSettingsMenu.gamerControls)
			{

				float xPos = Input.GetAxis("Horizontal");
				float yPos = Input.GetAxis("Vertical") * speedMultiplier;

				// Sprint scales both axes by 1.2, e.g. vertical 1.0 becomes 1.2.
				if(Input.GetButton("Sprint"))
				{
					yPos *= 1.2f;
					xPos *= 1.2f;
				}

				// The summed magnitude must pass 0.02 to count as a press: x 0.01 plus y 0.005 is
				// 0.015, so it reads as not pressed.
				if(Mathf.Abs(xPos) + Mathf.Abs(yPos) > 0.02f)
				{
					movementKeyIsPressed = true;
				}
				else
				{
					movementKeyIsPressed = false;
				}

				animator.SetFloat("Speed", yPos);
				animator.SetFloat("Direction", xPos);

				// Forward input clears the sitting and lying poses so the avatar leaves them when
				// walking.
				if(yPos > 0f)
				{
					animator.SetBool("sitting_chair", false);
					animator.SetBool("lying", false);
				}
			}


			// This is the squared speed, e.g. 2 m/s gives 4.
			float a = Mathf.Abs (this.GetComponent<CharacterController> ().velocity.sqrMagnitude);
			animator.SetFloat ("ActualSpeed", a);

			animator.SetFloat ("yRotation", Input.GetAxis ("Mouse X"));
		}

		/// <summary>
		/// Blocks actions for 0.2 seconds, after which CanAction restores the flag.
		/// </summary>
		void CantAction()
		{
			canAction = false;
			StartCoroutine(DelayedActions.Void (0.2f, CanAction));
		}

		void CanAction()
		{
			canAction = true;
		}

		public void StopMovement()
		{
			doMovement = false;
			if(animator != null)
			{
				animator.SetFloat("Speed", 0f);
				animator.SetFloat("Direction", 0f);
			}
		}
		
		/// <summary>
		/// Holds the bool true for exactly one frame, acting like a trigger.
		/// </summary>
		IEnumerator TriggerAnimatorBool(string name)
		{
			animator.SetBool(name, true);
			yield return null;
			animator.SetBool(name, false);
		}
		
		IEnumerator TriggerAnimatorBool(string name, float duration)
		{
			animator.SetBool(name, true);
			yield return new WaitForSeconds(duration);
			animator.SetBool(name, false);
		}
	}
}
