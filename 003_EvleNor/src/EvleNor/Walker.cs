/*
 * Moves a character with a NavMeshAgent toward a point or a followed transform, turns it, opens
 * doors in its way, drives look-at and hand IK, and reports arrival. SetTarget or Go gives the
 * agent a destination and starts CheckDistance; FixedUpdate then measures the distance each
 * physics step, re-targets a moving transform, and calls OnTargetReached or OnTargetClose by
 * walkerDestination's ranges. Arrival is also forced by CheckDistance when the walker stalls or is
 * far from the camera, and by Locomote after maxTime. OnTargetReached raises scenario events,
 * stops or destroys the walker, and sends WalkerArrived to the requesting script.
 */
using System.Collections;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;


namespace EvleNor {
	[RequireComponent( typeof( NavMeshAgent ) )]
	[RequireComponent( typeof( Animator ) )]
	public class Walker : MonoBehaviour {
		/// <summary>
		/// Decremented by despawn; the disappearOnArrival path decrements
		/// PedestrianSpawner.SPAWNED_PEDESTRIANS instead.
		/// </summary>
		public static int spawnedPedestrians = 0;
		public static int maxPedestrians = 20;
		public static float rotationSpeed = 9;
		protected RootMotionOverride rmOverride;

		public Vector3 target = Vector3.zero;
		public Transform transformTarget;
		public Transform facingTarget;
		public Transform lookTarget;
		public Transform nextLookTarget;
		protected FloatInterpolaterer lookWeight;
		public float startingTargetRange;
		public float startingNearbyRange;
		public float doorOpenDistance = 2;
		public float maxSpeed = .98f;
		public float rotationRange = 3f;
		protected float maxLookDistance = 4f;
		public float maxTime = 60f;
		public float closerTime = 3f;
		public float minChange = 0.6f;
		public bool useRootMotion = true;
		public bool disappearOnArrival = false;
		private bool despawning = false;

		/// <summary>
		/// DoorRay runs once every this many FixedUpdate steps; doorRayOffset staggers which step
		/// each walker uses.
		/// </summary>
		private int doorRayFrequency = 5;

		public Animator animator;
		public NavMeshAgent agent;


		public float startingMaxSpeed;
		protected bool rotating, looking, resetting;
		/// <summary>
		/// Script that asked for the current walk; it gets a WalkerArrived message on arrival and
		/// is then cleared.
		/// </summary>
		protected MonoBehaviour requestingScript;
		public bool targetReached = false;

		protected float startTime;
		protected Vector3 lastPosition;
		protected InteractiveNPC npc;

		public float maxDistanceToCamera = 500f;
	    public NavMeshObstacle obstacle;
	    private int doorRayOffset;
	    private int physicsSteps;
		protected AttackableEntity attackableEntity;
		protected Sitter sitter;
		protected Transform leftHandTarget;
		protected Transform rightHandTarget;

		public WalkerDestination walkerDestination;

		protected virtual void Awake() {
			npc = GetComponent<InteractiveNPC>();

			animator = GetComponent<Animator>();
			if( animator == null ) {
				Debug.LogError( "Walker::Awake::" + gameObject.name + "::Could not find an animator component" );
			}

			// navmesh
			agent = GetComponent<NavMeshAgent>();

			if( agent == null ) {
				Debug.LogError( "Walker::Awake::" + gameObject.name + "::Could not find a NavMeshAgent component" );
			} else {
				// The agent stays off until SetTarget or Go switches it on for a walk.
				agent.enabled = false;

			}

			obstacle = GetComponent<NavMeshObstacle>();
			if( obstacle != null ) {
				// Awake runs before OnEnable, which turns the obstacle off again; OnDisable turns
				// it back on so an inactive walker still blocks other agents.
				obstacle.enabled = true;
			}
			// Without an assigned destination a default one is built, keyed by the NPC id or
			// "player"; its ranges become the starting ranges below.
			if( walkerDestination == null ) {
				string id = "player";
				if( npc != null ) {
					id = npc.npcID;
				}
				walkerDestination = WalkerDestination.CreateInstance<WalkerDestination>().SetParameters( id, "", 1f, 0, false, false, "", 2f, 1.2f, false, false, "", 0, 0, 0 );
			}
			startingMaxSpeed = maxSpeed;
			startingNearbyRange = walkerDestination.nearbyRange;
			startingTargetRange = walkerDestination.targetRange;

			rmOverride = GetComponent<RootMotionOverride>();


			if( GetComponent<Footsteps>() == null ) {
				gameObject.AddComponent<Footsteps>();
			}

			// Integer Random.Range excludes the maximum, so the offset is 0 to doorRayFrequency -
			// 1; e.g. 3 makes the first door ray fire on the second step, then every fifth.
			doorRayOffset = Random.Range( 0, doorRayFrequency);
			physicsSteps = doorRayOffset;
			attackableEntity = GetComponent<AttackableEntity>();
		}

