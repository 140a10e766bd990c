/*
 * Keeps a camera hovering at a fixed offset above the player's avatar, following it in LateUpdate
 * after the frame's movement. The avatar comes from the global player manager when the component
 * is enabled. If there is no player or avatar, the component disables itself, so the follow step
 * is skipped.
 */
using UnityEngine;

namespace EvleNor
{
    public class NavMenuCameraController : MonoBehaviour
    {
        public GameObject avatar;
        public Camera camera;
        public Vector3 offset;

        protected virtual void Awake()
        {
            camera = GetComponent<Camera>();
            // Set unconditionally, so it overrides any offset entered in the Inspector: 11 units
            // straight up.
            offset = new Vector3(0, 11f, 0);

        }

        protected virtual void OnEnable()
        {

            if (Globals.playerManager != null && Globals.playerManager.avatar != null)
            {
                avatar = Globals.playerManager.avatar;
            }
            else
            {
                this.enabled = false;
            }

        }

        private void LateUpdate()
        {
            if (isActiveAndEnabled)
            {
                transform.position = avatar.transform.position + offset;
            }

        }
    }
}
