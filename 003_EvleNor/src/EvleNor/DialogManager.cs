/*
 * Only holds a string-keyed dictionary of DialogOption objects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvleNor
{
  public class DialogManager : MonoBehaviour
  {
    public Dictionary <string, DialogOption> allDialogOptions = new Dictionary <string, DialogOption> ();
  }
}
