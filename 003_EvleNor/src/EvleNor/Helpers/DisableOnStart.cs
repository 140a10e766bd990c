/*
 * Deactivates its own GameObject the first time Start runs.
 */
using UnityEngine;

namespace EvleNor.Helpers
{
    public class DisableOnStart : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            gameObject.SetActive(false);
        }
    }
}
