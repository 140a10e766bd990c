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

	    /// <summary>
	    /// Deactivating in Awake stops this object's Update from running at all.
	    /// </summary>
	    void Awake () {
	        if (disableOnWindows)
	        {
                gameObject.SetActive(false);
	        }
		}
	}
}
