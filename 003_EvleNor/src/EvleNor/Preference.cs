/*
 * Serializable name/value pair for one player preference, and the key names used for settings such
 * as avatar, volumes, controls, language, VR and input devices.
 */
using System;
using UnityEngine;

namespace EvleNor
{
    [Serializable]
    public class Preference
    {
        // constants for specific prefs
        public const string PrefPlayerName = "playerName";
        public const string PrefPlayerAvatar = "playerAvatar";
        public const string PrefReadSpeed = "ReadSpeed";
        public const string PrefTutorialMode = "tutorialMode";
        public const string PrefScenariosCompleted = "scenariosCompleted";
        public const string PrefAudioVolume = "AudioVolume";
        public const string PrefSfxVolume = "SfxVolume";
        public const string PrefMusicVolume = "MusicVolume";
        public const string PrefVoiceVolume = "VoiceVolume";
        public const string PrefGamerControls = "gamerControls";
        public const string PrefMouseSensitivity = "mouseSensitivity";
        public const string PrefInvertMouseX = "invertMouseX";
        public const string PrefInvertMouseY = "invertMouseY";
        public const string PrefHeadBob = "headBob";
        public const string PrefDisplayAvatar = "displayAvatar";
        public const string PrefDisplayFps = "displayFps";
        public const string PrefDisplayOSK = "displayOSK";

        public const string PrefPlayerDefaultRole = "playerDefaultRole";

        public const string PrefRegion = "region";
        public const string PrefLanguage = "language";
        public const string PrefAutoTranslate = "autoTranslate";

        public const string PrefFirstTimeSetupCompleted = "FirstTimeSetupCompleted";

        public const string PrefOculusVr = "OculusVR";
        public const string PrefUseLeap = "UseLeap";
        public const string PrefUseLeapDesk = "UseLeapDesk";

        public const string PrefLatestAcceptedEula = "LatestAcceptedEula";

        //need to use these variable names for the JSON rather thant EvleNor conventions so that JSON schema is identical to that on the server
        public string simp_name;
        public string plap_value;

        //has to have a parameterless constructor to deserialize with JSON utility
        public Preference()
        {
        }

        /// <summary>
        /// Both values are stored as strings, so numbers and booleans need converting by the
        /// caller.
        /// </summary>
        public Preference(string name, string value)
        {
            simp_name = name;
            plap_value = value;
        }
    }
}
