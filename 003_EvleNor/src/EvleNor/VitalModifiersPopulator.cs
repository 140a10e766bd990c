/*
 * Builds one form for each vitals modifier of a Response under this transform. Populate calls
 * ClearTransform and then treats the current last child as a button. Each form is instantiated at
 * the end of a frame by its own coroutine, after which that button is moved back to the end.
 * AddNew appends a fresh modifier tagged with the current NPC form's ID and rebuilds the list.
 */
using System.Collections;
using UnityEngine;

namespace EvleNor
{
    public class VitalModifiersPopulator : MenuPopulator
    {
        public GameObject vitalModifiersFormPrefab;
        private Transform buttonTransform;

        private Response response;

        public void Populate(Response r)
        {
            this.response = r;
            ClearTransform(null, 1);

            // The last child left after clearing is taken as the button that must stay below the
            // forms.
            buttonTransform = transform.GetChild(transform.childCount - 1);

            foreach (var vitalModifier in r.vitalsModifiers)
            {
                StartCoroutine(DelayedCreateItem(vitalModifier));
            }
        }

        IEnumerator DelayedCreateItem(VitalsModifier item)
        {
            yield return new WaitForEndOfFrame();
            var go = Instantiate(vitalModifiersFormPrefab, transform, false);
            var populator = go.GetComponent<VitalModifiersForm>();
            populator.SetupForm(response, item);
            // Re-sent to the end after each form so it stays below every item.
            buttonTransform.SetAsLastSibling();
        }

        public void AddNew()
        {
            var vitalModifier = ScriptableObject.CreateInstance<VitalsModifier>();
            // Null when there is no current NPC form.
            vitalModifier.npcid = MainNPCForm.current?.npcID;
            response.vitalsModifiers.Add(vitalModifier);
            Populate(response);
        }
    }
}