		void Start() {
			sitter = GetComponent<Sitter>();
			// Starts walking at once if target was already set before Start, e.g. in the
			// inspector.
			Go();
	    }

	    protected virtual void OnEnable() {
	        if (obstacle != null) {
	            obstacle.enabled = false;
	        }
	    }

	    protected virtual void OnDisable() {
	        if (agent != null) {
	            agent.enabled = false;
	        }

	        if (obstacle != null) {
	            obstacle.enabled = true;
	        }
	        StopCoroutine(CheckDistance());
	    }

		/// <summary>
		/// Every closerTime seconds while not arrived, compares the position with the previous
		/// check: moving less than minChange (e.g. 0.4 units in 3 s against 0.6) or being farther
		/// than maxDistanceToCamera from the main camera ends the walk through OnTargetReached;
		/// otherwise a fresh copy of the coroutine is started.
		/// </summary>
		protected System.Collections.IEnumerator CheckDistance() {
			if( targetReached == false ) {
				yield return new WaitForSeconds( closerTime );

				if( targetReached == false ) {
					Vector3 heading = transform.position;
					if( PlayerManager.mainCamera != null && Vector3.Distance(heading, PlayerManager.mainCamera.transform.position) > maxDistanceToCamera ) {
						OnTargetReached();
					}
					if( Mathf.Abs(Vector3.Distance( heading, lastPosition )) < minChange ) {
						Debug.Log( "Walker::CheckDistance:: " + gameObject.name + " Not getting any closer. Giving up. [" + (Vector3.Distance( heading, target ).ToString()) + "] units away. Target Range was " + walkerDestination.targetRange.ToString() + " closerTime was " + closerTime.ToString() );
						OnTargetReached();
					}
					lastPosition = heading;
					if( targetReached == false ) {
						StartCoroutine( CheckDistance() );
					}
				}
			}
		}

		public virtual void Go() {
			Go( null );
		}

		public virtual void Go(MonoBehaviour requester = null ) {
			if( requester != null ) {
				requestingScript = requester;
			}

			// A target of Vector3.zero makes Go do nothing, apart from replacing requestingScript
			// when a requester is given.
			if( target != Vector3.zero ) {
				// Stop destroys the RootMotionOverride, so each new walk adds it back when root
				// motion is wanted.
				if( rmOverride == null && useRootMotion ) {
					rmOverride = gameObject.AddComponent<RootMotionOverride>();
				}
				agent.enabled = true;
				if( !agent.SetDestination( target ) ) {
					Debug.Log( "Walker::Go:: " + name + ":: Couldn't set destination?" );
				}
				targetReached = false;
				facingTarget = null;
				agent.isStopped = false;
				startTime = Time.time;
				lastPosition = transform.position;
				// Drops any earlier CheckDistance chain so only one runs for this walk.
				StopAllCoroutines();
				StartCoroutine( CheckDistance() );
			}
		}

		public void Stop() {
			if( rmOverride != null ) {
				Destroy( rmOverride );
			}
			if( agent.isActiveAndEnabled ) {
				agent.isStopped = true;
			}
			targetReached = true;
		}

		void FixedUpdate() {
			if (!enabled || !gameObject.activeInHierarchy) return;
			if( attackableEntity != null && attackableEntity.dead == true ) {
				return;
			}
			// A zero target means no walk is active, so only facing, door rays and locomotion run
			// below.
			if( target != Vector3.zero ) {
				float dist;
				// When following a transform, distance is taken to its live position, since target
				// may still hold an older one.
				if( transformTarget != null ) {
					dist = Vector3.Distance( transform.position, transformTarget.position );
				} else {
					dist = Vector3.Distance( transform.position, target );
				}

				// A followed transform that has moved and is still beyond nearbyRange gets a fresh
				// path to its new position.
				if( transformTarget != null && ( target != transformTarget.position && dist > walkerDestination.nearbyRange ) ) {
					target = transformTarget.position;
					Go();
				}

				// targetRange is tested first, so inside both ranges the walk ends rather than
				// only being reported close.
				if( !targetReached && dist < walkerDestination.targetRange ) {
					OnTargetReached();
				} else if( !targetReached && dist < walkerDestination.nearbyRange ) {
					OnTargetClose();
				}

				// After arriving at a followed transform, the walk restarts once it moves beyond
				// the larger of the two ranges; SetTarget also restores transformTarget.
				if( targetReached && transformTarget != null && dist > Mathf.Max( walkerDestination.nearbyRange, walkerDestination.targetRange ) ) {
					SetTarget( transformTarget, requestingScript );
					Go();
				}
			}
			Facing();
			physicsSteps++;
			if ( physicsSteps >= doorRayFrequency ) {
				DoorRay();
				physicsSteps = 0;
		    }
			Locomote();
		}

