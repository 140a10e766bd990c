/*
 * Applies the label, button and box font sizes to every GUISkin in skins at start, and lets
 * callers change all three sizes and reapply them.
 */
using UnityEngine;

public class FontSizeController : MonoBehaviour
{
	public int labelSize =14;
	public int boxSize =14;
	public int buttonSize = 14;
	public GUISkin[] skins;
	
	// Use this for initialization
	void Start ()
	{
		SetSizes ();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void SetSizes(){
		foreach (GUISkin skin in skins) {
			skin.label.fontSize = labelSize;
			skin.button.fontSize = buttonSize;
			skin.box.fontSize = boxSize;
		}
	}
	
	public void SetSizes(int lSize, int bSize, int butSize)
	{
		labelSize =lSize;
		boxSize = bSize;
		buttonSize = butSize;
		
		SetSizes ();
	}
}
