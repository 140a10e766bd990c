/*
 * Drives an Animator from lists of boolean and float parameter overrides, and saves the boolean
 * list to XML and loads it back. Awake finds the Animator. UpdateAnimationState then starts one
 * coroutine per override; each coroutine records the parameter's current value, sets the new one
 * and, after its duration, may put the old value back. ToXml and LoadFromXml handle
 * booleanParameters only, using the same attribute names and invariant-culture durations. Clone
 * copies the settings with fresh parameter objects while sharing the Animator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace EvleNor.Helpers
{
    public class AnimationOverrider : MonoBehaviour, ICloneable
    {
        /// <summary>
        /// If left unset, Awake looks it up on this GameObject; if it is still null,
        /// UpdateAnimationState returns early, but lengthOfCurrentAnimation and the coroutines use
        /// it directly.
        /// </summary>
        public Animator animator;
        public string identifier = "";

        public List<AnimParamBoolean> booleanParameters = new List<AnimParamBoolean>();
        public List<AnimParamFloat> floatParameters = new List<AnimParamFloat>();

        public bool rootMotion = true;

        void Awake()
        {

            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            // Because of the && short-circuit, Conversationalist is read only when no Animator was
            // found, and the log is skipped for disembodied objects.
            if (animator == null && !GetComponent<Conversationalist>().disembodied)
            {
                Debug.Log("AnimationOverrider::Awake:: Couldn't find an animator on " + gameObject.name);
            }

            if (animator != null) animator.logWarnings = false;
        }


        /// <summary>
        /// Runs through the animation params and applies them. 
        /// </summary>

        public void UpdateAnimationState()
        {

            if (animator == null) return;

            animator.applyRootMotion = rootMotion;

            // StartCoroutine runs each coroutine to its first yield at once, so entries apply in
            // list order; if two entries name one parameter, the second records the first one's
            // value as the value to restore.
            foreach (AnimParamBoolean p in booleanParameters)
            {
                StartCoroutine(TimedSetBool(p.param, p.value, p.duration));

            }

            foreach (AnimParamFloat p in floatParameters)
            {
                StartCoroutine(TimedSetFloat(p.param, p.value, p.duration));

            }

        }

        public float lengthOfCurrentAnimation(int animLayer = 0)
        {
            return animator.GetCurrentAnimatorStateInfo(animLayer).length;
        }

        /// <summary>
        /// Duration -1 sets the value for good with no wait; 0 or more restores the value read at
        /// the start after that many seconds, e.g. 0.2 flips the bool for a fifth of a second; any
        /// other negative waits, then leaves the new value in place.
        /// </summary>
        public IEnumerator TimedSetBool(string param, bool value, float duration)
        {
            bool oldValue = animator.GetBool(param);
            animator.SetBool(param, value);
            if (duration != -1)
            {
                yield return new WaitForSeconds(duration);
                if (duration >= 0f) animator.SetBool(param, oldValue);
            }
        }

        public IEnumerator TimedSetFloat(string param, float value, float duration)
        {
            float oldValue = animator.GetFloat(param);
            animator.SetFloat(param, value);
            if (duration != -1)
            {
                yield return new WaitForSeconds(duration);
                if (duration >= 0f) animator.SetFloat(param, oldValue);
            }
        }



        /// <summary>
        /// value is written as True or False and duration with three decimals, so 0.2 becomes
        /// 0.200; float overrides are not included.
        /// </summary>
        public XmlNode ToXml(XmlHelper xmlOut)
        {

            XmlNode animationsNode = xmlOut.CreateElement("animations");

            foreach (AnimParamBoolean b in booleanParameters)
            {
                XmlNode node = xmlOut.CreateElement("animation_bool");
                xmlOut.AddAttribute(node, "param", b.param);
                xmlOut.AddAttribute(node, "value", b.value.ToString());
                xmlOut.AddAttribute(node, "duration", b.duration.ToString("f3", CultureInfo.InvariantCulture));
                animationsNode.AppendChild(node);
            }

            return animationsNode;

        }

        /// <summary>
        /// Replaces booleanParameters and leaves floatParameters as they are; a value or duration
        /// that fails to parse is logged, and the entry is still added with false or 0, which
        /// TryParse leaves in the out variable.
        /// </summary>
        public void LoadFromXml(XmlNode animNode, string identifier = "xmlLoaded")
        {
            XmlNodeList nl = animNode.SelectNodes("animation_bool");

            booleanParameters.Clear();

            int i = 0;
            foreach (XmlNode node in nl)
            {
                string param = node.SelectSingleNode("@param").Value;
                string stringValue = node.SelectSingleNode("@value").Value;
                bool value;
                if (!bool.TryParse(stringValue, out value))
                {
                    Debug.Log("AnimationOverrider::LoadFromXML:: Couldn't parse value " + stringValue + " into boolean.");
                }

                string stringValue2 = node.SelectSingleNode("@duration").Value;
                float duration;
                if (!float.TryParse(stringValue2, NumberStyles.Float, CultureInfo.InvariantCulture, out duration))
                {
                    Debug.Log("AnimationOverrider::LoadFromXML:: Couldn't parse value " + stringValue2 + " into float.");
                }

                AnimParamBoolean b = new AnimParamBoolean(param, value, duration);
                booleanParameters.Add(b);
                i++;
            }
        }

        /// <summary>
        /// The copy shares the Animator but gets new parameter objects, so editing a cloned entry
        /// does not change this one.
        /// </summary>
        public object Clone()
        {
            return new AnimationOverrider
            {
                animator = this.animator,
                identifier = (identifier.Clone() as string),
                booleanParameters = this.booleanParameters.ConvertAll<AnimParamBoolean>(delegate (AnimParamBoolean param)
                {
                    return (param.Clone() as AnimParamBoolean);
                }),
                floatParameters = this.floatParameters.ConvertAll<AnimParamFloat>(delegate (AnimParamFloat param)
                {
                    return (param.Clone() as AnimParamFloat);
                }),
                rootMotion = this.rootMotion
            };
        }
    }



    // using this to make sure that the animation boolean overrides get serialized properly. 
    [Serializable] // required for unity prefab conversion
    public class AnimParamBoolean
    {
        public string param = "default";
        public bool value;
        public float duration = 0.2f;

        public AnimParamBoolean(string param, bool value, float duration = 0.2f)
        {
            this.param = param;
            this.value = value;
            this.duration = duration;
        }

        public AnimParamBoolean Clone()
        {
            return new AnimParamBoolean(param.Clone() as string, value, duration);
        }

    }

    // float version
    [Serializable] // required for unity prefab conversion
    public class AnimParamFloat
    {
        public string param = "default";
        public float value;
        public float duration = 0.2f;

        public AnimParamFloat(string param, float value, float duration = 0.2f)
        {
            this.param = param;
            this.value = value;
            this.duration = duration;
        }

        public AnimParamFloat Clone()
        {
            return new AnimParamFloat(param.Clone() as string, value, duration);
        }

    }

}