		/// <summary>
		/// Look weight is driven by a FloatInterpolaterer from 0 to 1 over .3 while lookTarget is
		/// within maxLookDistance and back toward 0 when it leaves; a switch asked for by
		/// SetLookTarget waits until the fade-out reaches 0.
		/// </summary>
		void OnAnimatorIK() {
			if (!enabled || !gameObject.activeInHierarchy) return;
			if( lookTarget != null ) {
				if( Vector3.Distance( lookTarget.transform.position, transform.position ) < maxLookDistance ) {
					// The fade-in is restarted only on entering range, not on every IK pass.
					if( !looking ) {
						lookWeight = new FloatInterpolaterer( Time.time, .3f, 0, 1 );
					}
					looking = true;

					// Here the weight is fading out for a target switch; at zero the queued
					// nextLookTarget is installed through SetLookTarget, which starts its fade-in.
					if( resetting == true && lookWeight.CurrentValue() == 0 ) {
						lookTarget = null;
						SetLookTarget( nextLookTarget );
					}
					animator.SetLookAtWeight( lookWeight.CurrentValue() );
					if( lookTarget != null ) {
						animator.SetLookAtPosition( lookTarget.position );
					}
				} else {
					// Leaving range restarts the interpolation from the current weight toward 0 so
					// the head turns back smoothly.
					if( looking == true ) {
						lookWeight = new FloatInterpolaterer( Time.time, .3f, lookWeight.CurrentValue(), 0f );
					}
					animator.SetLookAtWeight( lookWeight.CurrentValue() );
					animator.SetLookAtPosition( lookTarget.position );
					looking = false;
				}
			}

			// Left hand ik
			if( leftHandTarget != null ) {
				// Hand targets are set only by AttachToWalkingFrame; full weight pins each hand to
				// the frame's grip point.
				animator.SetIKPosition( AvatarIKGoal.LeftHand, leftHandTarget.position );
				animator.SetIKRotation( AvatarIKGoal.LeftHand, leftHandTarget.rotation );

				animator.SetIKPositionWeight( AvatarIKGoal.LeftHand, 1f );
				animator.SetIKRotationWeight( AvatarIKGoal.LeftHand, 1f );
			}

			// Right hand ik
			if( rightHandTarget != null ) {
				animator.SetIKPosition( AvatarIKGoal.RightHand, rightHandTarget.position );
				animator.SetIKRotation( AvatarIKGoal.RightHand, rightHandTarget.rotation );

				animator.SetIKPositionWeight( AvatarIKGoal.RightHand, 1f );
				animator.SetIKRotationWeight( AvatarIKGoal.RightHand, 1f );
			}
		}

		void Locomote() {
			if( targetReached == false ) {
				if( target != Vector3.zero ) {
					// Animator speed follows the agent's desired velocity, capped by SetSpeed at
					// maxSpeed, and the body is turned here toward that velocity at rotationSpeed.
					SetSpeed( agent.desiredVelocity.magnitude );
					bool hasPath = agent.hasPath;
					Vector3 targetDir = agent.desiredVelocity.normalized;
					if( targetDir != Vector3.zero ) {
						Quaternion tQuat = Quaternion.LookRotation( targetDir );
						transform.rotation = Quaternion.Lerp( transform.rotation, tQuat, Time.deltaTime * rotationSpeed );
					}
					// maxTime caps a walk measured from startTime, which Go and SetTarget reset.
					if( Time.time - startTime > maxTime ) {
						// stop locomotion
						Debug.Log( "Walker::Locomote::I've been going for " + (Time.time - startTime).ToString() + " seconds and still haven't reached my destination. Giving up now." );
						OnTargetReached();
					}
					if( npc != null ) {
						npc.npcText.isMoving = false;
					}
				}
			}
		}

