/*
 * Rebuilds the speech forms of one response after the end of the frame, keeping the last child as
 * the add button and moving it after each new form.
 */
namespace EvleNor
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class SpeechPopulator : MenuPopulator
    {
        public GameObject speechFormPrefab;

        Response r;
        Transform buttonTransform;
        

        public void Populate (Response r) {
            this.r = r;
            ClearTransform(null, 1);
            buttonTransform = transform.GetChild(transform.childCount - 1);
            
            foreach (Speech s in r.speeches) {
                StartCoroutine(DelayedCreateItem(s));
            }
        }

        private IEnumerator DelayedCreateItem(Speech speech) {

            yield return new WaitForEndOfFrame();
            GameObject go = Instantiate(speechFormPrefab, transform, false);
            SpeechForm sf = go.GetComponent<SpeechForm>();
            sf.SetupForm(r, speech);
            buttonTransform.SetAsLastSibling();
        }

        public void AddNewSpeech() {
            Speech s = ScriptableObject.CreateInstance<Speech>();
            // The speaker defaults to the NPC of MainNPCForm.current; with no current form the ?.
            // leaves npcid null, and SpeechForm then replaces an unlisted ID with the first
            // dropdown option.
            s.npcid = MainNPCForm.current?.npcID;
            r.speeches.Add(s);
            Populate(r);
        }
    }
}
