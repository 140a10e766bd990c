/*
 * Player-specific sitting and lying: each pose walks the avatar to its target with PlayerWalker,
 * then finishes through the Sitter base class. While walking, mouse look is paused and its facing
 * reset; once the pose completes and no menu is open, it resumes with limited look angles.
 * Steering or heading to another spot cancels the pose through standUp, which restores the full
 * look range and the movement components.
 */
using UnityEngine;
using UnityEngine.AI;
using EvleNor;

namespace EvleNor
{
	[RequireComponent (typeof (PlayerWalker))]
	public class PlayerSitter : Sitter 
	{
		private Transform originalParentNode;

		protected override void LateUpdate ()
		{
			base.LateUpdate();

			// During the approach the view is held forward until the pose completes.
			if(sitInitialised || lieInitialised)
			{
				if(!sitComplete && !lieComplete) 
				{
					DisableableMouseLook.ResetFacing(); 
				}
			}

			if(DisableableMouseLook.mouseLookPaused)
			{
				if(sitComplete || lieComplete)
				{
					// Mouse look resumes only with no menu open, so a menu keeps it paused.
					if(Menu.currentlyOpen == null)
					{
						DisableableMouseLook.Unpause(); 
					}
				}
			}
		}

		protected override void CheckMovement()
		{
			PlayerWalker w = base.gameObject.GetComponent<PlayerWalker>();
			PlayerAnimationController ac = base.gameObject.GetComponent<PlayerAnimationController>();
			if(w != null && targetPoint != null)
			{
				// Cancels when the walker is heading somewhere other than the approach point, or
				// when the player presses a movement key under gamer controls.
				if((!w.targetReached && w.target != intermediateTargetPoint.position) || ac.movementKeyIsPressed)
				{
					standUp();
					Debug.Log("PlayerSitter::CheckMovement::Cancelled Sit");
				}
			}
		}

		public override void SitDown(Transform target = null, InteractiveChair obj = null, float uprightness = 1f)
		{

			occupyingObject = obj;
			if(occupyingObject != null)
			{
				occupyingObject.avatar = this.gameObject;
			}
			currentState = State.SittingDown;
			sitStarted = true;

			// Without a target the avatar sits where it stands.
			if(target == null)
			{ 
				target = this.gameObject.transform; 
			}

			targetPoint = target;
			intermediateTargetPoint = target;

			// The collider is disabled so it does not block the avatar settling onto the chair.
			this.gameObject.GetComponent<Collider>().enabled = false;

			PlayerWalker w = this.gameObject.GetComponent<PlayerWalker>();
			
			if(w != null)
			{
				this.gameObject.GetComponent<PlayerWalker>().enabled = true;

				DisableableMouseLook.Pause();
				// Passes this sitter as requester so arrival reaches WalkerArrived.
				w.walkTo(targetPoint.position, this);
					
				sitInitialised = false;

				lieStarted = false;
				lieComplete = false;

				Globals.sessionManager.LogAction("sat in chair", target.ToString());

				// Narrows horizontal look to ±60 degrees while seated, with the avatar body not
				// turning.
				DisableableMouseLook.minimumX = -60f;
				DisableableMouseLook.maximumX = 60f;

				DisableableMouseLook.rotateAvatar = false;
			}
			else
			{
				Debug.Log("PlayerSitter::sitDown Error: No PlayerWalker available!.");
			}
		}

	public override void LieDown(Transform target = null, Transform intermediateTarget = null, InteractiveChair obj = null)
	{

		occupyingObject = obj;
			if(occupyingObject != null)
			{
				occupyingObject.avatar = this.gameObject;
			}
		
		currentState = State.LayingDown;
		
		if(target == null)
		{ 
			target = this.gameObject.transform; 
		}

		
		// The avatar walks to the intermediate point first, within 0.8 units rather than the
		// default 0.65.
		if(intermediateTarget == null)
		{ 
			intermediateTarget = this.gameObject.transform; 
		}

		targetPoint = target;
		intermediateTargetPoint = intermediateTarget;

		PlayerWalker w = this.gameObject.GetComponent<PlayerWalker>();
		
		if(w != null)
		{
			this.gameObject.GetComponent<PlayerWalker>().enabled = true;
			DisableableMouseLook.Pause();

			w.walkTo(intermediateTarget.position, this, 0.8f);

			Globals.sessionManager.LogAction("lay in bed", target.ToString());

			DisableableMouseLook.minimumX = -60f;
			DisableableMouseLook.maximumX = 60f;
			// Lying also raises the lowest vertical look angle to 30.
			DisableableMouseLook.minimumY = 30f;

			DisableableMouseLook.rotateAvatar = false;
		}

		// Sets sit and lie flags together, so LateUpdate and CheckMovement treat lying as both
		// sitting and lying.
		sitInitialised = false;
		sitStarted = true;
		sitComplete = false;

		lieInitialised = false;
		lieStarted = true;
		lieComplete = false;
	}

		public override void standUp()
		{
			base.standUp();

			// Restores free look of ±720 horizontally and ±60 vertically.
			DisableableMouseLook.minimumX = -720f;
			DisableableMouseLook.maximumX = 720f;

			DisableableMouseLook.minimumY = -60f;
			DisableableMouseLook.maximumY = 60f;

			DisableableMouseLook.rotateAvatar = true;
			DisableableMouseLook.targetRotation = Vector2.zero;

			this.GetComponent<CharacterController>().enabled = true;

			this.GetComponent<NavMeshObstacle>().enabled = true;
			// The agent is on only in simple controls; gamer controls move by CharacterController.
			this.GetComponent<NavMeshAgent>().enabled = !ControlSettingsMenu.gamerControls;

			Globals.sessionManager.LogAction("stood up", "");
		}

		public override void WalkerArrived(Walker pw) 
		{
		
			if(targetPoint != null)
			{
				// Only the lying state drops collision here; sitting keeps it.
				if(currentState == State.Laying)
				{
					// when laying down, temporarily disable collider to avoid getting stuck
				this.GetComponent<CharacterController>().enabled = false;
				this.GetComponent<NavMeshObstacle>().enabled = false;
			}

				base.WalkerArrived(pw);
			}
		}
	}
}
