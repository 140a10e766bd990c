// Stand-in for the engine's XR settings, the Input System's pen and touchscreen, Profiling, Playables and
// ParticleSystem (Unity): no headset, pen or touchscreen is attached (XR off, current is null); particles are plain.
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.XR
{
	public static class XRSettings
	{
		public static bool enabled { get; set; }
	}

	public static class InputTracking
	{
		/// <summary>
		/// Only logs a message; Unity moves the tracking origin to the headset's current pose.
		/// </summary>
		public static void Recenter() => Debug.Log("InputTracking: the tracking space is recentred");
	}
}

namespace UnityEngine.InputSystem.LowLevel
{
	public struct TouchState
	{
		public bool isInProgress => false;
	}
}

namespace UnityEngine.InputSystem.Controls
{
	public class AxisControl
	{
		public float ReadValue() => 0f;
	}

	public class ButtonControl : AxisControl
	{
		public bool isPressed => false;
	}

	public class Vector2Control
	{
		public AxisControl x { get; } = new AxisControl();
		public AxisControl y { get; } = new AxisControl();
	}

	public class TouchControl
	{
		public Vector2Control position { get; } = new Vector2Control();
		public Vector2Control delta { get; } = new Vector2Control();
		public AxisControl pressure { get; } = new AxisControl();
		public bool isInProgress => false;
		public bool IsPressed() => false;
		public TouchState ReadValue() => default;
	}
}

namespace UnityEngine.InputSystem
{
	public class Pen
	{
		public static Pen current => null;
		public ButtonControl tip { get; } = new ButtonControl();
		public ButtonControl firstBarrelButton { get; } = new ButtonControl();
		public ButtonControl secondBarrelButton { get; } = new ButtonControl();
		public ButtonControl thirdBarrelButton { get; } = new ButtonControl();
		public Vector2Control position { get; } = new Vector2Control();
		public Vector2Control delta { get; } = new Vector2Control();
	}

	public class Touchscreen
	{
		public static Touchscreen current => null;
		public TouchControl primaryTouch { get; } = new TouchControl();
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler { }
}

namespace UnityEngine.Playables
{
	public class PlayableDirector : Behaviour { }
}

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
		public void Play() { }
		public void Stop() { }
	}
}
