// Stand-in for the engine's UnityEngine.Rect, Bounds, Plane, Ray, GeometryUtility, LayerMask and Resolution (Unity): real arithmetic.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 size => new Vector2(width, height);
		public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
	}

	[Serializable]
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;
		public override string ToString() => "Center: " + center + ", Extents: " + extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size => extents * 2f;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;

		public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
	}

	[Serializable]
	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;
	}

	[Serializable]
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin => m_Origin;
		public Vector3 direction => m_Direction;
	}

	public static class GeometryUtility
	{
		public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) => Internal_ExtractPlanes(planes, camera.projectionMatrix * camera.worldToCameraMatrix);

		static void Internal_ExtractPlanes(Plane[] planes, Matrix4x4 m)
		{
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float s = i % 2 == 0 ? 1f : -1f;
				var n = new Vector3(m[3, 0] + s * m[row, 0], m[3, 1] + s * m[row, 1], m[3, 2] + s * m[row, 2]);
				float d = m[3, 3] + s * m[row, 3], len = n.magnitude;
				planes[i] = new Plane { normal = n / len, distance = d / len };
			}
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 min = bounds.min, max = bounds.max;
			foreach (Plane p in planes)
			{
				var v = new Vector3(p.normal.x >= 0f ? max.x : min.x, p.normal.y >= 0f ? max.y : min.y, p.normal.z >= 0f ? max.z : min.z);
				if (p.GetDistanceToPoint(v) < 0f) return false;
			}
			return true;
		}
	}

	public struct LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public int value;

		/// <summary>
		/// Only the built-in names are known here, so a name of a user layer gives -1, where Unity
		/// returns its index from the project's layer settings.
		/// </summary>
		public static int NameToLayer(string layerName) => Array.IndexOf(builtIn, layerName);
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}
}
