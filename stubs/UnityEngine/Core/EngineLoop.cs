// Stand-in for the engine's player loop (Unity): the host steps frames, builds scenes and resets the stand-in through this class.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static event Action onReset;

		public static void Step(float deltaTime = 1f / 60f)
		{
			Time.Advance(deltaTime);
			Input.NextFrame();
			foreach (Behaviour b in Engine.behaviours.ToArray())
				if (b.isOn && !b.started && !b.destroyed) { b.started = true; Engine.Send(b, "Start"); }
			Pass("FixedUpdate");
			Coroutines.Run(Coroutines.Phase.Fixed);
			Pass("Update");
			Coroutines.Run(Coroutines.Phase.Update);
			Pass("LateUpdate");
			Coroutines.Run(Coroutines.Phase.EndOfFrame);
			Engine.ProcessDestroys();
			SceneManager.ProcessLoads();
		}

		static void Pass(string message)
		{
			foreach (Behaviour b in Engine.behaviours.ToArray())
				if (b.isOn && b.started && !b.destroyed) Engine.Send(b, message);
		}

		// Objects made between these get Awake/OnEnable at EndSceneBuild, in creation order, as a loaded scene does.
		public static void BeginSceneBuild() => Engine.building++;
		public static void EndSceneBuild()
		{
			if (--Engine.building > 0) return;
			Engine.building = 0;
			Engine.EndBuild();
		}

		// A prefab or asset the code instantiates: outside every scene (never found, updated or unloaded); its copies are live.
		public static void MarkAsPrefab(GameObject root)
		{
			bool was = root.activeInHierarchy;
			root.m_asset = true;
			Engine.ActiveChanged(root, was);
		}

		public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
		{
			var real = Stopwatch.StartNew();
			float start = Time.unscaledTime;
			while (!condition())
			{
				if (Time.unscaledTime - start >= timeoutSeconds && real.Elapsed.TotalSeconds >= timeoutSeconds) return false;
				Step();
				Thread.Sleep(1);
			}
			return true;
		}

		public static void Reset()
		{
			Engine.Clear();
			Coroutines.Clear();
			SceneManager.Clear();
			Time.Clear();
			Input.Clear();
			PlayerPrefs.Clear();
			Application.quitRequested = false;
			onReset?.Invoke();
		}

		internal static void Quit()
		{
			foreach (Behaviour b in Engine.behaviours.ToArray())
				if (!b.destroyed && b.gameObject.activeInHierarchy) Engine.Send(b, "OnApplicationQuit");
		}
	}
}
