/*
 * Adds a "wash hands" option to the base menu. Choosing it resets the player's hand germs to zero,
 * shows the localized message and runs the tap. Running the tap shows the water particles and
 * plays the sink sound for particleTime seconds, then hides and stops them; Run_Tap does this
 * without washing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Audio;
using I2.Loc;
using EvleNor.Helpers;

namespace EvleNor
{
    /// <summary>
    /// Sink the player can wash hands at, running the tap for a while
    /// 
    /// Dependencies: None
    /// </summary>
    public class InteractiveSink : InteractiveObject
    {
        public float particleTime = 3f;
        public ParticleSystem waterParticle;
        public AudioSource sinkAudioSource;

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            var options = base.getMenuOptions(fetchAll);

            options.Add("wash hands", this.wash_hands);

            return options;
        }


        public virtual string wash_hands(InteractiveObject target = null)
        {
            Globals.gameText.SetText(SafeLocalize.Localize("Messages/Hands washed"));

            if (Globals.playerManager != null)
            {
                // Skipped when there is no player manager, but the tap still runs.
                Globals.playerManager.SetHandGerms(0.0f);
            }

            StartCoroutine(RunTap());

            return SafeLocalize.Localize("Messages/Hands washed");
        }

        public virtual void Run_Tap()
        {
            StartCoroutine(RunTap());
        }

        IEnumerator RunTap()
        {
            // Without a water particle system the coroutine does nothing, so the sink sound does
            // not play either.
            if (waterParticle != null)
            {
                waterParticle.gameObject.SetActive(true);
                sinkAudioSource?.Play();
                yield return new WaitForSeconds(particleTime);
                waterParticle.gameObject.SetActive(false);
                sinkAudioSource?.Stop();
            }
        }
    }
}
