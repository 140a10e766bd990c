/*
 * Holds the game's volume levels in static fields that other code reads; masterVolume mirrors
 * AudioListener.volume. Start copies the listener's current volume and then loads session
 * preferences, applying master volume to the listener and music volume to MusicPlayer's audio
 * source. The setters update the statics, and the master and music setters also apply the value at
 * once. Save writes all four volumes to session preferences as strings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class AudioSettingsMenu : SettingsMenu
    {
        /// <summary>
        /// These defaults apply until preferences with the matching keys are loaded.
        /// </summary>
        public static float sfxVolume = 0.7f, musicVolume = 0.35f, voiceVolume = 0.9f;
        public static float masterVolume = 1.0f;

        protected override void Start()
        {
            // Read before LoadPreferences, so a stored AudioVolume preference replaces it.
            masterVolume = AudioListener.volume;
            LoadPreferences();
        }
        
        public void LoadPreferences()
        {
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("AudioVolume"))
            {
                AudioSettingsMenu.masterVolume = float.Parse(Globals.sessionManager.GetPreference("AudioVolume"));
                AudioListener.volume = AudioSettingsMenu.masterVolume;
            }

            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("SfxVolume"))
            {
                AudioSettingsMenu.sfxVolume = float.Parse(Globals.sessionManager.GetPreference("SfxVolume"));
            }

            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("MusicVolume"))
            {
                AudioSettingsMenu.musicVolume = float.Parse(Globals.sessionManager.GetPreference("MusicVolume"));

                // The music source may not exist yet. The value is still stored and is applied
                // later by SetMusicVolume or Save.
                if (MusicPlayer.audioSource != null)
                {
                    MusicPlayer.audioSource.volume = AudioSettingsMenu.musicVolume;
                }
            }

            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("VoiceVolume"))
            {
                AudioSettingsMenu.voiceVolume = float.Parse(Globals.sessionManager.GetPreference("VoiceVolume"));
            }

            
        }
        //Saves audio settings as session preferences and applies the music volume
        public override void Save()
        {
            // Master volume is saved from AudioListener.volume rather than the field;
            // SetMasterVolume keeps the two equal.
            Globals.sessionManager.SavePreference("AudioVolume", AudioListener.volume.ToString());
            Globals.sessionManager.SavePreference("SfxVolume", AudioSettingsMenu.sfxVolume.ToString());
            Globals.sessionManager.SavePreference("MusicVolume", AudioSettingsMenu.musicVolume.ToString());
            Globals.sessionManager.SavePreference("VoiceVolume", AudioSettingsMenu.voiceVolume.ToString());

            // Unlike the other music paths, this has no null check, so Save requires
            // MusicPlayer.audioSource to exist.
            MusicPlayer.audioSource.volume = musicVolume;
        }

        //Sets voice volume to provided value
        public void SetVoiceVolume(float s)
        {
            // Voice and SFX volumes are only stored here, for other code to read from the statics.
            AudioSettingsMenu.voiceVolume = s;
        }
        //Sets sound effect volume to provided value
        public void SetSfxVolume(float s)
        {
            AudioSettingsMenu.sfxVolume = s;
        }
        //Sets music volume to provided value
        public void SetMusicVolume(float s)
        {
            AudioSettingsMenu.musicVolume = s;

            if(MusicPlayer.audioSource != null)
            {
                MusicPlayer.audioSource.volume = AudioSettingsMenu.musicVolume;
            }
        }

        public void SetMasterVolume(float f)
        {
            masterVolume = f;
            // AudioListener.volume scales all audio output in the game.
            AudioListener.volume = f;
        }
    }
}
