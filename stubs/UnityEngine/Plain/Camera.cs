// Stand-in for the engine's UnityEngine.Camera (Unity): keeps its settings, renders nothing; real perspective maths.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float m_aspect = -1f;

		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth => (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width);
		public int pixelHeight => (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);
		public float aspect
		{
			get => m_aspect > 0f ? m_aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 16f / 9f;
			set => m_aspect = value;
		}

		public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
		public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

		public void Render() { }

		Vector3 ViewDirection(float vx, float vy, float z)
		{
			float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * z;
			return new Vector3((vx * 2f - 1f) * h * aspect, (vy * 2f - 1f) * h, z);
		}

		Vector2 ScreenToViewport(Vector3 p)
		{
			float w = pixelWidth > 0 ? pixelWidth : 1, h = pixelHeight > 0 ? pixelHeight : 1;
			float ox = rect.x * (targetTexture != null ? targetTexture.width : Screen.width), oy = rect.y * (targetTexture != null ? targetTexture.height : Screen.height);
			return new Vector2((p.x - ox) / w, (p.y - oy) / h);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) => transform.position + transform.rotation * ViewDirection(position.x, position.y, position.z);
		public Vector3 ScreenToWorldPoint(Vector3 position) { Vector2 v = ScreenToViewport(position); return ViewportToWorldPoint(new Vector3(v.x, v.y, position.z)); }

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector2 v = ScreenToViewport(position);
			return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), transform.rotation * ViewDirection(v.x, v.y, 1f));
		}
	}
}
