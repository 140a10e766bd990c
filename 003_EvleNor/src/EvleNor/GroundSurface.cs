/*
 * Tags a collider with a surface name, and at start takes that name's footstep round robin from
 * the manager's table for Footsteps to play. An unknown name logs an error, and a missing manager
 * skips the lookup.
 */
using UnityEngine;

namespace EvleNor
{
    public class GroundSurface : MonoBehaviour
    {
        public string surfaceName;
        public AudioRoundRobin footstepRoundRobin;
        
        void Start ()
        {
            if ((bool)Globals.roundRobinManager == false) { return; }

            if (Globals.roundRobinManager.roundRobin.ContainsKey(surfaceName) == true)
            {
                footstepRoundRobin = Globals.roundRobinManager.roundRobin[surfaceName];
            }
            else
            {
                Debug.LogError("GroundSurface::Start::Couldn't find a footstep audio round robin for " + surfaceName);
            }
        }
    }

}
