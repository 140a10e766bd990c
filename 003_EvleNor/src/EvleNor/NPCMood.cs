/*
 * Holds an NPC's anger and happiness as floats; the Adjust methods add a delta and the Set methods
 * replace the value, and both then clamp the result into [-1, 1].
 */
using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// Defines the mood of an NPC, used to apply and lerp various physical factors such 
    /// as breathing, eye blinking, that accentuate a particular NPC's emotion.
    /// </summary>
    public class NPCMood
    {
        public float anger;
        public float happiness;

        protected float targetAnger;
        protected float targetHappiness;

        public NPCMood()
        {
            this.anger = 0;
            this.happiness = 0;
        }

        /// <summary>
        /// Values are stored unclamped here, so a mood built with anger 2 stays at 2 until an
        /// Adjust or Set call clamps it.
        /// </summary>
        public NPCMood(float anger, float happiness)
        {
            this.anger = anger;
            this.happiness = happiness;
        }

        public void AdjustAnger(float amount)
        {
            this.anger += amount;
            // For example, anger 0.8 adjusted by 0.5 gives 1.3, which clamps to 1.
            this.anger = Mathf.Clamp(this.anger, -1, 1);
        }

        public void AdjustHappiness(float amount)
        {
            this.happiness += amount;
            this.happiness = Mathf.Clamp(this.happiness, -1, 1);
        }

        public void SetAnger(float amount)
        {
            this.anger = amount;
            this.anger = Mathf.Clamp(this.anger, -1, 1);
        }

        public void SetHappiness(float amount)
        {
            this.happiness = amount;
            this.happiness = Mathf.Clamp(this.happiness, -1, 1);
        }

        public override string ToString()
        {
            // Two decimals in the invariant culture, so anger 0.5 prints as 0.50 with a dot in any
            // locale.
            return "Anger:" + anger.ToString("f2", System.Globalization.CultureInfo.InvariantCulture) + ". Happiness:" + happiness.ToString("f2", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
