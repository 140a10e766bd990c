/*
 * Each second, after a one-second delay, sets the Animator's "lightOn" bool from whether the
 * scene's ambient light is dim.
 */
using UnityEngine;

namespace HospitalSim
{
    public class StreetLightController : MonoBehaviour
    {

        public Animator animator;
        Vector4 lightMagnitude;

        void Start()
        {
            animator = GetComponent<Animator>();
            InvokeRepeating("checkLight", 1, 1);
        }

        void checkLight()
        {
            lightMagnitude = RenderSettings.ambientLight;

            // The Vector3 cast drops alpha, so grey 0.1 gives magnitude 0.17, below 0.25, so the
            // light turns on.
            if (((Vector3)lightMagnitude).magnitude < 0.25)
            {
                animator.SetBool("lightOn", true);
            }
            else
            {
                animator.SetBool("lightOn", false);
            }

        }
    }
}
