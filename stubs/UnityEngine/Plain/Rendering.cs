// Stand-in for the engine's renderers, lights and render settings (Unity): they keep what is set and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_material;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public Material sharedMaterial { get; set; }
		public Material material
		{
			get { if (m_material == null) { m_material = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null); sharedMaterial = m_material; } return m_material; }
			set { m_material = value; sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> weights = new Dictionary<int, float>();

		public Mesh sharedMesh { get; set; }
		public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetVertexCount(int count) => positionCount = count;
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
	}

	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
	}

	public sealed class LightProbes : Object { }

	public static class LightmapSettings
	{
		public static LightProbes lightProbes { get; set; }
	}

	public static class QualitySettings
	{
		static int level;

		public static int GetQualityLevel() => level;
		/// <summary>
		/// applyExpensiveChanges is ignored; Unity uses it to decide whether costly changes such as
		/// anti-aliasing apply at once.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
	}

	// A capture writes a blank image of the screen's size (times superSize): nothing is drawn here.
	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
		/// <summary>
		/// The file is written at once, where Unity writes a screenshot at the end of the current
		/// frame.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize) =>
			System.IO.File.WriteAllBytes(filename, Texture2D.BlankPng(Screen.width * System.Math.Max(1, superSize), Screen.height * System.Math.Max(1, superSize)));
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}
