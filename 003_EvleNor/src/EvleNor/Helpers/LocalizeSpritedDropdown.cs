/*
 * In Awake, fills a UI Dropdown with one option per pair of localized term and sprite, then
 * selects the defaultValue index.
 */
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

namespace EvleNor.Helpers
{
    public class LocalizeSpritedDropdown : MonoBehaviour
    {
        public LocalizedString[] terms;
        public Sprite[] sprites;
        public Dropdown dropdown;
        public int defaultValue = 0;
        // Use this for initialization
        void Awake()
        {
            // terms[i] pairs with sprites[i], so arrays of different lengths abort setup and leave
            // the dropdown untouched.
            if (terms.Length != sprites.Length)
            {
                Debug.LogError("LocalizeSpritedDropdown::Awake::Terms and sprites are not the same length. Dropdown cannot function. " + name);
                return;
            }

            if (dropdown == null) dropdown = GetComponent<Dropdown>();

            if (dropdown != null)
            {
                dropdown.ClearOptions();
                for (int i = 0; i < sprites.Length; i++)
                    dropdown.options.Add(new Dropdown.OptionData((string)terms[i], sprites[i]));

                dropdown.value = defaultValue;
                dropdown.RefreshShownValue();
            }
        }
    }
}
