/*
 * Instantiates the game system prefab once per run and records this in the static isLoaded flag,
 * then sends OnManagerLoaded to every active GameObject so they can react to the new managers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvleNor
{
    public class LoadGameSystem : MonoBehaviour
    {
        public GameObject gameSystemPrefab;
        /// <summary>
        /// Static, so the flag survives scene loads. It is set only after instantiation, inside
        /// Load.
        /// </summary>
        public static bool isLoaded;
        void Awake()
        {
            if (gameSystemPrefab != null && !isLoaded)
            {
                Debug.Log("LoadGameSystem::Start::The game system " + gameSystemPrefab.name + " wasn't loaded, loading it now...");
                StartCoroutine(Load());
            }
        }
        private IEnumerator Load()
        {
            // In a scene whose name contains "Loading", instantiation waits for the end of the
            // current frame.
            if (SceneManager.GetActiveScene().name.Contains("Loading"))
            {
                yield return new WaitForEndOfFrame();
            }
            GameObject gameSystem = Instantiate(gameSystemPrefab);
            gameSystem.transform.rotation = Quaternion.identity;
            gameSystem.transform.position = Vector3.zero;
            isLoaded = true;
            Debug.Log("LoadGameSystem::Start::The game system " + gameSystemPrefab.name + " is now loaded.");
            foreach (GameObject gObject in FindObjectsOfType<GameObject>())
            {
                // DontRequireReceiver keeps objects that have no OnManagerLoaded method from
                // raising errors.
                gObject.SendMessage("OnManagerLoaded", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
