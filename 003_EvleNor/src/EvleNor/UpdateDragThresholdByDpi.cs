using UnityEngine;
using UnityEngine.EventSystems;

namespace EvleNor
{
	/// <summary>
	/// Set the mouse drag threshold in pixels according to the resolution of the device.
	/// Prevents clicking on a smaller 720p screen from counting as a drag.
	/// </summary>
    public class UpdateDragThresholdByDpi : MonoBehaviour
    {
        public const float MDPI = 160f;

        int CalculateDragThresholdInDp(int defaultDragThreshold)
        {
            // Scales the threshold with pixel density relative to 160 dpi, but never lowers it. At
            // 320 dpi a threshold of 10 becomes 20. If Screen.dpi reports 0, the default is kept.
            return Mathf.Max(defaultDragThreshold, (int) (defaultDragThreshold*Screen.dpi/MDPI));
        }
        void Start()
        {
            int defaultDragThreshold = EventSystem.current.pixelDragThreshold;
            EventSystem.current.pixelDragThreshold = CalculateDragThresholdInDp(defaultDragThreshold);
        }
    }
}
