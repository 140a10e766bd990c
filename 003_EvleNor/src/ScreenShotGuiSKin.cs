/*
 * Holds a GUISkin and a method that sets it as the global GUI skin.
 */
using UnityEngine;

public class ScreenShotGuiSKin : MonoBehaviour {
	public GUISkin testSkin;
	
	void awake(){
		GUI.skin = testSkin;
	}

}
