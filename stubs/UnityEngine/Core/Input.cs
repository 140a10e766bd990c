// Stand-in for the engine's UnityEngine.Input, KeyCode, Touch, Screen and Cursor (Unity): no devices; the host presses keys and buttons.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// No device is read: axes, mouse and touch always give zero, false or default values, and keys
	/// and buttons exist only when the host presses them through PressKey and PressButton.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Escape = 27, Minus = 45, A = 97, D = 100, S = 115, W = 119,
		KeypadMinus = 269, F9 = 290, F10 = 291, F11 = 292, F12 = 293, RightShift = 303, LeftShift = 304, JoystickButton1 = 331,
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<string> pending = new HashSet<string>(), held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();

		public static void PressKey(KeyCode key) => pending.Add("key:" + key.ToString().ToLowerInvariant());
		public static void PressButton(string buttonName) => pending.Add("button:" + buttonName);

		/// <summary>
		/// A pressed key is held and down for one frame only and is reported up on the next step,
		/// unlike Unity, where GetKey stays true as long as the key is physically held.
		/// </summary>
		internal static void NextFrame()
		{
			up.Clear(); up.UnionWith(held);
			held.Clear(); held.UnionWith(pending);
			down.Clear(); down.UnionWith(pending);
			pending.Clear();
		}
		internal static void Clear() { pending.Clear(); held.Clear(); down.Clear(); up.Clear(); }

		static string Key(string name) => "key:" + name.Replace(" ", "").ToLowerInvariant();
		static string Key(KeyCode key) => Key(key.ToString());

		public static bool GetKey(KeyCode key) => held.Contains(Key(key));
		public static bool GetKey(string name) => held.Contains(Key(name));
		public static bool GetKeyDown(KeyCode key) => down.Contains(Key(key));
		public static bool GetKeyDown(string name) => down.Contains(Key(name));
		public static bool GetKeyUp(string name) => up.Contains(Key(name));
		public static bool GetButton(string buttonName) => held.Contains("button:" + buttonName);
		public static bool GetButtonDown(string buttonName) => down.Contains("button:" + buttonName);
		public static float GetAxis(string axisName) => 0f;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool anyKey => held.Count > 0;
		public static Vector3 mousePosition => Vector3.zero;
		public static int touchCount => 0;
		public static Touch GetTouch(int index) => default;
		public static void ResetInputAxes() { held.Clear(); down.Clear(); }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi => 96f;
		public static bool fullScreen { get; set; } = true;
		public static bool lockCursor { get; set; }
		public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}
}
