/*
 * In the editor, while the object is selected, draws a small yellow sphere at the mount point and
 * an arrow along its forward direction.
 */
using EvleNor;
using UnityEngine;

namespace EvleNor
{
    public class MountPoint : MonoBehaviour
    {
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(transform.position, 0.03f);

            DrawArrow.ForGizmo(transform.position, transform.forward / 3.0f, 0.1f, 20f);
        }
    }
}
