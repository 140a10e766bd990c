// Stand-in for the engine's UnityEngine.GameObject (Unity): names, tags, active state, components, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each object's components in a list whose first entry is always its Transform, and
	/// answers tag, activity, lookup, messaging and Find queries from that list and the shared
	/// Engine registry. Activity also checks the m_asset flag, so an object marked as a prefab, and
	/// every child under it, is never active in the hierarchy.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool m_active = true, m_asset;
		internal Scene m_scene;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components)
		{
			m_name = name;
			m_scene = SceneManager.sceneForNewObjects;
			Engine.Register(this);
			Engine.Attach(this, typeof(Transform));
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is stored, unlike Unity, which accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public Scene scene { get { Transform t = transform; while (t.parent != null) t = t.parent; return t.gameObject.m_scene; } }

		public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
		public bool CompareTag(string tag) => m_tag == tag;

		public bool activeSelf => m_active;
		public bool activeInHierarchy => m_active && !m_asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value)
		{
			if (m_active == value || destroyed) return;
			bool was = activeInHierarchy;
			m_active = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		// As GetComponent(Type): a component whose class or a base class has the name.
		public Component GetComponent(string type) => components.FirstOrDefault(c => { for (var t = c.GetType(); t != null; t = t.BaseType) if (t.Name == type || t.FullName == type) return true; return false; });
		public T[] GetComponents<T>() => components.Where(c => c is T).Cast<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)Engine.InChildren(this, typeof(T), includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Engine.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => (T)(object)Engine.InParents(this, typeof(T), includeInactive).FirstOrDefault();

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			bool rooted = name.StartsWith("/");
			if (rooted) parts = parts.Skip(1).ToArray();
			foreach (GameObject go in Engine.objects)
			{
				if (go.destroyed || go.m_name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
				Transform t = go.transform;
				int i = parts.Length - 2;
				for (; i >= 0; i--) { t = t.parent; if (t == null || t.name != parts[i]) break; }
				if (i < 0 && (!rooted || t.parent == null)) return go;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => !g.destroyed && g.m_tag == tag && g.activeInHierarchy).ToArray();

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			string collider = type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Cube ? "BoxCollider" : type <= PrimitiveType.Cylinder ? "CapsuleCollider" : "MeshCollider";
			foreach (string n in new[] { "MeshFilter", "MeshRenderer", collider })
			{
				// A part is added only if a class of that name exists in this assembly, so a
				// primitive here may lack its mesh or collider, whereas Unity always adds all
				// three.
				Type t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
				if (t != null) go.AddComponent(t);
			}
			return go;
		}
	}
}
