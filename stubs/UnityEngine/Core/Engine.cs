// Stand-in for the engine's object registry and message dispatch (Unity): lifecycle messages by reflection, activation, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static int building;

		internal static void Register(GameObject go) => objects.Add(go);

		internal static Component Attach(GameObject go, Type type)
		{
			GameObject prev = Component.owner;
			Component.owner = go;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			finally { Component.owner = prev; }
			c.m_gameObject = go;
			go.components.Add(c);
			if (c is Behaviour b) behaviours.Add(b);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(go.transform is RectTransform)) ReplaceTransform(go);
				return type.IsInstanceOfType(go.transform) ? go.transform : null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.components.Any(c => c.GetType() == type))
			{
				Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
				return null;
			}
			Component added = Attach(go, type);
			if (added is Behaviour b && go.activeInHierarchy) Wake(b);
			return added;
		}

		internal static void ReplaceTransform(GameObject go)
		{
			Transform old = go.transform;
			var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
			rt.m_gameObject = go;
			rt.CopyFrom(old);
			rt.m_parent = old.m_parent;
			if (old.m_parent != null) old.m_parent.children[old.m_parent.children.IndexOf(old)] = rt;
			foreach (Transform c in old.children) { c.m_parent = rt; rt.children.Add(c); }
			go.components[0] = rt;
			old.destroyed = true;
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was == now) return;
			if (now) Activate(go); else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			if (building > 0) return;
			foreach (Component c in go.components.ToArray())
			{
				if (!go.activeInHierarchy) return;
				if (c is Behaviour b && !b.destroyed) Wake(b);
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.m_active && go.activeInHierarchy) Activate(t.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is Behaviour b && b.isOn) Disable(b);
				if (c is MonoBehaviour mb) Coroutines.Stop(mb, r => true);
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.m_active) Deactivate(t.gameObject);
		}

		internal static void Wake(Behaviour b)
		{
			if (building > 0) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
				if (b.destroyed || !b.gameObject.activeInHierarchy) return;
			}
			if (b.m_enabled && !b.isOn)
			{
				b.isOn = true;
				Send(b, "OnEnable");
			}
		}

		internal static void Disable(Behaviour b)
		{
			b.isOn = false;
			Send(b, "OnDisable");
		}

		internal static void EndBuild()
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (!b.destroyed && b.gameObject.activeInHierarchy) Wake(b);
		}

		static MethodInfo FindMethod(Type type, string name, int args)
		{
			if (methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == args);
			return methods[(type, name, args)] = found;
		}

		static object Call(Object target, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}

		internal static object CallMethod(Object target, string name, object arg, bool withArg, out bool found)
		{
			MethodInfo m = withArg ? FindMethod(target.GetType(), name, arg != null ? 1 : 0) ?? FindMethod(target.GetType(), name, arg != null ? 0 : 1) : FindMethod(target.GetType(), name, 0);
			found = m != null;
			return found ? Call(target, m, arg) : null;
		}

		internal static bool Send(Object target, string name, object arg = null, bool withArg = false)
		{
			object r = CallMethod(target, name, arg, withArg, out bool found);
			if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
			return found;
		}

		internal static bool SendToObject(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) any |= Send(c, name, value, true);
			return any;
		}

		internal static IEnumerable<GameObject> Subtree(GameObject go, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) yield break;
			yield return go;
			foreach (Transform t in go.transform.children.ToArray())
				if (includeInactive || t.gameObject.m_active)
					foreach (GameObject g in Subtree(t.gameObject, includeInactive)) yield return g;
		}

		internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive) =>
			Subtree(go, includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType);

		internal static IEnumerable<Component> InParents(GameObject go, Type type, bool includeInactive)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					foreach (Component c in t.gameObject.components) if (type.IsInstanceOfType(c)) yield return c;
		}

		internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
		{
			IEnumerable<GameObject> live = objects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).ToList();
			// When asked for Object itself, as for GameObject, only game objects come back. For
			// Object, Unity's find calls also return scene components.
			if (type.IsAssignableFrom(typeof(GameObject))) return live;
			return live.SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed);
		}

		// The engine hands back arrays of the asked type, so callers may cast them, e.g. (Menu[])FindObjectsOfType(typeof(Menu)).
		internal static Array TypedArray(IEnumerable<Object> items, Type type)
		{
			Object[] list = items.ToArray();
			Array a = Array.CreateInstance(type.IsInterface ? typeof(Component) : type, list.Length);
			Array.Copy(list, a, list.Length);
			return a;
		}

		internal static void QueueDestroy(Object obj, float time) => destroyQueue.Add((obj, time));

		internal static void ProcessDestroys()
		{
			while (true)
			{
				var due = destroyQueue.Where(d => d.time <= Time.time).ToList();
				if (due.Count == 0) return;
				destroyQueue.RemoveAll(d => d.time <= Time.time);
				foreach (var d in due) DestroyNow(d.obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				List<GameObject> all = Subtree(go, true).ToList();
				List<Behaviour> bs = all.SelectMany(g => g.components).OfType<Behaviour>().ToList();
				foreach (Behaviour b in bs) if (b.isOn) Disable(b);
				foreach (Behaviour b in bs) if (b.awoken) Send(b, "OnDestroy");
				go.transform.Unparent();
				foreach (GameObject g in all)
				{
					g.destroyed = true;
					foreach (Component c in g.components) Forget(c);
				}
				objects.RemoveAll(g => g.destroyed);
				behaviours.RemoveAll(b => b.destroyed);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is Behaviour b)
				{
					if (b.isOn) Disable(b);
					if (b.awoken) Send(b, "OnDestroy");
				}
				c.gameObject?.components.Remove(c);
				Forget(c);
				behaviours.RemoveAll(x => x.destroyed);
			}
			else
			{
				if (obj is ScriptableObject) { Send(obj, "OnDisable"); Send(obj, "OnDestroy"); }
				obj.destroyed = true;
			}
		}

		static void Forget(Component c)
		{
			c.destroyed = true;
			if (c is Behaviour b) b.isOn = false;
			if (c is MonoBehaviour mb) { Coroutines.Stop(mb, r => true); Coroutines.CancelInvoke(mb); }
		}

		internal static void Clear()
		{
			foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			building = 0;
		}
	}
}
