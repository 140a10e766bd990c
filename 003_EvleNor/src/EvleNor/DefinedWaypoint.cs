using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvleNor {
    /// <summary>
    /// A "defined" waypoint is any object that designates a point that certain actor types can systematically 
    /// navigate to. In essence it's a procedurally-created part of the navmesh that can be traversed.
    /// At present it is primarily intended to be used for spawn points for pedestrians and other NPCs.
    /// </summary>
    public class DefinedWaypoint : MonoBehaviour {
        /// <summary>
        /// Static registry of every live waypoint, kept up to date by Awake and OnDestroy.
        /// </summary>
        public static List<DefinedWaypoint> allWaypoints = new List<DefinedWaypoint>();

        protected void Awake() {
            allWaypoints.Add(this);
        }

        protected void OnDestroy() {
            allWaypoints.Remove(this);
        }

        /// <summary>
        /// Get a near position which is theoretically viable (though not guaranteed) for an NPC to be spawned or directed to
        /// Optionally pass in a GameObject for a center point - if passed in, it will avoid creating destinations too 
        /// close to the player but the point will be near the center instead.
        /// </summary>
        /// <returns></returns>
        public static DefinedWaypoint SelectRandomWaypoint(Transform center = null, float minDistance = 0, float maxDistance = 150, int MAX_ATTEMPTS = 10, int NEAREST_X = 20) {

            List<DefinedWaypoint> sortedPoints = new List<DefinedWaypoint>();

            if (center != null) {
                sortedPoints = DefinedWaypoint.allWaypoints.OrderBy(x => Vector3.Distance(center.position, x.transform.position)).ToList();
            } else {
                // Distance calculations should always be based on the player camera! We can't base it on the player object, which may be in "simple mode", and pitching around
                // so we do based on the PlayerManager's major camera, which is never eligible for pitching in simple mode.
                sortedPoints = DefinedWaypoint.allWaypoints.OrderBy(x => Vector3.Distance(PlayerManager.mainCamera.transform.position, x.transform.position)).ToList();
            }

            if (sortedPoints.Count == 0) {
                return null;
            }

            // Don't pick the first point unless it is the only one - it is often too close
            int firstIndex = sortedPoints.Count > 1 ? 1 : 0;
            int selectedIndex = UnityEngine.Random.Range(firstIndex, Mathf.Min(sortedPoints.Count, NEAREST_X));
            // The upper bound is exclusive, so with 20 or more waypoints indices 1 to 19 are
            // picked from the nearest ones.
            DefinedWaypoint selectedPoint = sortedPoints[selectedIndex];

            // Check the distance to the center if we have one
            if (center != null) {
                int attempts = 0;

                float d = Vector3.Distance(selectedPoint.transform.position, center.position);
                // Without a center no distance check is made, and minDistance and maxDistance are
                // ignored.
                while( (d < minDistance || d > maxDistance) && attempts < MAX_ATTEMPTS) {
                    selectedIndex = UnityEngine.Random.Range(firstIndex, Mathf.Min(sortedPoints.Count, NEAREST_X));
                    selectedPoint = sortedPoints[selectedIndex];

                    d = Vector3.Distance(selectedPoint.transform.position, center.position);

                    attempts++;
                }

                if (d < minDistance || d > maxDistance) {
                    return null;
                }
            }

            return selectedPoint;           
        }
    }
}