		void Facing() {
			if( animator != null ) {
				// Turning toward facingTarget happens only while standing still and not sitting or
				// lying; y is flattened so only the yaw changes.
				if( animator.GetFloat( "Speed" ) == 0 && facingTarget != null ) {
					if( sitter == null || sitter.isSittingOrLaying() == false ) {
						Vector3 vFacing = (new Vector3( facingTarget.position.x, 0, facingTarget.position.z ) - new Vector3( transform.position.x, 0, transform.position.z )).normalized;

						Quaternion qFacing = Quaternion.LookRotation( vFacing, Vector3.up );
						transform.rotation = Quaternion.Lerp( transform.rotation, qFacing, Time.deltaTime * rotationSpeed );
					}
				}
			}
		}

		void DoorRay() {
			RaycastHit hitInfo = new RaycastHit();
			// A 0.5-radius sphere swept forward from one unit above the pivot for
			// doorOpenDistance; the hit object and then its parents are searched for an
			// OpenableDoor.
			if( Physics.SphereCast( new Vector3( transform.position.x, transform.position.y + 1, transform.position.z ), 0.5f, transform.forward,
				out hitInfo, doorOpenDistance )) {
				Transform tr = hitInfo.collider.gameObject.transform;
				OpenableDoor door = (OpenableDoor)tr.GetComponent( typeof( OpenableDoor ) );
				while( door == null && tr.parent != null ) {
					tr = tr.parent;
					door =
						(OpenableDoor)tr.GetComponent( typeof( OpenableDoor ) );
				}

				if( door != null ) {
					door.OpenDoor( null );
				}
			}
		}

		public virtual void OnTargetReached() {
			// The guard makes arrival handling run once per walk, whichever of FixedUpdate,
			// CheckDistance or Locomote calls first.
			if( targetReached == true ) {
				return;
			}
			StopCoroutine( CheckDistance() );
			Conversationalist cgo = GetComponent<Conversationalist>();

			if( cgo != null && !targetReached ) {
				// Destination name for the event: the target vector, else the followed transform's
				// name, else its npcID, with any name containing PlayerAvatar reported as player;
				// e.g. id npc1 walking to npcID npc2 sends npc1.arrived.npc2.
				string destString = target.ToString();
				if( transformTarget != null ) {
					destString = transformTarget.name;
				}
				if( transformTarget != null ) {
					Conversationalist c = transformTarget.GetComponent<Conversationalist>();
					if( c != null ) {
						destString = c.npcID;
					}
				}
				if( destString.Contains( "PlayerAvatar" ) ) {
					destString = "player";
				}
				Globals.scenario.NotifyEvents(cgo.id + ".arrived." + destString);
				// Custom destinations also report coordinates with one decimal each, e.g.
				// npc1.arrived.1.0,0.0,-2.5.
				if( walkerDestination.destination == "custom" ) {
					Globals.scenario.NotifyEvents(cgo.id + ".arrived." + walkerDestination.destX.ToString("f1") + "," + walkerDestination.destY.ToString("f1") + "," + walkerDestination.destZ.ToString("f1"));
				}
			}
			targetReached = true;

			// A vanishing walker is destroyed here, yet SharedReachLogic below still runs in this
			// call.
			if( disappearOnArrival == true) {
				Cleanup();
				PedestrianSpawner.SPAWNED_PEDESTRIANS--;
			} else {
				// Facing on arrival: a facingTarget already set wins, then the player if
				// facePlayerOnArrival, then the named faceObjectOnArrival.
				if( facingTarget == null ) {
					if( walkerDestination.facePlayerOnArrival && Globals.playerManager.avatar != null ) {
						facingTarget = Globals.playerManager.avatar.transform;
					}
				}
				if( facingTarget == null ) {
					if( string.IsNullOrWhiteSpace( walkerDestination.faceObjectOnArrival ) == false ) {
						facingTarget = walkerDestination.GetFacingObject();
					}
				}

				// Clearing a point target stops FixedUpdate's distance checks; a followed
				// transform keeps target so the walker can resume following.
				if( transformTarget == null ) {
					target = Vector3.zero;
				}
				if( animator.GetFloat("Speed") != 0 ) {
					SetSpeed( 0 );
				}
				Stop();
			}

			SharedReachLogic();
		}

