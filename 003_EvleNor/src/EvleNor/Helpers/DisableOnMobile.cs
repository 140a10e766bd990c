/*
 * In Start, sets this GameObject active or inactive, and any Selectable on it interactable or not,
 * from setActiveFlag and setInteractableFlag, when the switch for the detected platform is on.
 */
using UnityEngine;

namespace EvleNor.Helpers
{
    public class DisableOnMobile : MonoBehaviour
    {

        protected bool isAndroid = false;
        protected bool isIOS = false;
        protected bool isOther = false;
        [Tooltip("On iOS/Android, this gameobject will be active/disabled?")]
        public bool setActiveFlag = false;
        [Tooltip("On iOS/Android, a present UI element will be interactable?")]
        public bool setInteractableFlag = false;

        public bool onAndroid = true;
        public bool onIOS = true;
        public bool onOther = true;

        // Use this for initialization
        void Start()
        {
            // Only isOther is ever set here, so the branch below runs exactly when onOther is
            // true.
            isOther = true;

            if ((isAndroid && onAndroid) || (isIOS && onIOS) || (onOther && isOther))
            {
                gameObject.SetActive(setActiveFlag);
                UnityEngine.UI.Selectable s = gameObject.GetComponent<UnityEngine.UI.Selectable>();
                if (s != null) s.interactable = setInteractableFlag;
            }

        }
    }
}
