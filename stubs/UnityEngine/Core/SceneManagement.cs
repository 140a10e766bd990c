// Stand-in for the engine's UnityEngine.SceneManagement (Unity): scenes are built in code by the host's SceneManager.sceneBuilder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Queues load requests and carries them out in ProcessLoads at the end of a frame. A Single
	/// load destroys every root object outside the don't-destroy scene, and the new scene is filled
	/// by the host's sceneBuilder callback instead of from a scene file.
	/// </summary>
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int handle;
		string m_name;
		int m_buildIndex;

		internal Scene(int handle, string name, int buildIndex) { this.handle = handle; m_name = name; m_buildIndex = buildIndex; }

		public string name => m_name;
		public int buildIndex => m_buildIndex;
		public bool isLoaded { get { int h = handle; return SceneManager.loaded.Exists(s => s.handle == h); } }
		public bool IsValid() => handle != 0;
		public GameObject[] GetRootGameObjects()
		{
			int h = handle;
			return Engine.objects.Where(g => !g.destroyed && !g.m_asset && g.transform.parent == null && g.m_scene.handle == h).ToArray();
		}
		public override bool Equals(object o) => o is Scene s && s.handle == handle;
		public override int GetHashCode() => handle;
		public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
		public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
	}

	public static class SceneManager
	{
		public static Action<string> sceneBuilder;
		public static List<string> sceneNames = new List<string>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static readonly Scene dontDestroyScene = new Scene(-1, "DontDestroyOnLoad", -1);
		internal static readonly List<Scene> loaded = new List<Scene>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
		static Scene active, building;
		static int nextHandle;

		internal static Scene sceneForNewObjects => building.IsValid() ? building : GetActiveScene();

		public static Scene GetActiveScene()
		{
			if (!active.IsValid()) { active = new Scene(++nextHandle, "", -1); loaded.Add(active); }
			return active;
		}

		public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex >= 0 && sceneBuildIndex < sceneNames.Count ? sceneNames[sceneBuildIndex] : null);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			// With an empty sceneNames list any name is accepted, unlike Unity, which rejects a
			// scene missing from the build settings.
			if (sceneName == null || sceneNames.Count > 0 && !sceneNames.Contains(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var op = new AsyncOperation { m_progress = 0.9f };
			pending.Add((sceneName, mode, op));
			return op;
		}

		// Runs at the end of a frame, as the engine does: unload, build the new scene, Awake/OnEnable, then sceneLoaded.
		internal static void ProcessLoads()
		{
			while (pending.Count > 0)
			{
				var (name, mode, op) = pending[0];
				pending.RemoveAt(0);
				Load(name, mode);
				op.Complete();
			}
		}

		static void Load(string name, LoadSceneMode mode)
		{
			var scene = new Scene(++nextHandle, name, sceneNames.IndexOf(name));
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in Engine.objects.Where(g => g.transform.parent == null && !g.m_asset && g.m_scene.handle != dontDestroyScene.handle).ToList())
					Engine.DestroyNow(go);
				loaded.Clear();
				active = scene;
			}
			loaded.Add(scene);
			building = scene;
			EngineLoop.BeginSceneBuild();
			try { sceneBuilder?.Invoke(name); }
			finally { building = default; EngineLoop.EndSceneBuild(); }
			Fire(sceneLoaded, scene, mode);
		}

		internal static void Fire(Delegate handlers, params object[] args)
		{
			if (handlers == null) return;
			foreach (Delegate h in handlers.GetInvocationList())
				try { h.DynamicInvoke(args); } catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Clear() { pending.Clear(); loaded.Clear(); active = building = default; sceneLoaded = null; }
	}
}
