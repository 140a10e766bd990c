/*
 * Plays footstep sounds for a rigged character by watching its two toe bones. Start finds each toe
 * under one of two bone paths, gives it a 3D audio source routed to the Footsteps mixer group, and
 * marks it as ready in footTracker. A coroutine switches the component off while the left toe is
 * more than 10 units from the main camera. In each physics step DoFoot plays one clip when a ready
 * foot touches the ground, then waits for that foot to lift before it can play again.
 */
using EvleNor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace EvleNor
{
    public class Footsteps : MonoBehaviour
    {
        protected Transform leftFoot;
        protected Transform rightFoot;
        protected AudioSource leftFootAudio, rightFootAudio;
        private static float MAX_AUDIO_RANGE = 10f;

        protected Dictionary<Transform, bool> footTracker = new Dictionary<Transform, bool>();

        void Start()
        {
            // The first path is relative to the character root and the second adds an Armature
            // parent, so either rig layout is found.
            leftFoot = transform.Find("mixamorig:Hips/mixamorig:LeftUpLeg/mixamorig:LeftLeg/mixamorig:LeftFoot/mixamorig:LeftToeBase");

            if (leftFoot == null)
            {
                leftFoot = transform.Find("Armature/mixamorig:Hips/mixamorig:LeftUpLeg/mixamorig:LeftLeg/mixamorig:LeftFoot/mixamorig:LeftToeBase");
            }

            if (leftFoot == null)
            {
                Debug.Log("Footsteps::Awake::Could not find left foot for " + this.gameObject.name);
            }

            rightFoot = transform.Find("mixamorig:Hips/mixamorig:RightUpLeg/mixamorig:RightLeg/mixamorig:RightFoot/mixamorig:RightToeBase");

            if (rightFoot == null)
            {
                rightFoot = transform.Find("Armature/mixamorig:Hips/mixamorig:RightUpLeg/mixamorig:RightLeg/mixamorig:RightFoot/mixamorig:RightToeBase");
            }

            if (rightFoot == null)
            {
                Debug.Log("Footsteps::Awake::Could not find right foot for " + this.gameObject.name);
            }
            
            if (leftFoot != null)
            {
                // A foot starts as ready (true), so its first ground contact plays a sound.
                footTracker.Add(leftFoot, true);

                leftFootAudio = leftFoot.gameObject.GetComponent<AudioSource>();

                if (leftFootAudio == null)
                {
                    leftFootAudio = leftFoot.gameObject.AddComponent<AudioSource>();
                }

                leftFootAudio.spatialBlend = 1.0f;
                // Uses the first mixer group that matches Footsteps, so the mixer needs such a
                // group.
                leftFootAudio.outputAudioMixerGroup = Globals.sfxManager.audioMixer.FindMatchingGroups("Footsteps")[0];
            }

            if (rightFoot != null)
            {
                footTracker.Add(rightFoot, true);

                rightFootAudio = rightFoot.gameObject.GetComponent<AudioSource>();

                if (rightFootAudio == null)
                {
                    rightFootAudio = rightFoot.gameObject.AddComponent<AudioSource>();
                }

                rightFootAudio.spatialBlend = 1.0f;
                rightFootAudio.outputAudioMixerGroup = Globals.sfxManager.audioMixer.FindMatchingGroups("Footsteps")[0];
            }

            StartCoroutine(CheckDistance());
        }

        IEnumerator CheckDistance()
        {
            while (true)
            {
                // Only the left toe's distance is measured; if the camera or either foot is
                // missing, the else branch keeps the component enabled.
                if (Camera.main != null && leftFoot != null && rightFoot != null && Vector3.Distance(leftFoot.position, Camera.main.transform.position) > MAX_AUDIO_RANGE)
                {
                    // Disabling the component stops FixedUpdate, but this coroutine keeps running,
                    // so it can turn the component back on once the camera comes closer.
                    this.enabled = false;
                }
                else
                {
                    this.enabled = true;
                }

                // Checks again after a random 0.4 to 0.8 seconds instead of every frame.
                float delay = UnityEngine.Random.Range(0.4f, 0.8f);
                yield return new WaitForSeconds(delay);
            }
        }

        void FixedUpdate()
        {

            if (this.enabled == true)
            {
                DoFoot(leftFoot, leftFootAudio);
                DoFoot(rightFoot, rightFootAudio);
            }
            
        }

        protected void DoFoot(Transform foot, AudioSource audio)
        {

            

            if (foot == null || audio == null) { return; }
            // A foot cannot start a new step while its last clip is still playing.
            if (audio.isPlaying) { return; }

            RaycastHit hit = new RaycastHit();
            Vector3 start = foot.position;
            float dist = 0.1f;

            // Casts 0.1 units straight down from the toe, and a hit means the foot is planted: a
            // toe 0.05 above the floor hits, one at 0.15 does not.
            if (Physics.Raycast(new Ray(foot.position, Vector3.down * dist), out hit, dist))
            {
                // Sound plays only on the change from lifted to planted; the flag is cleared here
                // and set again below once the ray misses.
                if (footTracker[foot])
                {
                    GroundSurface surface = hit.collider.gameObject.transform.GetComponent<GroundSurface>();
                    // Colliders without a GroundSurface fall back to the default footstep round
                    // robin.
                    AudioRoundRobin round_robin = Globals.roundRobinManager.defaultFootstepRoundRobin;
                    if (surface != null) { round_robin = surface.footstepRoundRobin; }

                    audio.clip = round_robin.GetCurrentClip();
                    audio.volume = round_robin.volume;

                    // The player's own avatar plays 0.2 quieter, so a round robin volume of 0.8
                    // becomes 0.6.
                    if (this.gameObject.name.Contains("PlayerAvatar")) { audio.volume = round_robin.volume - 0.2f; }

                    audio.Play();
                    footTracker[foot] = false;
                }
            }
            else
            {
                footTracker[foot] = true;
            }
        }
    }
}
