/*
 * SfxManager keeps a table from names to AudioClips, filled from Resources in Awake, and plays or
 * returns clips by name. PlaySfx routes a found clip through the global round-robin player when
 * one exists. Otherwise it plays a one-shot at the main camera's position. Either way it uses the
 * sfx volume from the audio settings menu. Unknown names are ignored silently by PlaySfx but
 * logged by GetClip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace EvleNor
{
	public class SfxManager : MonoBehaviour
    {
        public Dictionary<string, AudioClip> effects = new Dictionary<string, AudioClip>();

        public AudioMixer audioMixer;

        /// <summary>
        /// Protected and virtual, so a subclass can replace or extend the default clip loading.
        /// </summary>
        protected virtual void Awake()
        {
            // Loading runs only when the table is empty. A table that already has entries keeps
            // them and gets none of these defaults.
            if (effects == null || effects.Count == 0)
            {
                // Resources.Load returns null when no asset has that path. The null is still
                // stored, and PlaySfx and GetClip then report it.
                effects.Add("Swallow", Resources.Load<AudioClip>("Swallow"));
                effects.Add("Take", Resources.Load<AudioClip>("Take"));
				effects.Add("ButtonPress", Resources.Load<AudioClip>("ButtonPress"));
				effects.Add("MenuOpen", Resources.Load<AudioClip>("MenuOpen"));
				effects.Add("MenuClose", Resources.Load<AudioClip>("MenuClose"));
				effects.Add("ScoreNegative", Resources.Load<AudioClip>("ScoreNegative"));
				effects.Add("ScorePositive", Resources.Load<AudioClip>("ScorePositive"));
				effects.Add("Grunt_Male", Resources.Load<AudioClip>("Grunt_Male"));
				effects.Add("Grunt_Female", Resources.Load<AudioClip>("Grunt_Female"));
				effects.Add("Punch_Impact", Resources.Load<AudioClip>("Punch_Impact"));
				effects.Add("Box_Bounce", Resources.Load<AudioClip>("Box_Bounce"));
            }
        }

        public void PlaySfx(string clipName)
        {
            if (effects.ContainsKey(clipName))
            {
                // get clip
                AudioClip clip;
                effects.TryGetValue(clipName, out clip);

                // Playback needs both a loaded clip and a main camera. If either is missing, the
                // sound is skipped and the message is logged.
                if (clip != null && Camera.main != null)
				{
					if (Globals.audioSourceRoundRobin == null)
					{
						AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position, AudioSettingsMenu.sfxVolume);
					}
					else
					{
						Globals.audioSourceRoundRobin.PlayClip(clip, AudioSettingsMenu.sfxVolume);
					}
				}
				else
				{
					Debug.Log("SfxManager::PlaySfx::No clip attached to entry for " + clipName);
				}
            }
        }

        public AudioClip GetClip(string clipName)
        {
            if (effects.ContainsKey(clipName))
            {
                // get clip
                AudioClip clip;

                // A name that is present but mapped to null falls through to the log and the null
                // return.
                if (effects.TryGetValue(clipName, out clip) && clip != null)
                    return clip;

                Debug.Log("SfxManager::GetClip::Trying to get " + clipName + " which doesn't exist.");
            }
            else
            {
                Debug.Log("SfxManager::GetClip::Trying to get " + clipName + " which doesn't exist.");
            }

            return null;
        }
    }
}
