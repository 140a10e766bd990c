/*
 * Adds short-lived camera filter effects when a product is processed. ProcessProduct picks a
 * filter, a peak strength and a hold time from the product's ATC code prefix and the size of its
 * default score, then starts one of the AddTemporary coroutines. Each coroutine attaches a new
 * filter component to the main camera's GameObject and stores it, with a FloatInterpolaterer, in
 * the fields for that filter. When the hold time ends it swaps in a reverse interpolater, then
 * destroys the component after the fade-out wait. Update reads those fields every frame and writes
 * the interpolated value onto the filter's property. Start has to find Camera.main first, because
 * the coroutines add their components to mainCameraGameObject.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{
    public class PharmacyImageEffectsManager : ImageEffectsManager
    {

        /// <summary>
        /// Start overwrites this with Camera.main, so any value set in the Inspector is replaced.
        /// </summary>
        public Camera mainCamera;
        public GameObject mainCameraGameObject;

        /// <summary>
        /// Each component field holds only the most recently added instance of its filter, and
        /// Update drives only that instance. Once Destroy has run, Unity's null comparison makes
        /// the field read as null, so Update skips it.
        /// </summary>
        private CameraFilterPack_Vision_AuraDistortion distortionComponent;
        private FloatInterpolaterer distortionInterpolater;

        private CameraFilterPack_Vision_Blood_Fast bloodComponent;
        private FloatInterpolaterer bloodInterpolater;

        private CameraFilterPack_Blur_Focus blurComponent;
        private FloatInterpolaterer blurInterpolater;

        private CameraFilterPack_EyesVision_1 eyes1Component;
        private FloatInterpolaterer eyes1Interpolater;

        private CameraFilterPack_Blur_Bloom bloomComponent;
        private FloatInterpolaterer bloomInterpolater;

        private float easeTime = 1.5f; // Takes this long to go from 0 -> effect intensity and effect intensity -> 0

        /// <summary>
        /// These are the peak values passed to the coroutines. ProcessProduct halves the blur and
        /// bloom peaks and divides blur by five for the fallback, so blur 5 becomes 2.5 or 1.
        /// </summary>
        private float distortionEffectIntensity = 0.6f;
        private float bloodEffectIntensity = 0.8f;
        private float blurEffectIntensity = 5f;
        private float eyes1Intensity = 15f;
        private float bloomIntensity = 6f;

        protected void Start()
        {
            mainCamera = Camera.main;
            mainCameraGameObject = mainCamera != null ? mainCamera.gameObject : null;

            // Disabling the behaviour stops Unity from calling Update on it.
            if (mainCamera == null || mainCameraGameObject == null)
            {
                Debug.LogError("PharmacyImageEffectsManager::Start::Could not find main camera!");
                enabled = false;
            }
        }

        /// <summary>
        /// Tests the ATC code against fixed prefixes and returns after the first match. None of the
        /// prefixes begins another, so their order does not change which branch runs. Hold times
        /// scale with the absolute default score: a score of -3 on a code starting C03 gives 6 s of
        /// blur at 2.5 and 9 s of bloom at 3, each plus the ease times.
        /// </summary>
        public virtual void ProcessProduct(TakeableProduct product)
        {
            if (product.ATCcode.StartsWith("M05BA"))     // Bone density
            {
                StartCoroutine(AddTemporaryBlood(Mathf.Abs(product.defaultScore.score * 5), bloodEffectIntensity));
                return;
            }
            if (product.ATCcode.StartsWith("B01AA03"))   // warfarin
            {
                StartCoroutine(AddTemporaryBlood(Mathf.Abs(product.defaultScore.score * 5), bloodEffectIntensity));
                return;
            }
            if (product.ATCcode.StartsWith("N06B"))
            {
                StartCoroutine(AddTemporaryEyes1(Mathf.Abs(product.defaultScore.score * 5), eyes1Intensity));
                return;
            }
            if (product.ATCcode.StartsWith("C03"))   // diuretics
            {
                StartCoroutine(AddTemporaryBlur(Mathf.Abs(product.defaultScore.score * 2), blurEffectIntensity / 2f));
                StartCoroutine(AddTemporaryBloom(Mathf.Abs(product.defaultScore.score * 3), bloomIntensity / 2f));
                return;
            }
            if (product.ATCcode.StartsWith("R06A"))     // Antihistamines
            {
                StartCoroutine(AddTemporaryBlur(Mathf.Abs(product.defaultScore.score * 2), blurEffectIntensity / 2f));
                return;
            }
            if (product.ATCcode.StartsWith("N06A"))     // Antidepressants
            {
                StartCoroutine(AddTemporaryBlur(Mathf.Abs(product.defaultScore.score * 2), blurEffectIntensity / 2f));
                return;
            }
            if (product.ATCcode.StartsWith("C10AA"))     // Statins
            {
                StartCoroutine(AddTemporaryBlur(Mathf.Abs(product.defaultScore.score * 2), blurEffectIntensity / 2f));
                return;
            }
            if (product.ATCcode.StartsWith("G03A"))     // Hormonal contraceptives
            {
                StartCoroutine(AddTemporaryBlur(Mathf.Abs(product.defaultScore.score * 2), blurEffectIntensity / 2f));
                return;
            }
            // Fallback
            StartCoroutine(AddTemporaryBlur(Mathf.Abs(product.defaultScore.score), blurEffectIntensity / 5f));
        }

        /// <summary>
        /// A filter component lives for duration plus two ease times: it eases in, is held, then
        /// eases out over easeTime before it is destroyed. With duration 15 and easeTime 1.5, the
        /// component exists for 18 s.
        /// </summary>
        protected IEnumerator AddTemporaryAuraDistortion(float duration, float intensity)
        {
            var distortionInstance = mainCameraGameObject.AddComponent<CameraFilterPack_Vision_AuraDistortion>();
            distortionComponent = distortionInstance;
            distortionInterpolater = new FloatInterpolaterer(Time.time, easeTime, 0f, intensity);
            // The wait includes easeTime, so the full hold of duration seconds begins only after
            // the ease-in has finished.
            yield return new WaitForSeconds(duration + easeTime);
            distortionInterpolater = new FloatInterpolaterer(Time.time, easeTime, intensity, 0f);  // go from full intensity to zero (like a fade)
            yield return new WaitForSeconds(easeTime);
            // Destroy removes only this coroutine's instance. If a newer instance was added in the
            // meantime, the field still points to the newer one.
            Destroy(distortionInstance);

        }

        protected IEnumerator AddTemporaryBlur(float duration, float intensity)
        {
            // AddComponent adds a new instance on every call, so overlapping blurs exist as
            // separate components on the camera.
            var blurInstance = mainCameraGameObject.AddComponent<CameraFilterPack_Blur_Focus>();
            blurComponent = blurInstance;
            blurInterpolater = new FloatInterpolaterer(Time.time, easeTime, 0f, intensity);
            yield return new WaitForSeconds(duration + easeTime);
            blurInterpolater = new FloatInterpolaterer(Time.time, easeTime, intensity, 0f);  // go from full intensity to zero (like a fade)
            yield return new WaitForSeconds(easeTime);
            Destroy(blurInstance);

        }

        protected IEnumerator AddTemporaryBlood(float duration, float intensity)
        {
            var bloodInstance = mainCameraGameObject.AddComponent<CameraFilterPack_Vision_Blood_Fast>();
            bloodComponent = bloodInstance;
            // Blood moves HoleSize between 1 and the intensity rather than starting from 0. With
            // intensity 0.8, the value goes from 1 to 0.8 and back to 1.
            bloodInterpolater = new FloatInterpolaterer(Time.time, easeTime, 1f, intensity);
            yield return new WaitForSeconds(duration + easeTime);
            bloodInterpolater = new FloatInterpolaterer(Time.time, easeTime, intensity, 1f);
            yield return new WaitForSeconds(easeTime);
            Destroy(bloodInstance);

        }

        protected IEnumerator AddTemporaryEyes1(float duration, float intensity)
        {
            var eyes1Instance = mainCameraGameObject.AddComponent<CameraFilterPack_EyesVision_1>();
            eyes1Component = eyes1Instance;
            eyes1Interpolater = new FloatInterpolaterer(Time.time, easeTime, 0f, intensity);
            yield return new WaitForSeconds(duration + easeTime);
            eyes1Interpolater = new FloatInterpolaterer(Time.time, easeTime, intensity, 0f);  // go from full intensity to zero (like a fade)
            yield return new WaitForSeconds(easeTime);
            Destroy(eyes1Instance);

        }

        protected IEnumerator AddTemporaryBloom(float duration, float intensity)
        {
            var bloomInstance = mainCameraGameObject.AddComponent<CameraFilterPack_Blur_Bloom>();
            bloomComponent = bloomInstance;
            bloomInterpolater = new FloatInterpolaterer(Time.time, easeTime, 0f, intensity);
            yield return new WaitForSeconds(duration + easeTime);
            bloomInterpolater = new FloatInterpolaterer(Time.time, easeTime, intensity, 0f);
            yield return new WaitForSeconds(easeTime);
            Destroy(bloomInstance);
        }

        /// <summary>
        /// Pushes each interpolater's current value into its filter every frame. The null checks
        /// are needed because the fields are null before the first effect and read as null after
        /// Destroy.
        /// </summary>
        protected void Update()
        {
            if (distortionComponent != null)
            {
                distortionComponent.Twist = distortionInterpolater.CurrentValue();
            }

            if (blurComponent != null)
            {
                blurComponent._Size = blurInterpolater.CurrentValue();
            }

            if (bloodComponent != null)
            {
                bloodComponent.HoleSize = bloodInterpolater.CurrentValue();
            }

            if (eyes1Component != null)
            {
                eyes1Component._EyeWave = eyes1Interpolater.CurrentValue();
            }

            if (bloomComponent != null)
            {
                bloomComponent.Amount = bloomInterpolater.CurrentValue();
            }
        }
    }
}
