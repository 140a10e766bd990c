// Stand-in for the engine's physics (Unity): bodies and colliders keep what is set; nothing is simulated and
// queries find nothing but the collider under the pointer.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool freezeRotation { get; set; }
		/// <summary>
		/// Both force methods do nothing in this stub, unlike Unity, where they push a
		/// non-kinematic body.
		/// </summary>
		public void AddForce(Vector3 force) { }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public Bounds bounds => LocalBounds();
		internal virtual Bounds LocalBounds() => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBounds() => new Bounds(transform.position + transform.rotation * center, Vector3.Scale(size, transform.lossyScale));
	}

	public class SphereCollider : Collider { }

	public class CharacterController : Collider
	{
		public Vector3 velocity { get; set; }
	}

	public class Collision
	{
		public Vector3 relativeVelocity { get; set; }
		public Collider collider { get; set; }
	}

	public class ControllerColliderHit
	{
		public Collider collider { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		// The collider under the pointer, which a ray from the screen hits (the host sets it on a click); none else is hit.
		public static Collider pointer;
		/// <summary>
		/// Unlike Unity, the ray, distance and layer mask are ignored: a pointer collider on an
		/// active object is hit, at its position.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = pointer != null && pointer.gameObject.activeInHierarchy ? new RaycastHit { collider = pointer, point = pointer.transform.position } : default;
			return hitInfo.collider != null;
		}
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
		public static Collider[] OverlapSphere(Vector3 position, float radius) => new Collider[0];
	}
}
