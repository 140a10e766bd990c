/*
 * Moves a Vector3 linearly from startValue to endValue over a Time.time window, holding startValue
 * before the window and endValue from endTime on.
 */
using UnityEngine;

namespace EvleNor.Helpers
{
    public class Vector3Interpolater
    {

        public float startTime = 0f;
        public float endTime = 1f;
        public float duration = 1f;
        public Vector3 startValue = Vector3.zero;
        public Vector3 endValue = Vector3.zero;

        public Vector3Interpolater(float startTime, float duration, Vector3 startValue, Vector3 endValue)
        {
            this.startTime = startTime;
            // Computed once; later edits to duration or startTime do not shift the end.
            this.endTime = startTime + duration;
            this.duration = duration;
            this.startValue = startValue;
            this.endValue = endValue;
        }

        public bool isActive()
        {
            if (Time.time >= startTime && Time.time < endTime)
            {
                return true;
            }
            return false;
        }

        public Vector3 CurrentValue()
        {
            if (isActive())
            {
                // E.g. startTime 0, duration 2, from (0,0,0) to (4,0,0): at Time.time 0.5, t is
                // 0.25 and the result is (1,0,0).
                float t = (Time.time - startTime) / (endTime - startTime);
                return Vector3.Lerp(startValue, endValue, t);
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
