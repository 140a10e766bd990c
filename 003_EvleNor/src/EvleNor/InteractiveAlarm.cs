/*
 * Plays an alarm sound through the object's audio source when switched on from the interaction
 * menu, and stops it when switched off, logging each switch to the session manager; ResetState
 * puts it back to the on/off state captured in Awake.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EvleNor
{
    /// <summary>
    /// Defines an alarm clock. Doesn't do anything other than play a sound
    /// </summary>
    public class InteractiveAlarm : TouchableObject
    {
        public AudioClip alarmNoise;
        public bool activated = false;
        protected bool startActivated;
        public bool loopAlarm = true;

        public override void Awake()
        {
            // Captured before base.Awake so ResetState can restore the inspector-set starting
            // state after activated has changed at runtime.
            this.startActivated = this.activated;
            base.Awake();
        }

        public override void ResetState()
        {
            activated = startActivated;
            if (audioSource != null)
                audioSource.Stop();
            // Reuses activate, so resetting an alarm that starts on restarts the sound and logs
            // another activation.
            if (activated)
                activate();
            base.ResetState();
        }

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);

            // Only the action that changes the state is offered, unless fetchAll asks for both.
            if (!activated || fetchAll)
                options.Add("activate", activate);

            if (this.activated || fetchAll)
                options.Add("deactivate", deactivate);

            return options;
        }

        public virtual string activate(InteractiveObject target = null)
        {
            activated = true;
            audioSource.clip = alarmNoise;
            // A spatial blend of 0 makes the sound fully 2D, so it plays at the same volume
            // wherever the listener stands.
            audioSource.spatialBlend = 0;
            audioSource.loop = loopAlarm;
            audioSource.Play();
            Globals.sessionManager.LogAction("activated alarm", objectName);

            return "Alarm pressed.";
        }

        public virtual string deactivate(InteractiveObject target = null)
        {
            audioSource.Stop();
            activated = false;
            Globals.sessionManager.LogAction("deactivated alarm", objectName);
            return "";
        }
    }
}
