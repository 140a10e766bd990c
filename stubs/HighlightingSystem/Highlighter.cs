// Stand-in for the HighlightingSystem plug-in's Highlighter and HighlightingRenderer (outline highlighting).
using UnityEngine;

namespace HighlightingSystem
{
	public class Highlighter : MonoBehaviour
	{
		public Color color;
		public bool constant;

		public void ConstantOn(Color c, float time)
		{
			color = c;
			constant = true;
		}

		public void ConstantOff(float time)
		{
			constant = false;
		}
	}

	public class HighlightingRenderer : MonoBehaviour
	{
	}
}
