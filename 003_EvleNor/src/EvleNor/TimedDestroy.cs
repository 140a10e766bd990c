/*
 * Counts lifetime down by each frame's delta time and destroys its GameObject once the value drops
 * below zero.
 */
using UnityEngine;

namespace EvleNor
{
    public class TimedDestroy : MonoBehaviour
    {

        public float lifetime;

        // Update is called once per frame
        void Update()
        {

            if(lifetime < 0)
            {
                Destroy(gameObject);
            }

            lifetime -= Time.deltaTime;

        }
    }
}
