/*
 * Rebuilds the spawn-event rows of one response, keeping the last child as the add button. Each
 * row is created in a coroutine after the end of the frame rather than during Populate, so the
 * button is moved last again after each one. AddNewSpawnEvent appends a new event and rebuilds the
 * whole list.
 */
namespace EvleNor
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class SpawnEventPopulator : MenuPopulator
    {
        public GameObject spawnEventForm;

        Transform buttonTransform;
        Response response;

        public void Populate (Response r) {
            response = r;
            ClearTransform(null, 1);

            buttonTransform = transform.GetChild(transform.childCount - 1);

            foreach (SpawnEvent e in r.spawns) {
                StartCoroutine(DelayedCreateItem(e));
            }
        }

        private IEnumerator DelayedCreateItem(SpawnEvent item) {
            yield return new WaitForEndOfFrame();
            GameObject go = Instantiate(spawnEventForm, transform, false);
            SpawnEventForm sef = go.GetComponent<SpawnEventForm>();
            sef.SetupForm(response, item);
            buttonTransform.SetAsLastSibling();
        }

        public void AddNewSpawnEvent() {
            SpawnEvent e = ScriptableObject.CreateInstance<SpawnEvent>();
            response.spawns.Add(e);
            Populate(response);
        }
    }
}
