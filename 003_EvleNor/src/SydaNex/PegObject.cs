/*
 * A takeable object that accepts one specific hole: interacting with that hole reactivates it,
 * shows its renderers and moves it to placedPosition, while any other target is refused with a
 * message.
 */
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{
    public class PegObject : TakeableObject
    {
        public InteractiveObject hole;
        public Vector3 placedPosition;

        new protected void Awake()
        {
            base.Awake();
            // set the placed position to wherever the object initially was in the scene if not explicitly set
            if (this.placedPosition.x == 0 && this.placedPosition.y == 0 && this.placedPosition.z == 0)
                this.placedPosition = transform.position;
        }

        public override string interact(InteractiveObject attemptedHole)
        {
            // Only the configured hole is accepted; any other object falls through to the refusal.
            if (attemptedHole == hole)
            {
                Globals.sessionManager.LogAction("placed " + objectName + " in", attemptedHole.objectName);
                this.gameObject.SetActive(true);
                // Child renderers are turned back on as well, in case they were disabled
                // separately from the object.
                foreach(Renderer renderer in gameObject.GetComponentsInChildren<Renderer>()) { renderer.enabled = true; }
                this.gameObject.transform.position = this.placedPosition;
                return this.interactText;
            }
            // A null target gets no log entry but the same refusal text.
            if(attemptedHole != null) Globals.sessionManager.LogAction("attempted to place " + objectName + " in", attemptedHole.objectName);
            return "You can't put that there!";
        }
    }
}    
