// Stand-in for the engine's UI module (Unity): Canvas, RenderMode and RectTransformUtility (plain math, nothing drawn).
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;
		public float planeDistance { get; set; } = 100f;
		public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
		public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
	}

	public static class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			Vector3 world;
			return ScreenPointToWorldPointInRectangle(rect, screenPoint, null, out world) && rect.rect.Contains((Vector2)rect.InverseTransformPoint(world));
		}

		// The screen point is cast onto the rectangle's plane: straight ahead with no camera, along the camera's ray otherwise.
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
			Vector3 normal = rect.rotation * Vector3.back;
			float denom = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(denom) < 1e-6f) return false;
			float t = Vector3.Dot(rect.position - ray.origin, normal) / denom;
			worldPoint = ray.origin + ray.direction * t;
			return true;
		}
	}
}
