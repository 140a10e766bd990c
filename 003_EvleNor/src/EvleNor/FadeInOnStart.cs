/*
 * On Start, runs the Fader on this object once with the inspector's direction and speed and no
 * completion message.
 */
using UnityEngine;

namespace EvleNor
{
  [RequireComponent(typeof(Fader))]
  public class FadeInOnStart : MonoBehaviour
  {
    public float fadeSpeed = 0.5f;
    public bool fadeToBlack = false;

    void Start()
    {
      GetComponent<Fader>().StartFader(fadeToBlack, fadeSpeed, null, "");
    }
  }
}
