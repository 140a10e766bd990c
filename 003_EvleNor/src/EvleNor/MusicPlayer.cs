using UnityEngine;
using System.Collections.Generic;
using EvleNor.Helpers;

namespace EvleNor
{
    /// <summary>
    /// This class manages the playback of music for the Sim. 
    /// This should be attached directly to the Menu object of the main scene.
    /// </summary>
    public class MusicPlayer : MonoBehaviour
    {
        /// <summary>
        /// This stores the current song (as an audio clip)
        /// </summary>
        public AudioClip currentSong;

        public Dictionary<string, AudioClip> music = new Dictionary<string, AudioClip>();
        /// <summary>
        /// This stores the identifiers for what files/soundtracks are currently
        /// available to be played.
        /// </summary>
        public List<string> song_ids = new List<string>();

        /// <summary>
        /// This is the current audiosource (on Globals, the central script library for the primary scene).
        /// </summary>
        public static AudioSource audioSource;

        /// <summary>
        /// Start this instance.
        /// </summary>
		void Start ()
        {
            // The AudioSource is static, so every MusicPlayer shares the first one found.
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            if (audioSource == null)
            {
                Debug.Log("MusicPlayer::Start::Couldn't find a suitable AudioSource to play music with.");
            }
            // Volume is synced with the audio settings once, at start.
            if (audioSource != null && audioSource.volume != AudioSettingsMenu.musicVolume)
            {
                audioSource.volume = AudioSettingsMenu.musicVolume;
            }


            // Each id is a Resources path. A "-LOOPS" suffix makes the clip loop when played.
            song_ids.Clear();
            song_ids.Add("Menu1-LOOPS");
            song_ids.Add("Casual1-LOOPS");
            song_ids.Add("Casual2-LOOPS");
            song_ids.Add("Casual3-LOOPS");
            song_ids.Add("Casual4-LOOPS");
            song_ids.Add("Casual5-LOOPS");

            song_ids.Add("Tense1-LOOPS");
            song_ids.Add("Tense2-LOOPS");

            song_ids.Add("Combat1-LOOPS");
            song_ids.Add("Win1");
            song_ids.Add("Lose1");

            Play("Menu1-LOOPS");
        }

        protected static string[] fileTypes = new string[] { "ogg", "wav" };

        /// <summary>
        /// Play the current song as assigned in currentSong
        /// </summary>
        protected void Play()
        {
            if (audioSource != null)
            {
                // A spatialBlend of 0 plays the music in 2D, unaffected by listener position.
                audioSource.spatialBlend = 0f;
                audioSource.clip = currentSong;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Assign a song to be played from its id.
        /// </summary>
        public void Play(string songID)
        {
            // A bare id falls back to its looping form, so "Menu1" plays "Menu1-LOOPS", while
            // "Win1" is used as given.
            if (!song_ids.Contains(songID) && song_ids.Contains(songID + "-LOOPS") )
            {
                songID += "-LOOPS";
            }
            
            if (song_ids.Contains(songID))
            {
                AudioClip ac = Resources.Load<AudioClip>(songID);
                if (ac != null)
                {
                    // Playing a known song re-enables the component, undoing the disable that an
                    // unknown id causes.
                    this.enabled = true;
                    currentSong = ac;
                    Play();
                    if (audioSource == null)
                    {
                        return;
                    }
                    // Loop is set after Play has started, based only on the id's suffix.
                    if (songID.Contains("-LOOPS"))
                    {
                        audioSource.loop = true;
                    }
                    else
                    {
                        audioSource.loop = false;
                    }
                }
                else
                {
                    // The id is listed but its clip is not in Resources, so the user also gets a
                    // missing-files message.
                    Debug.LogError("MusicPlayer::Play::Trying to play a song id that doesn't exist " + songID);
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Required files missing"), "Error", false);
                }
            }
            else
            {
                Debug.Log("MusicPlayer::Play::Couldn't find song " + songID + " in library.");
                // An unknown id keeps any current clip and only disables this component.
                this.enabled = false;
            }
        }
    }
}
