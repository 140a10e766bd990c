/*
 * Hands out a surface's clips one after another and wraps back to the first clip after the last.
 */
using System;
using UnityEngine;
using EvleNor;

namespace EvleNor
{
    public class AudioRoundRobin : MonoBehaviour
    {
        public String surfaceName = "default";
        [Range(0f, 1f)]
        public float volume = 0.2f;

        protected int currentClip;

        public AudioClip[] clips;

        /// <summary>
        /// With three clips, successive calls return clips 0, 1, 2, 0; an empty array throws on the
        /// first index.
        /// </summary>
        public AudioClip GetCurrentClip()
        {
            AudioClip clip = clips[currentClip];
            currentClip++;
            if (currentClip >= clips.Length)
            {
                currentClip = 0;
            }
            return clip;
        }
    }
}
