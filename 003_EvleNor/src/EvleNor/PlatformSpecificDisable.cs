/*
 * Deactivates its GameObject in Awake when the running platform matches one of the platforms
 * ticked in the Inspector. The Windows and macOS checks cover both the standalone player and the
 * editor, so ticking them also hides the object while testing in the editor.
 */
using UnityEngine;

namespace EvleNor
{
    public class PlatformSpecificDisable : MonoBehaviour
    {

        public bool disableOnWindows;
        public bool disableOnMacOS;
        public bool disableOnWebGL;
        public bool disableOnAndroid;
        public bool disableOniOS;

	    void Awake () {
	        RuntimePlatform p = Application.platform;
	        if ((disableOnWindows && (p == RuntimePlatform.WindowsPlayer || p == RuntimePlatform.WindowsEditor))
	            || (disableOnMacOS && (p == RuntimePlatform.OSXPlayer || p == RuntimePlatform.OSXEditor))
	            || (disableOnWebGL && p == RuntimePlatform.WebGLPlayer)
	            || (disableOnAndroid && p == RuntimePlatform.Android)
	            || (disableOniOS && p == RuntimePlatform.IPhonePlayer))
	        {
                gameObject.SetActive(false);
	        }
		}
	}
}
