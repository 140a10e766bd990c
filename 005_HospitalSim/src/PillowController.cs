/*
 * Copies pillowDepressed, a 0 to 1 inspector slider, into the Animator's "depressed" float once at
 * start, so later changes are not applied.
 */
using UnityEngine;

namespace HospitalSim
{
    public class PillowController : MonoBehaviour
    {
        [Range(0, 1)]
        public float pillowDepressed;
        void Start()
        {
            var animator = GetComponent<Animator>();
            if (animator == null)
            {
                Debug.LogWarning("No Animator Attached");
                return;
            }
            animator.SetFloat("depressed", pillowDepressed);
        }
    }
}
