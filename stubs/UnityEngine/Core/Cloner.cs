// Stand-in for the engine's Instantiate (Unity): copies an object tree and its components' fields, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				var map = new Dictionary<object, object> { [original] = copy };
				CopyFields(original, copy, original.GetType(), map);
				if (copy is ScriptableObject) { Engine.Send(copy, "Awake"); Engine.Send(copy, "OnEnable"); }
				return copy;
			}
			var objMap = new Dictionary<object, object>();
			var pairs = new List<(Component, Component)>();
			GameObject root = CopyTree(src, objMap, pairs);
			root.m_name = src.m_name + "(Clone)";
			root.m_active = false;
			foreach (var (from, to) in pairs) CopyFields(from, to, from.GetType(), objMap);
			Transform t = root.transform;
			if (parent != null) t.SetParent(parent, worldSpace && position == null);
			if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
			root.m_active = src.m_active;
			Engine.ActiveChanged(root, false);
			return (Object)objMap[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var dst = new GameObject(src.m_name) { tag = src.tag, layer = src.layer };
			dst.m_active = false;
			if (src.transform is RectTransform) Engine.ReplaceTransform(dst);
			dst.transform.CopyFrom(src.transform);
			map[src] = dst;
			map[src.transform] = dst.transform;
			foreach (Component c in src.components.Skip(1))
			{
				if (c.destroyed) continue;
				Component copy = Engine.Attach(dst, c.GetType());
				if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cd = CopyTree(child.gameObject, map, pairs);
				cd.transform.m_parent = dst.transform;
				dst.transform.children.Add(cd.transform);
			}
			dst.m_active = src.m_active;
			return dst;
		}

		static bool Skipped(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || typeof(Transform).IsAssignableFrom(t);

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			// Every instance field that is neither NonSerialized nor readonly is copied, private
			// ones included. Unity's Instantiate copies only serialized fields, so there a private
			// field without SerializeField starts from its initial value.
			for (Type t = type; t != null && !Skipped(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly) f.SetValue(to, Map(f.GetValue(from), f.GetValue(to), map));
		}

		static object Map(object value, object fresh, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (map.TryGetValue(value, out object done)) return done;
			Type t = value.GetType();
			if (value is Object || t.IsPrimitive || t.IsEnum || value is string) return value;
			// Delegates are copied, and any target inside the cloned tree is moved to its copy.
			// Unity does not serialize delegates, so a clone made by Unity keeps its own initial
			// value.
			if (value is Delegate d) return Delegate.Combine(d.GetInvocationList().Select(x => x.Target is Object o && map.TryGetValue(o, out object to) ? Delegate.CreateDelegate(x.GetType(), to, x.Method) : x).ToArray());
			if (value is Array a)
			{
				var copy = Array.CreateInstance(t.GetElementType(), a.Length);
				map[value] = copy;
				for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), null, map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				map[value] = list;
				foreach (object x in (IList)value) list.Add(Map(x, null, map));
				return list;
			}
			if (t.IsValueType) return value;
			if ((t.Attributes & TypeAttributes.Serializable) == 0 || t.Namespace != null && t.Namespace.StartsWith("System")) return fresh;
			object clone = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
			map[value] = clone;
			CopyFields(value, clone, t, map);
			return clone;
		}
	}
}
