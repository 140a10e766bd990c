// Stand-in for the engine's UnityEngine.Time and UnityEngine.Debug (Unity): frame clock driven by EngineLoop; log lines to standard output.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Time moves only when EngineLoop advances it by a given step, and Debug writes each message
	/// as one line to standard output.
	/// </summary>
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void Clear() { time = deltaTime = unscaledTime = 0f; frameCount = 0; timeScale = 1f; }
	}

	public static class Debug
	{
		/// <summary>
		/// Always false, unlike Unity, where it is true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => false;

		static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null").Replace("\r", "").Replace("\n", "\\n"));

		public static void Log(object message) => Write("", message);
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => LogException(exception, null);
		public static void LogException(Exception exception, Object context)
		{
			Write("Exception: ", exception.GetType().Name + ": " + exception.Message);
			Console.Error.WriteLine(exception);
		}
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}
}
