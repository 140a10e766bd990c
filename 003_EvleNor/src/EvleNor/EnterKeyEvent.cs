/*
 * Invokes the configured event when the Submit button is pressed, but only while this object is
 * the selected UI element; select and deselect events toggle the flag that Update checks each
 * frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace EvleNor
{
    public class EnterKeyEvent : MonoBehaviour, ISelectHandler, IDeselectHandler {

        public bool canFire;
        public UnityEvent e;

        public void OnSelect(BaseEventData d) { canFire = true; }
        public void OnDeselect(BaseEventData d) { canFire = false; }

        private void Update()
        {
            if(canFire)
            {
                if(Input.GetButtonDown("Submit")) { e.Invoke(); }
            }
        }
    }
}
