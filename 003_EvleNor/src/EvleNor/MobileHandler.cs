/*
 * Registers SceneLoaded with Unity's SceneManager each time this component is enabled, so the
 * callback runs after every scene load and receives the loaded scene and its load mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvleNor
{
    public class MobileHandler : MonoBehaviour
    {
        void OnEnable()
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }

        void SceneLoaded(Scene s, LoadSceneMode m)
        {
        
        }
    }
}
