/*
 * Sets a UI element's width to its parent's width minus horizontal padding, capped at maxWidth,
 * while keeping its vertical position. It recalculates on enable and whenever its own rect
 * changes, in edit mode too. It registers the properties it drives with a tracker so the Inspector
 * locks them, and disabling releases them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaNex
{
	[RequireComponent(typeof(RectTransform))]
	[ExecuteAlways]
	[DisallowMultipleComponent]
	public class WidthConstraintLayout : UIBehaviour, ILayoutSelfController
	{
		public float horizontalPadding;
		public float maxWidth;
		
		private int _lastUpdatedFrame;
		private RectTransform _rectTransform;
		private DrivenRectTransformTracker _tracker;
		
		
		private RectTransform RectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = GetComponent<RectTransform>();
				}
				return _rectTransform;
			}
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateRect();
		}
		
		protected override void OnDisable()
		{
			_tracker.Clear();
			base.OnDisable();
		}
		
		protected override void OnRectTransformDimensionsChange()
		{
			_lastUpdatedFrame = Time.frameCount;
			UpdateRect();
		}
		
		private void UpdateRect()
		{
			if (!isActiveAndEnabled)
				return;
			
			Debug.Log("WidthConstraintLayout::UpdateRect()");
		
			_tracker.Add(this, RectTransform, DrivenTransformProperties.Rotation | DrivenTransformProperties.Pivot | DrivenTransformProperties.Scale | DrivenTransformProperties.SizeDelta | DrivenTransformProperties.AnchoredPositionX);
			
			// Stretched anchors make this rect resize with its parent, which fires
			// OnRectTransformDimensionsChange and reapplies the width.
			RectTransform.anchorMin = Vector2.zero;
			RectTransform.anchorMax = Vector2.one;
			
			RectTransform.anchoredPosition = new Vector2(0, RectTransform.anchoredPosition.y);
			
			// Clamped to the range 0..maxWidth, so a maxWidth of 0 gives zero width. For example,
			// with padding 40 and max 600, a parent width of 800 gives 600 and a parent width of
			// 500 gives 460.
			float w = Mathf.Clamp(RectTransform.parent.GetComponent<RectTransform>().rect.width - horizontalPadding, 0, maxWidth);
			RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
		}
		
		public virtual void SetLayoutHorizontal() {}
		
		public virtual void SetLayoutVertical() {}
	}
}
