using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Sizes the text on this object from the accessibility font size, each time it is enabled.
    /// </summary>
    public class GetFontSize : MonoBehaviour
    {
        public float scale = 1f;

        public void OnEnable()
        {
            int size = Mathf.RoundToInt(AccessibilitySettingsMenu.baseFontSize * scale);

            Text text = GetComponent<Text>();
            if (text != null)
                text.fontSize = size;

            TMPro.TMP_Text tmpText = GetComponent<TMPro.TMP_Text>();
            if (tmpText != null)
                tmpText.fontSize = size;
        }
    }
}
