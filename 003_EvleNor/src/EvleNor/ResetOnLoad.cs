/*
 * Records the object's position, rotation and scale when enabled and restores them after every
 * scene load until disabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvleNor
{
    public class ResetOnLoad : MonoBehaviour
    {
        private Vector3 startPosition;
        private Quaternion startRotation;
        private Vector3 startScale;

        void OnEnable()
        {
            // A disable then enable records the current transform again.
            startPosition = transform.position;
            startRotation = transform.rotation;
            startScale = transform.localScale;

            SceneManager.sceneLoaded += SceneLoaded;
        }

        void OnDisable()
        {
            // Removing the handler stops resets for disabled objects.
            SceneManager.sceneLoaded -= SceneLoaded;
        }

        private void SceneLoaded(Scene s, LoadSceneMode m)
        {
            Reset();
        }

        public void Reset()
        {
            transform.position = startPosition;
            transform.rotation = startRotation;
            transform.localScale = startScale;
        }
    }
}
