/*
 * Rebuilds the line forms of one speech, creating each after the end of the frame in a coroutine.
 * AddNewSpeechLine creates a line, gives it an AnimationOverrider on the speech's NPC, registers
 * it in SpeechLine.allSpeechLines and rebuilds.
 */
namespace EvleNor
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using EvleNor.Helpers;

    public class SpeechLinePopulator : MenuPopulator
    {
        public GameObject speechLineFormPrefab;

        Speech speech;

        public void Populate(Speech s) {

            // saveX 0 clears every child; this list has no add button to keep.
            ClearTransform(saveX: 0);
            speech = s;
            foreach (SpeechLine l in s.speechLines) {
                StartCoroutine(DelayedCreateItem(l));
            }
        }

        private IEnumerator DelayedCreateItem(SpeechLine item) {
            yield return new WaitForEndOfFrame();
            GameObject go = Instantiate(speechLineFormPrefab, transform, false);
            SpeechLineForm slf = go.GetComponent<SpeechLineForm>();
            slf.SetupForm(speech, item);
        }

        public void AddNewSpeechLine() {
            SpeechLine form = ScriptableObject.CreateInstance<SpeechLine>();
            // Needs a prior Populate so speech is set, and speech.npcid must resolve to an NPC
            // through GetNPC.
            form.animations = speech.GetNPC().gameObject.AddComponent<AnimationOverrider>();
            form.speech = speech;
            speech.speechLines.Add(form);
            SpeechLine.allSpeechLines.Add(form);
            Populate(speech);
        }
    }
}
