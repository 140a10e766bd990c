/*
 * Base for image effect managers, with two float interpolators and a ProcessProduct hook that does
 * nothing here.
 */
using UnityEngine;
using EvleNor.Helpers;

namespace EvleNor
{
    public class ImageEffectsManager : MonoBehaviour
    {
		public FloatInterpolaterer blurJitter;
		public FloatInterpolaterer fisheyeStrength;

        public virtual void ProcessProduct(InteractiveObject product) {}
    }
}
