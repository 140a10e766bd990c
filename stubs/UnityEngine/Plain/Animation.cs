// Stand-in for the engine's animation (Unity): Animator keeps its parameters and the state it was told to play;
// Animation keeps its states; nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }

	public struct AnimatorStateInfo
	{
		internal int nameHash;

		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public bool IsName(string name) => nameHash != 0 && nameHash == Animator.StringToHash(name);
	}


	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		AnimatorStateInfo current;

		public bool applyRootMotion { get; set; }
		public bool logWarnings { get; set; } = true;
		public Vector3 deltaPosition => Vector3.zero;

		/// <summary>
		/// Hashes come from the shader id counter, so they are small numbers in first-use order and
		/// never match the values Unity computes.
		/// </summary>
		public static int StringToHash(string name) => name == null ? 0 : Shader.PropertyToID("state:" + name);

		T Get<T>(string name) => parameters.TryGetValue(name, out object v) && v is T t ? t : default;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => Get<bool>(name);
		public void SetFloat(string name, float value) => parameters[name] = value;
		public float GetFloat(string name) => Get<float>(name);
		/// <summary>
		/// The trigger stays true, since nothing consumes it, whereas Unity resets a trigger when a
		/// transition uses it.
		/// </summary>
		public void SetTrigger(string name) => parameters[name] = true;

		public void Play(string stateName) => current = new AnimatorStateInfo { nameHash = StringToHash(stateName) };
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => current;
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
		public bool IsInTransition(int layerIndex) => false;

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
		public void SetLookAtPosition(Vector3 lookAtPosition) { }
		public void SetLookAtWeight(float weight) { }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public sealed class AnimationState
	{
		public string name { get; internal set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public void AddMixingTransform(Transform mix) { }
	}

	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public WrapMode wrapMode { get; set; }

		/// <summary>
		/// An unknown name creates and keeps a new state here, where Unity gives null.
		/// </summary>
		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength) => this[animation];
	}
}
