/*
 * Makes the Button on this object open the configured url. The listeners are cleared on every
 * enable, so re-enabling never stacks duplicate handlers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class UrlButton : MonoBehaviour {
        public string url;
        protected Button button;

        void OnEnable() {
            if (button == null) {
                button = GetComponent<Button>();
            }

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {Application.OpenURL(url);});
        }

    }
}
