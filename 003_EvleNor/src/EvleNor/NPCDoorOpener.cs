using EvleNor;
using UnityEngine;

namespace EvleNor {
    /// <summary>
    /// Script to define the proximity where an NPC will be prompted to open a door. At the moment, this can be
    /// any door-like thing in an IO (vertical half of an IO), as long as it has an OpenableDoor script.
    /// </summary>
    public class NPCDoorOpener : MonoBehaviour {
        
        public float doorOpenDistance = 1f;

        private void Update() {
            DoorRay();
        }

        private void DoorRay() {
            
            // Casts along this object's forward direction, so the door has to be ahead of the NPC.
            Ray theRay = new Ray(this.transform.position, this.transform.forward);
            Debug.DrawRay(theRay.origin, theRay.direction * doorOpenDistance, new Color(1f, 0.922f, 0.016f, 1));
            
            RaycastHit theHit = new RaycastHit();
            // Only the first hit counts, so a nearer collider in front of the door blocks it.
            if (Physics.Raycast(theRay, out theHit, doorOpenDistance)) {

                var clickedObject = theHit.transform;
                
                OpenableDoor door = clickedObject.GetComponent(typeof(OpenableDoor)) as OpenableDoor;

                // Walks up the parents because the collider may sit on a child of the object that
                // holds OpenableDoor.
                while (door == null && clickedObject.parent != null) {

                    // Get the object's parent
                    clickedObject = clickedObject.parent;

                    // Try and get a door out of it
                    door = clickedObject.GetComponent(typeof(OpenableDoor)) as OpenableDoor;
                }

                // Did we find a door-- or did we just get back a normal obj?
                if (door != null) {
                    // open the door
                    door.OpenDoor();
                }
            }
        }
    }
}
