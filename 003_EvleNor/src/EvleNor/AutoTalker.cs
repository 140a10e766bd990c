/*
 * Moves a mouth blend shape on a skinned mesh in one of two modes. StartTalking with an
 * AudioSource samples the playing audio every updateFrequency seconds and aims for a weight scaled
 * from its loudness. StartTalking with a duration alternates between random open targets and
 * minValue for that many seconds. Both modes run coroutines that restart themselves and replace
 * the shared interpolator. LateUpdate writes the interpolator's current value into the blend
 * shape, and ResetFace stops the coroutines and returns the weight to minValue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class AutoTalker : MonoBehaviour
    {
        protected AudioSource voice;
        protected Animator animator;
        protected SkinnedMeshRenderer skinnedMeshRenderer;
        protected Mesh skinnedMesh;

        /// <summary>
        /// Must be below the mesh's blendShapeCount, so the default needs at least 36 shapes;
        /// otherwise Awake disables the component.
        /// </summary>
        public int targetedBlendShapeParameter = 35;
        public float minValue = 0.0f;
        public float maxValue = 100;
        public float updateFrequency = 0.1f;
        public float simulatedMouthMovementsRate = 0.2f;

        private bool isTalking;

        protected float startTime;
        protected float duration = 1.0f;

        private Helpers.FloatInterpolaterer interpolater;
        /// <summary>
        /// Holds the open target chosen on the previous no-voice pass and tells the next pass
        /// whether the last move was an opening one.
        /// </summary>
        private float prevMaxOpen;

        void Awake()
        {
            //Fill in animator if not done so in the inspector.
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            // If the animator is still null, disable and leave.
            if (animator == null)
            {
                Debug.Log("AutoTalker::Awake:: Couldn't find an Animator on " + gameObject.name +
                    " turning off AutoTalker");
                enabled = false;
                return;
            }

            // Find a skinnned mesh renderer. If there isn't one then disable the script.
            skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();

            if (skinnedMeshRenderer == null)
            {
                Debug.Log("AutoTalker::Awake:: Couldn't find a SkinnedMeshRenderer on " + gameObject.name +
                    " turning off AutoTalker");
                enabled = false;
            }
            else
            {
                skinnedMesh = skinnedMeshRenderer.sharedMesh;

                if (skinnedMesh != null && skinnedMesh.blendShapeCount <= targetedBlendShapeParameter)
                {
                    Debug.Log(gameObject.name + " trying to talk using mouth as " + targetedBlendShapeParameter +
                        " but this blend shape parameter does not exist? Disabling.");
                    enabled = false;
                }
            }
            if (skinnedMesh == null)
            {
                Debug.Log("AutoTalker::Awake:: Couldn't find a SkinnedMesh on " + gameObject.name +
                    " turning off AutoTalker");
                enabled = false;
            }

        }

        protected void SetVoice(AudioSource v)
        {
            voice = v;
        }

        void LateUpdate()
        {
            // Offline talker (voice is set and playing without using forced speaking) 
            if (voice != null && voice.isPlaying)
            {
                // Once the clip stops, this block is skipped and the last weight written stays on
                // the mesh until ResetFace runs.
                if (interpolater != null)
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(targetedBlendShapeParameter, interpolater.CurrentValue());
                }
            }

            // Online talker be forced to speak for a certain duration (voice is not set)
            if (isTalking)
            {
                if (interpolater != null)
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(targetedBlendShapeParameter, interpolater.CurrentValue());
                }
                
                // If the interpolater is finished
                if (startTime + duration < Time.time)
                {
                    // The end is measured against duration rather than the interpolator, and
                    // ResetFace then stops the no-voice coroutine.
                    isTalking = false;

                    // Reset face
                    ResetFace();
                }
            }
        }

        public void StartTalking(AudioSource v)
        {
            SetVoice(v);
            // Nothing starts unless the clip is already playing; ResetFace first stops any
            // coroutine already running on this component.
            if (voice != null && voice.isPlaying)
            {
                ResetFace();
                StartCoroutine(IntermittentUpdate());
            }
        }

        protected void ResetFace()
        {
            StopAllCoroutines();
            // When the component is disabled, only the coroutines stop, and the weight and
            // interpolator are left as they are.
            if (enabled)
            {
                if(skinnedMeshRenderer != null)
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(targetedBlendShapeParameter, minValue);
                }

                interpolater = null;
            }
        }

        public void StartTalking(float duration = 1.0f)
        {
            // isTalking is set before ResetFace, which leaves it alone, so the first pass of the
            // new cycle sees it true and, with the interpolator cleared, opens from 0.
            isTalking = true;
            this.duration = duration;
            startTime = Time.time;
            ResetFace();
            StartCoroutine(IntermittentUpdateNoVoice());
        }

        private IEnumerator IntermittentUpdate()
        {
            if (voice != null && voice.isPlaying)
            {
                float[] spectrumData = new float[64];
                // Fills the 64-element buffer with the latest output samples of channel 0, and the
                // plain mean of those samples, clamped at 0, serves as the loudness.
                voice.GetOutputData(spectrumData, 0);
                var average = GetAverage(spectrumData);
                var averageHighCut = 0.015f;
                if (average < 0) average = 0;
                // Lerp clamps its fraction, so with the defaults a mean of 0.0075 gives 50, and
                // any mean of 0.015 or more gives maxValue.
                float normalizedAverage = Mathf.Lerp(minValue, maxValue, average / averageHighCut);
                int endValue = Mathf.RoundToInt(normalizedAverage);

                float startValue = 0;
                if (interpolater != null)
                {
                    startValue = interpolater.CurrentValue();
                }
                interpolater = new Helpers.FloatInterpolaterer(Time.time, updateFrequency, startValue, endValue);
                yield return new WaitForSeconds(updateFrequency);
                // The next pass only does work while the voice is still playing; otherwise the
                // chain ends without resetting the face.
                StartCoroutine(IntermittentUpdate());

            }
        }

        private IEnumerator IntermittentUpdateNoVoice()
        {
            if (isTalking)
            {
                // With the defaults the adjustment lies within plus or minus 0.09 s, so each step
                // lasts 0.11 to 0.29 s.
                float timeAdjustment = UnityEngine.Random.Range(-updateFrequency * 0.9f, updateFrequency * 0.9f);
                // This is 20% to 70% of maxValue, which is 20 to 70 with the defaults.
                float endValue = maxValue * UnityEngine.Random.Range(0.2f, 0.7f);
                float startValue = 0;
                float targetValue = endValue;
                if (interpolater != null)
                {
                    // Trace: pass 1 has no interpolator and opens to, say, 45, setting prevMaxOpen
                    // to 45. Pass 2 finds an end of 45 equal to prevMaxOpen, so it closes to
                    // minValue while prevMaxOpen takes a new value. Pass 3 finds an end of
                    // minValue that does not match, so it opens again.
                    if (interpolater.endValue == prevMaxOpen)
                    {
                        targetValue = minValue;
                    }
                    else
                    {
                        targetValue = endValue;
                    }
                    startValue = interpolater.CurrentValue();
                }
                prevMaxOpen = endValue;
                interpolater = new Helpers.FloatInterpolaterer(Time.time, simulatedMouthMovementsRate+ timeAdjustment, startValue, targetValue);
                yield return new WaitForSeconds(simulatedMouthMovementsRate + timeAdjustment);
                StartCoroutine(IntermittentUpdateNoVoice());
            }
        }

        /// <summary>
        /// Sums the values and divides by the length; here it is only called with the 64-sample
        /// buffer, so the length is never zero.
        /// </summary>
        private float GetAverage(float[] array)
        {
            float ret = 0;
            foreach (float f in array)
            {
                ret += f;
            }
            return ret / array.Length;
        }

    }
}
