using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// Chooses the engine's graphics quality level. The level suits the device, so it is kept in
    /// PlayerPrefs ("qualityLevel") rather than as an account preference.
    /// </summary>
    public class GraphicsQualitySettingsMenu : SettingsMenu
    {
        public static int qualityLevel = -1;

        public override void OnInit()
        {
            LoadPreferences();
        }

        public void LoadPreferences()
        {
            if (PlayerPrefs.HasKey("qualityLevel"))
            {
                SetQualityLevel(PlayerPrefs.GetInt("qualityLevel"));
            }
        }

        public override void Save()
        {
            // Nothing chosen yet: the engine's level stays as it is and nothing is stored.
            if (qualityLevel >= 0)
            {
                PlayerPrefs.SetInt("qualityLevel", qualityLevel);
                PlayerPrefs.Save();
            }
        }

        public void SetQualityLevel(int level)
        {
            qualityLevel = level;
            QualitySettings.SetQualityLevel(level, true);
        }
    }
}
