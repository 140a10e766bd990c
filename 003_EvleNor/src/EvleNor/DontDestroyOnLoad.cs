/*
 * Keeps this object alive across scene loads from Awake onward.
 */
using UnityEngine;

namespace EvleNor
{
  public class DontDestroyOnLoad : MonoBehaviour
  {
    void Awake()
    {
      DontDestroyOnLoad(this);
    }
  }
}
