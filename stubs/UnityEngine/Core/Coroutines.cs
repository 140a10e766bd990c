// Stand-in for the engine's coroutine scheduler and yield instructions (Unity): Coroutine, WaitFor*, CustomYieldInstruction, AsyncOperation, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_done;
		internal float m_progress;
		Action<AsyncOperation> m_completed;

		public virtual bool isDone => m_done;
		public virtual float progress => isDone ? 1f : m_progress;
		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else { m_completed += value; Coroutines.Watch(this); } }
			remove { m_completed -= value; }
		}

		// Marks the operation done and fires completed; the loop also calls it once an overridden isDone turns true.
		protected internal void Complete()
		{
			m_done = true;
			Action<AsyncOperation> c = m_completed;
			m_completed = null;
			c?.Invoke(this);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly IEnumerator root;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		object wait;
		int waitFrame;
		float waitTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			root = routine;
			stack.Push(routine);
		}

		internal bool Runs(IEnumerator r) => ReferenceEquals(root, r);

		internal bool Ready(Coroutines.Phase phase)
		{
			switch (wait)
			{
				case WaitForEndOfFrame _: return phase == Coroutines.Phase.EndOfFrame;
				case WaitForFixedUpdate _: return phase == Coroutines.Phase.Fixed;
			}
			if (phase != Coroutines.Phase.Update || Time.frameCount <= waitFrame) return false;
			switch (wait)
			{
				case WaitForSeconds _: return Time.time >= waitTime;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		internal void Advance()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); done = true; return; }
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				wait = y;
				waitFrame = Time.frameCount;
				if (y is WaitForSeconds w) waitTime = Time.time + w.seconds;
				return;
			}
		}
	}

	internal static class Coroutines
	{
		internal enum Phase { Fixed, Update, EndOfFrame }

		class Invocation { public MonoBehaviour owner; public string name; public float time, rate; }

		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<AsyncOperation> watched = new List<AsyncOperation>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy || owner.destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine);
			running.Add(c);
			c.Advance();
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in running) if (c.owner == (object)owner && match(c)) c.done = true;
		}

		internal static void Run(Phase phase)
		{
			foreach (Coroutine c in running.ToArray()) if (!c.done && c.Ready(phase)) c.Advance();
			running.RemoveAll(c => c.done);
			if (phase != Phase.Update) return;
			foreach (AsyncOperation op in watched.ToArray()) if (op.isDone) { watched.Remove(op); op.Complete(); }
			foreach (Invocation i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || Time.time < i.time) continue;
				if (i.rate < 0f) invokes.Remove(i); else i.time += Math.Max(i.rate, 1E-4f);
				Engine.CallMethod(i.owner, i.name, null, false, out bool found);
				if (!found) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
			}
		}

		internal static void Watch(AsyncOperation op) { if (!watched.Contains(op)) watched.Add(op); }

		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate) =>
			invokes.Add(new Invocation { owner = owner, name = name, time = Time.time + time, rate = rate });
		internal static void CancelInvoke(MonoBehaviour owner) => invokes.RemoveAll(i => i.owner == (object)owner);

		internal static void Clear() { running.Clear(); invokes.Clear(); watched.Clear(); }
	}
}
