// Stand-in for the engine's navigation, UnityEngine.AI (Unity): agents keep their destination and settings;
// no path is computed: an agent walks straight to its destination at its speed. The whole world counts as walkable.
namespace UnityEngine.AI
{
	public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }

	public sealed class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		/// <summary>
		/// Succeeds at the source position whatever maxDistance or areaMask is given, whereas Unity
		/// returns false when no NavMesh point lies within maxDistance.
		/// </summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition };
			return true;
		}
	}

	public sealed class NavMeshAgent : Behaviour
	{
		public Vector3 destination { get; set; }
		public bool hasPath { get; private set; }
		public NavMeshPath path { get; private set; } = new NavMeshPath();
		public bool isStopped { get; set; }
		public bool isOnNavMesh => isActiveAndEnabled;
		public float speed { get; set; } = 3.5f;
		public float radius { get; set; } = 0.5f;
		public int avoidancePriority { get; set; } = 50;
		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public Vector3 velocity { get; set; }
		/// <summary>
		/// Always zero here; Unity gives the agent's steering velocity.
		/// </summary>
		public Vector3 desiredVelocity => Vector3.zero;

		public bool SetDestination(Vector3 target)
		{
			if (!isOnNavMesh) return false;
			destination = target;
			hasPath = true;
			path = new NavMeshPath { corners = new[] { transform.position, target } };
			return true;
		}

		public void ResetPath() { hasPath = false; path = new NavMeshPath(); }

		void Update()
		{
			if (isStopped || !hasPath) return;
			var way = destination - transform.position;
			var step = speed * Time.deltaTime;
			transform.position = way.magnitude <= step ? destination : transform.position + way.normalized * step;
		}
	}

	public sealed class NavMeshObstacle : Behaviour { }
}