		public void SharedReachLogic() {
			// The receiver need not implement WalkerArrived, and clearing requestingScript means
			// it is notified only once.
			if( requestingScript != null ) {
				requestingScript.SendMessage( "WalkerArrived", this, SendMessageOptions.DontRequireReceiver );
				requestingScript = null;
			}
		}

		public virtual void OnTargetClose() {
		}

		public void SetMaxSpeed(float max) {
			this.maxSpeed = max;
			this.agent.speed = max;
		}
		public void SetSpeed( float speed ) {
			// Speed is capped at maxSpeed; any positive speed also clears the sitting and lying
			// animator flags.
			if( speed > maxSpeed )
				speed = maxSpeed;

			if( animator != null ) {
				animator.SetFloat( "Speed", speed );
			}
			if( speed > 0 ) {
				animator.SetBool( "sitting_chair", false );
				animator.SetBool( "lying", false );
			}
		}

		public void despawn() {
			Cleanup();
			spawnedPedestrians--;
		}

		public IEnumerator DespawnIn( float time ) {
			despawning = true;
			yield return new WaitForSeconds( time );
			despawn();
		}

		public void Cleanup() {
			Destroy( gameObject );
		}

		public void setCollider(bool state) {
			GetComponent<Collider>().enabled = state;
		}

		public bool SetTarget( Vector3 t, MonoBehaviour requester = null ) {
			// Without a requester the current one is kept, so a re-target in progress still
			// notifies the original caller.
			if (requester == null && requestingScript != null) {
				requester = requestingScript;
			}

			// A dead walker gets no target at all and the call reports false.
			if( attackableEntity != null && attackableEntity.dead == true ) {
				Debug.Log( "Walker::Go::" + gameObject.name + " tried to walk, but was dead..." );
				target = Vector3.zero;
				transformTarget = null;
				return false;
			}
			if( agent != null ) {
				agent.enabled = true;
			} else {
				Debug.LogError( "Walker::SetTarget::No NavMeshAgent? " + gameObject.name, this );
			}
			if( agent.isActiveAndEnabled ) {
				agent.speed = maxSpeed;
				targetReached = false;
				target = t;
				transformTarget = null;
				requestingScript = requester;
				facingTarget = null;
				startTime = Time.time;
				// Ends any CheckDistance chain from an earlier walk, along with every other
				// coroutine on this component.
				StopAllCoroutines();
				// A seated walker is asked to stand first; the agent goes off again and false is
				// returned, with target and requester already stored.
				if( sitter != null && sitter.isSittingOrLaying() ) {
					Debug.Log("Walker::Waiting for " + gameObject.name + " to stand up before walking to " + t.ToString() );
					sitter.standUpAndCallbackWalker();
					agent.enabled = false;
					return false;
				} else {
					agent.ResetPath();
					bool pathSet = agent.SetDestination( t );
					// False when the agent is off the NavMesh or no destination could be set; no
					// CheckDistance is started then.
					if( agent.isOnNavMesh == false || pathSet == false ) {
						Debug.LogError( "Walker::SetTarget::Couldn't set a target destination because the avatar or the target wasn't on a NavMesh?" );
						return false;
					}
					lastPosition = transform.position;
					StartCoroutine( CheckDistance() );
					return true;
				}
			} else {
				Debug.LogError( "Walker::SetTarget::Tried to set target on an agent that isn't active/enabled. " + base.name, base.gameObject );
				return false;
			}
		}

		/// <summary>
		/// transformTarget is stored after the inner call because that call clears it, and it is
		/// stored even when the walk fails.
		/// </summary>
		public bool SetTarget( Transform t, MonoBehaviour requester = null ) {
			if( t == null ) {
				return false;
			}
			this.target = t.position;
			bool success = SetTarget( this.target, requester );

			this.transformTarget = t;
			return success;
		}

		/// <summary>
		/// With a look target already in use, it fades out over .2 and t is queued as
		/// nextLookTarget for OnAnimatorIK to install; otherwise t is taken at once and faded in,
		/// so passing null clears the look after the fade.
		/// </summary>
		public void SetLookTarget( Transform t ) {
			if( attackableEntity != null && attackableEntity.dead == true ) {
				Debug.Log( "Walker::Go::" + gameObject.name + " tried to look at a look target, but was dead..." );
				lookTarget = null;
				return;
			}
			if( lookTarget != null ) {
				lookWeight = new FloatInterpolaterer( Time.time, .2f, 1f, 0 );
				resetting = true;
				nextLookTarget = t;
			} else {
				lookTarget = t;
				resetting = false;
				nextLookTarget = null;
				lookWeight = new FloatInterpolaterer( Time.time, .3f, 0, 1 );
			}
		}

