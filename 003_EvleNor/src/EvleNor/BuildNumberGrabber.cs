/*
 * Replaces the %%buildnumber%% placeholder with BuildInfo.buildNumber, once at Start, in a legacy
 * Text and in a TextMeshPro label if either is on this object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EvleNor
{
  public class BuildNumberGrabber : MonoBehaviour
  {
    void Start()
    {
      Text myText = GetComponent<Text>();

      if (myText != null)
      {
        myText.text = myText.text.Replace("%%buildnumber%%", BuildInfo.buildNumber.ToString());
      }

      TMP_Text myModernText = GetComponent<TMP_Text>();

      if (myModernText != null)
      {
        myModernText.text = myModernText.text.Replace("%%buildnumber%%", BuildInfo.buildNumber.ToString());
      }
    }
  }
}
