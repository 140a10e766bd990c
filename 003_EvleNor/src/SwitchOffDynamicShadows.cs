/*
 * At start, turns off shadow casting on each active renderer in staticObjects and its children.
 */
using UnityEngine;

public class SwitchOffDynamicShadows : MonoBehaviour
{
	public GameObject staticObjects;
	private Renderer[] renderers;

	// Use this for initialization
	void Start ()
	{
		renderers = staticObjects.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers) {
			rend.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}
}
