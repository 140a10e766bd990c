/*
 * Linearly interpolates a float over a time window measured with Time.time, giving startValue
 * before the window and endValue after it.
 */
using UnityEngine;

namespace EvleNor.Helpers
{
    // used by camera manager and grippedlocation
    public class FloatInterpolaterer
    {

        public float startTime = 0f;
        public float endTime = 1f;
        public float duration = 1f;
        public float startValue = 0f;
        public float endValue = 0f;

        public FloatInterpolaterer(float startTime, float duration, float startValue, float endValue)
        {
            this.startTime = startTime;
            // endTime is fixed here; changing duration or startTime later does not move it.
            this.endTime = startTime + duration;
            this.duration = duration;
            this.startValue = startValue;
            this.endValue = endValue;
        }

        /// <summary>
        /// The window is half-open, from startTime up to but not including endTime, so a zero
        /// duration is never active.
        /// </summary>
        public bool isActive()
        {
            if (Time.time >= startTime && Time.time < endTime)
            {
                return true;
            }
            return false;
        }

        public float CurrentValue()
        {
            if (isActive())
            {
                // E.g. start 2, duration 4, values 0 to 10: at Time.time 3, t is 0.25 and the
                // result is 2.5.
                float t = (Time.time - startTime) / (endTime - startTime);
                return Mathf.Lerp(startValue, endValue, t);
            }
            else if (Time.time <= startTime)
            {
                return startValue;
            }
            else
            {
                return endValue;
            }

        }

        public float GetDuration()
        {
            return duration;
        }

    }
}
