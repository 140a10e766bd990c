using EvleNor;
using UnityEngine;

namespace EvleNor
{
    public class AutomaticDoor : OpenableDoor
    {
        public float sensorWidth = 0.5f;
        public Transform[] sensors;
        public float sensorRange;

        void Awake()
        {
            // Runs the base door setup, since this Awake hides the base one.
            base.Awake();
        }

        /// <summary>
        /// The door opens while any sensor's sphere cast hits a collider within sensorRange, and
        /// OpenDoor is called on every such frame. It closes only when no sensor hits and the door
        /// is open.
        /// </summary>
        void Update()
        {
            // Loop through all sensors
            bool clear = false;
            foreach (Transform sensor in sensors)
            {
                Ray ray = new Ray(sensor.position, sensor.forward);

                RaycastHit hit = new RaycastHit();

                /// Check if we're clear - so long as one sensor says it's clear, 
                /// we're good to do.
                if (Physics.SphereCast(ray, sensorWidth, out hit, sensorRange) && hit.collider != null)
                {
                    clear = true;

                    /// Open door
                    OpenDoor(null);

                }
            }

            if (!clear && open)
            {
                CloseDoor(null);
                
            }
        }
    }
}
