/*
 * Pushes non-kinematic rigidbodies that the character controller hits along this object's forward
 * direction, with force scaled by pushPower and the Animator's ActualSpeed.
 */
using UnityEngine;
using UnityEngine.AI;

public class PushScript : MonoBehaviour
{

    public float pushPower = 20.0f;

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        Rigidbody body = hit.collider.attachedRigidbody;

        // no rigidbody
        if (body == null || body.isKinematic)
        {
            return;
        }

        // With ActualSpeed at 0 the force is zero.
        body.AddForce(transform.forward * (pushPower * GetComponent<Animator>().GetFloat("ActualSpeed")));
        
    }
}
