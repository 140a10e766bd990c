using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor{
    /// <summary>
    /// Object the player can take, look at, use, use with, or give. The start* fields capture the
    /// scene values in Awake so ResetState can restore them.
    /// </summary>
    public class TakeableObject : InteractiveObject {

        public bool canTake = true;
        public Texture2D icon;

        public string interactableItemName = "";
        public string interactText = "interacted";

        public AudioClip takeSound;
        public AudioClip interactSound;
        public bool isTaken = false;
        public bool canUse = true; //The ability to use this object with other objects.
        public bool canUseWith = false; //Allows use of the default Use method without overriding it.
        public bool givable = false; //The ability to call the Given method on another recipient object.

        public Texture2D visualInspectionImage = null; // I use the texture2d because I want the images to be square and this can be passed to other menus or the imagemenu itself.
        public string visualInspectionMessage = "";

        protected ImageMenu imageController;
        protected Transform sourceParent;
        protected Vector3 sourcePosition;

        protected Transform startParent;
        protected bool startIsTaken;
        protected bool startCanTake;
        protected bool startCanUse;
        protected bool startCanUseWith;
        protected bool startGivable;
        //This will fire off when loaded from library which happens when the player walks into the room when the script is parented beneath the playermanager.
        //When this happens the object will attempt to parent to a proper location. The problem is that if it's done in the prefab then it will attempt
        //to parent AT THE PREFAB LOCATION IN WORLD SPACE which leads to weird behavior.

        public override void Awake() {
            // Recorded before base.Awake so the snapshot holds the scene values, before any base
            // initialization runs.
            startParent = transform.parent;
            startIsTaken = isTaken;
            startCanTake = canTake;
            startCanUse = canUse;
            startCanUseWith = canUseWith;
            startGivable = givable;
            base.Awake();
        }

        public override void ResetState() {
            // Only indexed objects are reset; the null checks cover a destroyed object still
            // reached by a reset pass.
            if (this != null && this.gameObject != null && this.transform != null && isIndexed) {
                // false keeps the local transform, so the object goes back under its original
                // parent at its local offset.
                this.transform.SetParent(startParent, false);
                base.ResetState();
                isTaken = startIsTaken;
                canTake = startCanTake;
                canUse = startCanUse;
                canUseWith = startCanUseWith;
                givable = startGivable;
            }
        }

        public virtual string take(InteractiveObject target = null) {
            string message = "";
            Globals.sessionManager.LogAction("took", objectName);
            sourceParent = transform.parent;
            sourcePosition = transform.position;

            // The sound, the inventory message and the inventory entry apply only when the player
            // takes the item. An NPC taker gets an empty message.
            if (interactingEntity == Globals.playerManager.avatar) {
                if (takeSound != null) {
                    AudioSource.PlayClipAtPoint(takeSound, transform.position);
                }
                else {
                    //Take sfx from routine manager if the sound isn't defined. This also takes into account the chess pieces above which are artifacts of the room design.
                    //I could also remove the audioclips and only use the routine manager clips but this is more flexible/adaptable  
                    if (Globals.sfxManager != null) {
                        Globals.sfxManager.PlaySfx("Take");
                    }
                }

                if (AccessibilitySettingsMenu.tutorialMode > 0 && ControlSettingsMenu.gamerControls) {
                    message = displayName + " " + I2.Loc.LocalizationManager.GetTranslation("Objects/added to your inventory") + " ('i').";
                }
                else {
                    message = displayName + " " + I2.Loc.LocalizationManager.GetTranslation("Objects/added to your inventory") + ".";
                }

                Globals.playerManager.take(this);
            }

            // For any taker the object is hidden far below the scene and parented to the player
            // avatar. Because SetParent keeps local values, the local position becomes (0, -1000,
            // 0) under the avatar.
            transform.position = new Vector3(0, -1000, 0);
            transform.SetParent(Globals.playerManager.avatar.transform, false);

            isTaken = true;
            return message;
        }

        public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false) {

            Dictionary<string, System.Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);

            // fetchAll lists every option regardless of state.
            if (visualInspectionImage != null || fetchAll) {
                options.Add("look at", visuallyinspect);
            }

            // Parsed as (!isTaken && canTake) || fetchAll.
            if (!isTaken && canTake || fetchAll) {
                options.Add("take", take);
            }

            if (canUse || fetchAll) {
                options.Add("use", use);
            }

            if (canUseWith || fetchAll) {
                options.Add("use with", usewith);
            }

            if (givable || fetchAll) {
                options.Add("give to", giveto);
            }
            return options;

        }

        //Can a takeable object even be interacted with (inserted into an object?) Concretely I can't think of anything I would do this with. 
        //I could see doing this to do something special with waypoints to cleanly parent a script to a parent?
        //Scenario scripter needs to reference the target object and the source object (obj)
        public virtual string interact(InteractiveObject obj) {

            // This compares the GameObject name, not objectName, against interactableItemName.
            if (obj != null && obj.name.Equals(interactableItemName)) {
                Globals.sessionManager.LogAction("used " + objectName + " with", obj.objectName);
                if (interactSound != null) {
                    AudioSource.PlayClipAtPoint(interactSound, transform.position);
                }
                return interactText;
            }
            else {
                if (obj != null) {
                    Globals.sessionManager.LogAction("attempted to use " + objectName + " with", obj.objectName);
                }
                return "You can't do that...";
            }

        }

        public void renderers(bool flag) {

            Debug.Log(objectName + " renderers " + flag.ToString());

            foreach (Renderer r in gameObject.GetComponentsInChildren<Renderer>()) {
                r.enabled = flag;
            }

            // Deactivating the GameObject hides it as well, so the renderer toggle mostly matters
            // when flag is true.
            gameObject.SetActive(flag);
        }

        public virtual string use(InteractiveObject target = null) {
            Globals.sessionManager.LogAction("tried to use", objectName);

            return I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/I cant");
        }

        public virtual string usewith(InteractiveObject target = null) {
            // Puts the object on the cursor; the next click calls its UseOn on that target.
            Globals.contextMenu.carrying = this;
            return "";
        }

        public virtual string giveto(InteractiveObject target = null) {
            if (DialogMenu.openDialog != null) {
                // While a dialog is open the item goes straight to the NPC being talked to,
                // instead of onto the cursor.
                DialogMenu.openDialog.requesting.Given(this);
            }
            else {
                Globals.contextMenu.carrying = this;
            }
            
            return "";
        }

        public virtual string visuallyinspect(InteractiveObject target = null) {
            Globals.sessionManager.LogAction("looked at", objectName);

            if (imageController == null) {
                // The menu lookup is cached on first use.
                imageController = Globals.MenuGameObject.GetComponent<ImageMenu>();
            }
            imageController.image = visualInspectionImage;
            imageController.open(true);

            return visualInspectionMessage;
        }
    }
}
