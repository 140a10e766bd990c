/*
 * Click- or tap-to-walk for the player avatar on top of the Walker base class. Floor hits from a
 * screen or VR ray become walkTo calls, which build a WalkerDestination, pause mouse look, start
 * the agent and draw the path with a marker and particles. A short lock after each accepted click
 * blocks repeated input. While enabled it adds a RootMotionOverride so animation root motion sets
 * the agent's velocity. In gamer controls it runs only during a walk and hands movement back to
 * PlayerAnimationController when the target is reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;

using EvleNor.Helpers;

namespace EvleNor {
	public class PlayerWalker : Walker {

		public GameObject floorClickIndicator;
		public float interactDistance = 20f;
		public float timeBetweenMovementClicks = 0.2f;
		private bool locked = false;
		private GameObject currentIndicator;

    public bool debugLine = false;
		private LineRenderer line;

    public GameObject pathParticle;
    public bool drawPathParticles = true;
    private List<GameObject> pathParticles;

		public Ray ray;

		public bool topDown = false;

		public bool customWaypointMode = false;

		public WalkerDestination customWalkerDestination;

		void Start() 
		{
      // floor click indicator
			   if(floorClickIndicator == null)
			   {
				   floorClickIndicator = Resources.Load("AuraModular") as GameObject;
		 	   }

			animator = GetComponent<Animator>();
			agent = this.GetComponent<NavMeshAgent>();

      		if (debugLine) {
          		line = gameObject.AddComponent<LineRenderer>();
          		line.SetWidth(0.1f, 0.1f);
				line.enabled = false;
      		}

      		if (drawPathParticles && pathParticle == null) {
          		pathParticle = Resources.Load("PathParticle Sparks") as GameObject;
        	}


			// In gamer controls the walker and agent start off, and walkTo enables the walker when
			// needed.
			if(ControlSettingsMenu.gamerControls)
			{
				this.enabled = false;
				agent.enabled = false;
			}
			else
			{
				this.enabled = true;
				agent.enabled = true;
			}

			// Logs the position at once and then every 5 seconds while the object lives.
			this.InvokeRepeating("LogLocation", 0f, 5f);

			this.sitter = null;

			closerTime = 1f;
		}

		public void LogLocation()
		{
			Globals.sessionManager.LogAction("player at", this.gameObject.transform.position.ToString());
		}

		/// <summary>
		/// Ends a walk: clears the lock, marker and path, unpauses mouse look and disables the
		/// walker.
		/// </summary>
		public override void OnTargetReached() 
		{
			this.StopCoroutine(CheckDistance());
			targetReached = true;
			locked = false;

			if(currentIndicator != null)
			{
				Destroy(currentIndicator);
			}

			clearPathParticles();

      DisableableMouseLook.Unpause();

			// turn off this controller if gamer controllers are enabled as player animation
			// controller will take over!
			if(ControlSettingsMenu.gamerControls)
			{
				this.enabled = false;
				Globals.playerManager.avatar.GetComponent<PlayerAnimationController>().doMovement = true;
			}

			// Without a transform target, target resets to zero.
			if(transformTarget == null)
			{
				target = Vector3.zero;
				transformTarget = null;
			}

			// Setting the speed to zero stops the walk animation.
			if(animator.GetFloat("Speed") != 0f) {
				SetSpeed (0f);
			}

      if (debugLine) {
        line.enabled = false;
      }

			Stop();

			SharedReachLogic();
			this.enabled = false;
		}

		public void DoSimpleControlMovement()
		{
			// Input is ignored during the lock that follows each accepted click.
			if(!locked)
			{
				if(ControlSchemeHandler.isTapping)
				{
					if(customWaypointMode)
					{
						Vector3 pos = doRayScreenPoint(ControlSchemeHandler.startedTouchPosition);

						// doRayScreenPoint returns a non-zero point only in waypoint mode, so that
						// branch stores the spot and returns to the previous menu.
						if(pos != Vector3.zero)
						{
							customWalkerDestination.destX = pos.x;
							customWalkerDestination.destY = pos.y;
							customWalkerDestination.destZ = pos.z;
							customWaypointMode = false;
							Menu.currentlyOpen.openLastMenu();
							return;
						}
					}

					if(!Menu.vrMode)
					{
						doRayScreenPoint(ControlSchemeHandler.startedTouchPosition);
					}
					else
					{
						doRayWorldPoint(ray);
					}

					// Still unlocked means the tap missed the floor, so a walk in progress is
					// stopped when agent speed is above 0.05.
					if(!locked)
					{
						if(agent.speed > 0.05)
						{
							OnTargetReached();
						}
					}
				}
			}
		}

		private Vector3 doRayScreenPoint(Vector2 screenPosition)
		{
			Ray ray = Camera.main.ScreenPointToRay(screenPosition);
			RaycastHit hit = new RaycastHit();

			int layerMask;
			float distToUse = interactDistance;

			if(topDown)
			{	
				//ignore all objects except for the floor for input purposes
				layerMask = 1 << 14;
			}
			else
			{
				//First person, raycast against all layers
				layerMask = 0 << 0;
				// Inverting 0 sets every bit, so the ray tests all layers, but only within 4.5
				// units.
				layerMask = ~layerMask;

				distToUse = 4.5f;
			}

			// Only hits tagged Floor count; other objects stop the ray without starting a walk.
			if(Physics.Raycast(ray, out hit, distToUse, layerMask) && hit.transform.gameObject.tag == "Floor")
			{ 
				StartCoroutine(LockAndTimedRelease(timeBetweenMovementClicks));
				
				if(customWaypointMode)
				{
					return hit.point;
				}
				walkTo(hit.point);
			}

			// Zero also covers a floor hit outside waypoint mode, where walkTo has already run.
			return Vector3.zero;
		}

		private void doRayWorldPoint(Ray ray)
		{
			RaycastHit hit = new RaycastHit();

			int layerMask;
			// The world ray reaches 40 units top-down and 4.5 otherwise.
			float distToUse = 40f;
			if(topDown)
			{	
				//ignore all objects except for the floor for input purposes
				layerMask = 1 << 14;
			}
			else
			{
				//First person, raycast against all layers
				layerMask = 0 << 0;
				layerMask = ~layerMask;

				distToUse = 4.5f;
			}


			if(Physics.Raycast(ray, out hit, distToUse, layerMask) && hit.transform.gameObject.tag == "Floor")
			{ 
				walkTo(hit.point);
			}
		}

		private IEnumerator LockAndTimedRelease(float duration)
		{
			locked = true;
			yield return new WaitForSeconds(duration);
			locked = false;
		}

		/// <summary>
		/// targetRange is how near counts as arrived, 0.65 by default.
		/// </summary>
		public void walkTo(Vector3 t, MonoBehaviour requester = null, float targetRange = 0.65f)
		{
			WalkerDestination wd = WalkerDestination.CreateDefaultInstance();
			wd.SetXYZ(t.x, t.y, t.z);
			wd.targetRange = targetRange;

			if(requester == null)
			{
				requester = this;
			}

			this.enabled = true;

      		if (debugLine) {
        		line.enabled = true;
      		}

  			DisableableMouseLook.Pause();

			// In gamer controls keyboard movement stops for the walk, and OnTargetReached restores
			// it.
			if(ControlSettingsMenu.gamerControls)
			{
				// stop the animator from controlling movement
				Globals.playerManager.avatar.GetComponent<PlayerAnimationController>().doMovement = false;
			}

			// set walk to  target
			SetWalkerDestination(wd);		

			
			// and go
			WalkToCurrentTarget();
			Go(this);

			// independently to the Walker class there needs to be a timer to prevent touch over-input (user feedback)
			StartCoroutine(LockAndTimedRelease(timeBetweenMovementClicks));
			// The path is drawn from agent.path 0.2 seconds after the walk starts.
			StartCoroutine(DelayedActions.Void(0.2f, DrawPath));

			if(floorClickIndicator != null)
			{
				if(currentIndicator != null)
				{
					Destroy(currentIndicator);
				}

				// The marker floats 0.2 units above the clicked point.
				Vector3 indicatorspot = new Vector3(t.x, t.y + 0.2f, t.z);
				currentIndicator = Instantiate(floorClickIndicator, indicatorspot, Quaternion.identity);
			}
		}

    private void DrawPath() {
      DrawPath(agent.path);
    }

    /// <summary>
    /// Each pair of neighbouring path corners gets a line of particles; the first corner only
    /// starts the line.
    /// </summary>
    private void DrawPath(NavMeshPath path)
    {
      if (debugLine) {
        // Use the line render to display the calculated path to the end of the agents moves
        line.SetPosition(0, transform.position);

        line.SetVertexCount(path.corners.Length);
      }

      clearPathParticles();
      pathParticles = new List<GameObject>();

      for(int i = 0; i < path.corners.Length; i++) {
        if (debugLine) {
            line.SetPosition(i, path.corners[i]);
        }

        if (pathParticle != null && i > 0) {
            DrawPathParticles(path.corners[i], path.corners[i-1]);
        }
      }
    }

    private void DrawPathParticles(Vector3 start, Vector3 end, float unitSize = 0.3f, float groundOffset = 0.2f) {
        float distance = Vector3.Distance(start, end);
        // One particle every 0.3 units from the start point, e.g. a 1 unit segment gets four at 0,
        // 0.3, 0.6 and 0.9.
        for(float unit = 0; unit < distance; unit+=unitSize) {
            Vector3 pos = Vector3.Lerp(start,end,unit/distance) + new Vector3(0,groundOffset,0);
            var clone = Instantiate(pathParticle,pos,Quaternion.identity) as GameObject;
            pathParticles.Add(clone);
        }
    }

    /// <summary>
    /// Destroys the particles; the list is replaced on the next DrawPath.
    /// </summary>
    public void clearPathParticles() {
      if (pathParticles != null) {
        foreach(var particle in pathParticles) {
            Destroy(particle);
        }
      }
    }

		/// <summary>
		/// Removing the override stops root motion from setting the agent's velocity.
		/// </summary>
		public void Stop()
		{
			if(rmOverride != null)
			{
				Destroy(rmOverride);
			}
		}

		protected override void OnEnable (){
			base.OnEnable ();
			// Reuses an existing override or adds one, so at most one is attached.
			rmOverride = GetComponent (typeof(RootMotionOverride)) as RootMotionOverride;
			if (rmOverride == null) {
				rmOverride = gameObject.AddComponent<RootMotionOverride> ();
			}
		}

		protected override void OnDisable (){
			base.OnDisable ();
			if (rmOverride != null) {
				Destroy (rmOverride);
			}
		}
	}
}
