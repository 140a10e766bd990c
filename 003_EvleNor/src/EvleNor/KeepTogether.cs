using UnityEngine;

namespace EvleNor
{
    //when a transform and its target sufficiently diverge
    //this interpolates them back together
    public class KeepTogether : MonoBehaviour
    {
        public Transform targetTransform;
        public float threshold = 0.05f;
        public float lerpSpeed = 50f;

        /// <summary>
        /// Inside the threshold no correction happens, so small offsets remain. With lerpSpeed 50
        /// at 60 fps the step factor is about 0.83 per frame. At lower frame rates the factor can
        /// exceed 1 and the position overshoots.
        /// </summary>
        void Update()
        {
            if (targetTransform != null && Vector3.Distance(transform.position, targetTransform.position) > threshold)
            {
                transform.position = Vector3.Lerp(transform.position, targetTransform.position, Time.deltaTime * lerpSpeed);
            }
        }
    }
}
