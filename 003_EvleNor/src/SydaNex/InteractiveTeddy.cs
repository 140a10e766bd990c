/*
 * Adds "poke" and "squeeze" to an interactive object's menu; each action logs itself to the
 * session manager, queues animation clips and returns text for the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvleNor;

namespace SydaNex {
    public class InteractiveTeddy : InteractiveObject {
        void Awake() {
            base.Awake();
        }

        public string poke(InteractiveObject target = null) {
            Globals.sessionManager.LogAction("poked bear", objectName);
            // Once makes the queued clips play a single time rather than loop.
            GetComponent<Animation>().wrapMode = WrapMode.Once;
            // CrossFadeQueued waits for the current clip to end, then fades over 0.3 seconds.
            GetComponent<Animation>().CrossFadeQueued("idle", 0.3f);
            return "You poke the bear...";
        }
        public string squeeze(InteractiveObject target = null) {
            Globals.sessionManager.LogAction("squeezed bear", objectName);
            GetComponent<Animation>().wrapMode = WrapMode.Once;
            GetComponent<Animation>().CrossFadeQueued("walk", 0.3f);
            // Three walk clips are queued to play back to back.
            GetComponent<Animation>().CrossFadeQueued("walk", 0.1f);
            GetComponent<Animation>().CrossFadeQueued("walk", 0.1f);

            return "You squeeze the bear...";
        }

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false) {
            Dictionary<string, Func<InteractiveObject, string>> dict = base.getMenuOptions(fetchAll);
            // Dictionary.Add throws if the base menu already holds this key.
            dict.Add("poke", poke);
            dict.Add("squeeze", squeeze);
            return dict;
        }
    }
}
