/*
 * On Awake, collects every AudioRoundRobin in the scene by surface name and picks the one named
 * "default" as the footstep fallback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class RoundRobinManager : MonoBehaviour
    {
        //Public
        public Dictionary<string, AudioRoundRobin> roundRobin = new Dictionary<string, AudioRoundRobin>();
        public AudioRoundRobin defaultFootstepRoundRobin;

        void Awake()
        {
            //Scene initilisation - RoundRobins added to dictionary
            PopulateRoundRobins();

            if (roundRobin.ContainsKey("default"))
            {
                // Stays unset when no "default" surface exists, and only a log entry records it.
                defaultFootstepRoundRobin = roundRobin["default"];
            }else
            {
                Debug.Log("RoundRobinManager::Start::Could not find a 'default' ground surface round robin.");
            }
        }

        private void PopulateRoundRobins()
        {
            roundRobin.Clear();
            foreach (AudioRoundRobin rr in GameObject.FindObjectsOfType<AudioRoundRobin>())
            {
                // Two objects sharing a surfaceName make Add throw, which ends the loop.
                roundRobin.Add(rr.surfaceName, rr);
            }
        }
    }
}
