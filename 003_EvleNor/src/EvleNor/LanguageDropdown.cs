/*
 * Fills a dropdown with every language known to the localization manager, pairs each with a flag
 * sprite by index, and selects the stored language index. Drawing happens once, on the first
 * enable.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace EvleNor
{
    public class LanguageDropdown : MonoBehaviour
    {
        protected Dropdown dropdown;
        protected bool isDrawn = false;

        private void Awake()
        {
            dropdown = GetComponent<Dropdown>();
            if (dropdown == null) { Debug.LogError("LanguageDropdown::Start:: No Dropdown component on gameobject " + gameObject.name); }
        }

        protected virtual void OnEnable()
        {
            // We only draw ONCE, at the start.
            if( !isDrawn ) { DrawList(RegionSettingsMenu.language); }
        }

        /// <summary>
        /// Flags are matched by position, so flags[j] must line up with the j-th language. If there
        /// are fewer flags than languages, the list stops at the last language that has a flag.
        /// </summary>
        protected void DrawList(int a)
        {
            dropdown.ClearOptions();
            int j = 0;
            foreach ( string s in LocalizationManager.GetAllLanguages() )
            {
                string text = LocalizationManager.GetTranslation("Language/" + s);
                if(FlagsLocalizationManager.instance.flags.Length <= j)
                {
                    Debug.LogError("Missing flag icon in FlagsLocalizationManager for " + s);
                    break;
                }
                Sprite icon = FlagsLocalizationManager.instance.flags[j];
                // The option text is the language name itself, not its translation; the
                // translation is fetched only so a missing term can be logged.
                dropdown.options.Add( new Dropdown.OptionData(s, icon) );

                if (string.IsNullOrEmpty(text))
                {
                    Debug.LogError("Missing translation term " + s);
                }

                j++;
            }
            // The argument a is an option index. Setting it before RefreshShownValue makes the
            // closed dropdown show that entry.
            dropdown.value = a;
            dropdown.RefreshShownValue();
            isDrawn = true;
        }
    }
}
