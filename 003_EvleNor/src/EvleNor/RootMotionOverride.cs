/*
 * Sets the NavMeshAgent's velocity from the Animator's root motion each animation update, using
 * components looked up once in Awake.
 */
using UnityEngine;
using UnityEngine.AI;

namespace EvleNor {
	public class RootMotionOverride : MonoBehaviour {
		protected NavMeshAgent agent;
		protected Animator animator;
		// Use this for initialization
		protected virtual void Awake () {
		  if (agent == null)
			agent = GetComponent (typeof(NavMeshAgent)) as NavMeshAgent;
		  
		  if (agent == null)
			Debug.LogError ("RootMotionOverride::Awake::Script has been added to a gameobject which does not have a NavMeshAgent. This won't work.");
		  
		  if(animator == null)
			animator = GetComponent(typeof(Animator)) as Animator;

		  if(animator == null)
			Debug.LogError("RootMOtionOverride::Awake::Script has been added to a gameobject which does not have an Animator component. This won't work.");
		}
		
		void OnAnimatorMove ()
	    {
	        // Drive the agent's velocity from the animation's root motion
	        agent.velocity = animator.deltaPosition / Time.deltaTime;
	    }
	}
}
