/*
 * Holds style values; speech bubbles read background color, outline color and thickness.
 */
using UnityEngine;

namespace EvleNor
{
    public class StyleManager : MonoBehaviour
    {
        public Color boxOutlineColor;
		public float boxOutlineThickness;
		public Color textBackgroundColor;
		public Color textPrimaryColor;
	}
}
