/*
 * Turns this object each frame so that it faces the head attachment on Globals.playerManager, and
 * it can ignore differences in height.
 */
using UnityEngine;

namespace EvleNor
{
  public class FacePlayer : MonoBehaviour
  {
    public bool isInstant = true;
    public float rotationSpeed = 1.0f;
    public bool lockYrotation = true;

    void Update()
    {
      // Update passes true, so the smooth Lerp path runs only when other code calls DoFacing with
      // false or with no argument.
      DoFacing(true);
    }

    public void DoFacing(bool instant = false)
    {
      // comes backward, so we want the inverse
      if (Globals.playerManager.headAttachment != null)
      {
        Vector3 realTarget;

        // The head's height is used for both points, so the direction is level and the object
        // turns only about the Y axis.
        if (lockYrotation == true)
        {
          realTarget = (new Vector3(Globals.playerManager.headAttachment.transform.position.x, Globals.playerManager.headAttachment.transform.position.y, Globals.playerManager.headAttachment.transform.position.z) - new Vector3(transform.position.x, Globals.playerManager.headAttachment.transform.position.y, transform.position.z)).normalized;
        }
        else
        {
          realTarget = (Globals.playerManager.headAttachment.transform.position - transform.position).normalized;
        }

        Quaternion rotationTo = Quaternion.LookRotation(-realTarget);

        if (instant == false)
        {
          // Each frame covers deltaTime × rotationSpeed of the remaining angle; at 1.0 and 60 fps
          // that is about 1/60 of the way.
          transform.rotation = Quaternion.Lerp(transform.rotation, rotationTo, Time.deltaTime * rotationSpeed);
        }
        else
        {
          transform.rotation = rotationTo;
        }
      }
    }
  }
}