		// WALKER DESTINATION STUFF

		public void SetWalkerDestination( WalkerDestination wd ) {
			walkerDestination = wd;

			// Applies the destination's speed to both the cap and the agent, then resolves its
			// lookAt name.
			SetMaxSpeed( wd.speed );
			SetLookAtTarget( wd.lookAt );

		}

		public void WalkToCurrentTarget() {
			// A null target makes SetTarget return false, so the walker stays put.
			Transform t = walkerDestination.GetTarget();

			if( t != null ) {
				Debug.Log( "Walker " + gameObject.name + " found target " + t + " for " + walkerDestination.ToString() );
			} else {
				Debug.Log( "Walker " + gameObject.name + " found target NULL for " + walkerDestination.ToString() );
			}

			SetTarget( t );
		}

		/// <summary>
		/// Lookup order: "player" in any case goes to the player's headMount; other names try the
		/// conversationalist registry (the NPC head when there is one), then a scene object by
		/// name, then an InteractiveObject by objectName with the last match winning. Null, empty
		/// and "none" clear the look target.
		/// </summary>
		public void SetLookAtTarget( string lookAtTarget ) {
			if( lookAtTarget == null ) {
				lookAtTarget = "none";
			}

			if( lookAtTarget.ToLower().Equals("player") ) {
				if( Globals.playerManager.avatar != null ) {
					PlayerNetworked playerNetworked = Globals.playerManager.avatar.GetComponent<PlayerNetworked>();
					if( playerNetworked != null ) {
						SetLookTarget( playerNetworked.headMount );
					} else {
						Debug.Log( "Conversationalist::SetWalkerParameters::Can't find the player's head to IK look at." );
					}
				} else {
					Debug.Log( "Conversationalist::SetWalkerParameters::Cannot lookAt player, player hasn't spawned yet." );
				}
			} else if( lookAtTarget != "" && lookAtTarget != "none" ) {
				GameObject lookTarget = null;
				if( lookTarget == null && Conversationalist.allConversationalists.ContainsKey( lookAtTarget )) {
					Conversationalist c = Conversationalist.allConversationalists[lookAtTarget];
					InteractiveNPC npc = c as InteractiveNPC;
					if( c != null ) {
						if( npc != null && npc.head != null ) {
							lookTarget = npc.head.gameObject;
						} else {
							lookTarget = c.gameObject;
						}
					}
				}
				if( lookTarget == null )
					lookTarget = GameObject.Find( lookAtTarget );

				if( lookTarget == null ) {
					foreach( InteractiveObject io in GameObject.FindObjectsOfType<InteractiveObject>() ) {
						if( io.objectName == lookAtTarget ) {
							lookTarget = io.gameObject;
						}
					}
				}

				if( lookTarget != null ) {
					SetLookTarget( lookTarget.transform );
				} else {
					Debug.Log( "Conversationalist::SetWalkerParameters::Couldn't find the request look target " + lookAtTarget );
				}
			} else {
				SetLookTarget( null );
			}
		}

		/// <summary>
		/// Snaps to the frame's mount point and pins both hands to its grips; the lower minChange
		/// of 0.3 lets CheckDistance accept smaller progress per check before giving up.
		/// </summary>
		public void AttachToWalkingFrame(InteractiveWalkingFrame frame) {
			animator.SetBool("walking_frame", true);
			this.transform.position = frame.mountPoint.transform.position;
			this.transform.rotation = frame.mountPoint.transform.rotation;
			leftHandTarget = frame.leftHandInteractPoint;
			rightHandTarget = frame.rightHandInteractPoint;
			minChange = 0.30f;
			if (npc != null) {
				Globals.scenario.NotifyEvents(npc.id + ".held." + frame.objectName);
			}
		}

		public void DetachFromWalkingFrame(InteractiveWalkingFrame frame) {
			// Releases the hand targets and restores minChange to its default of 0.6; the released
			// event mirrors the held event from attaching.
			animator.SetBool("walking_frame", false);
			animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
			animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
			leftHandTarget = null;
			rightHandTarget = null;
			minChange = 0.60f;
			if (npc != null) {
				Globals.scenario.NotifyEvents(npc.id + ".released." + frame.objectName);
			}
		}
	}
}
