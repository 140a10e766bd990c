/*
 * Makes eyes blink on a skinned mesh by writing one interpolated value into each listed blend
 * shape in every LateUpdate. Awake looks up an Animator, a child SkinnedMeshRenderer and its
 * shared mesh, then starts a coroutine that restarts itself. Each pass of that coroutine builds a
 * new interpolator toward maxValue or minValue and then waits. The result is a quick rise and fall
 * followed by a random rest, and the cycle ends once a linked AttackableEntity is dead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class AutoBlinker : MonoBehaviour
    {
        protected Animator animator;
        protected SkinnedMeshRenderer skinnedMeshRenderer;
        protected Mesh skinnedMesh;

        public int[] targetedBlendShapeParameters = new int[] { 0, 1 };
        public float minValue = 0.0f;
        public float maxValue = 100;
        public float minUpdateFrequency=2.5f;
        public float maxUpdateFrequency=5;
        public float simulatedMovementsRate = 0.1f;
        private bool isUpdating;

        protected float startTime;

        /// <summary>
        /// The coroutine replaces this on each pass, and LateUpdate only reads its current value.
        /// </summary>
        private Helpers.FloatInterpolaterer interpolater;
        
        public AttackableEntity attackableEntity;

        void Awake()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (animator == null)
            {
                Debug.Log("AutoBlinker::Awake:: Couldn't find an Animator on " + gameObject.name +
                    " turning off AutoBlinker");
                enabled = false;
            }
            else
            {
                skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();

                if (skinnedMeshRenderer == null)
                {
                    Debug.Log("AutoBlinker::Awake:: Couldn't find a SkinnedMeshRenderer on " + gameObject.name +
                        " turning off AutoBlinker");
                    enabled = false;
                }
                else
                {
                    skinnedMesh = skinnedMeshRenderer.sharedMesh;
                }

                // Also reached when the renderer was missing, because skinnedMesh then stays null,
                // so both messages are logged.
                if (skinnedMesh == null)
                {
                    Debug.Log("AutoBlinker::Awake:: Couldn't find a SkinnedMesh on " + gameObject.name +
                        " turning off AutoBlinker");
                    enabled = false;
                }
            }

            // Runs even after a failed lookup, and the first coroutine pass executes here in
            // Awake, before Start has assigned attackableEntity.
            StartBlinking();

        }

        void Start()
        {
            // Replaces any inspector value with the component on this object, which may be null;
            // with a null entity, blinking never stops on death.
            attackableEntity = GetComponent<AttackableEntity>();
        }

        void LateUpdate()
        {
            if (isUpdating && interpolater != null)
            {
                foreach (int targetedBlendShapeParameter in targetedBlendShapeParameters)
                {
                    // An index at or beyond blendShapeCount disables the component, but the loop
                    // still writes the remaining indices in this frame.
                    if (skinnedMesh.blendShapeCount <= targetedBlendShapeParameter)
                    {
                        Debug.Log(gameObject.name + ":: trying to blink, but no eye blendshape found? Disabling.");
                        enabled = false;
                    }
                    else
                    {
                        skinnedMeshRenderer.SetBlendShapeWeight(targetedBlendShapeParameter, interpolater.CurrentValue());

                    }
                }
            }
        }

        public void StartBlinking()
        {
            isUpdating = true;
            startTime = Time.time;
            StartCoroutine(IntermittentUpdate());
        }

        private IEnumerator IntermittentUpdate()
        {
            if (isUpdating)
            {
                if(attackableEntity != null)
                {
                    if (attackableEntity.dead)
                    {
                        // Only the next pass stops: this pass still builds an interpolator and
                        // restarts the coroutine, and LateUpdate stops writing once isUpdating is
                        // false.
                        isUpdating = false;
                    }
                }
                // The first pass starts at 0 and heads for maxValue; later passes flip the target
                // away from the previous interpolator's end and start from its current value.
                float startValue = 0;
                float endValue = maxValue;
                if (interpolater != null)
                {
                    if (interpolater.endValue == maxValue)
                    {
                        endValue = minValue;
                    }
                    else
                    {
                        endValue = maxValue;
                    }
                    startValue = interpolater.CurrentValue();
                }
                interpolater = new Helpers.FloatInterpolaterer(Time.time, simulatedMovementsRate,startValue, endValue);
                float timetoUpdate;
                // With the defaults this waits 0.1 s after heading to 100, then 2.5 to 5 s after
                // heading back to 0, which gives a short rise and fall and then a rest at
                // minValue.
                if (endValue != minValue)
                {
                    timetoUpdate = simulatedMovementsRate;
                }
                else
                {
                    timetoUpdate = UnityEngine.Random.Range(minUpdateFrequency, maxUpdateFrequency);
                }
                yield return new WaitForSeconds(timetoUpdate);
                StartCoroutine(IntermittentUpdate());
            }
        }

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
