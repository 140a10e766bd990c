// Stand-in for the FCG city-generator plug-in's TrafficSystem (car traffic around the player).
using UnityEngine;

namespace FCG
{
	public class TrafficSystem : MonoBehaviour
	{
		public Transform player;
		public int maxVehiclesWithPlayer;
	}
}
