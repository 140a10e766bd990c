/*
 * A weapon item that equips into the right-hand mount of the interacting entity's WeaponsSystem,
 * unequips back to where it was, and fires. equip and unequip keep isEquipped, the collider, the
 * carried item and the animator bool in step. A fire call goes through UseOn, which FireAt and the
 * "fire" menu option also reach. It sends "Shot" to a target within range, raises a scenario
 * event, and starts FireFor when no burst is running. A burst shows particles, an animation
 * trigger and looping sound for at least half a second, and on automatic weapons it continues
 * while firing stays true; Update clears firing once the hold input is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor{

    public class TakeableProjectileWeapon : TakeableObject {

        /// <summary>
        /// Each is activated and played during a burst, then stopped and deactivated afterwards;
        /// Awake starts them off.
        /// </summary>
        public GameObject[] firedParticles;
        public AudioClip firedSound;

        /// <summary>
        /// Captured by equip just before reparenting and restored by unequip; position and rotation
        /// are world-space values.
        /// </summary>
        public Transform originalParent;
        public Vector3 originalPosition;
        public Quaternion originalRotation;

        /// <summary>
        /// rotationOffset is applied as an extra Euler rotation after matching the mount.
        /// positionOffset becomes the local position under the mount, replacing the world position
        /// set just before it.
        /// </summary>
        public Vector3 rotationOffset;
        public Vector3 positionOffset;

        public string animationState = "pistol";
        public bool isEquipped;
        public string fireAnimation = "";
        /// <summary>
        /// Nothing in this class assigns these, so ResetState returns isEquipped and firing to
        /// false.
        /// </summary>
        protected bool startIsEquipped;
        protected bool startFiring;
        public bool firing = false;
        /// <summary>
        /// When false, a burst stops after one 0.5 s interval even if the input is still held.
        /// </summary>
        public bool automatic = true;
        /// <summary>
        /// Compared with the world distance between target and weapon. At 20, a target 15 units
        /// away gets Shot and one 25 away does not, but the Fire event is raised either way.
        /// </summary>
        public float range = 20f;

        public float appliedForce = 100f;

        public bool explosive = false;
        public float explosionRadius = 1f;

        public GameObject targeted;

        /// <summary>
        /// The use, use-with and give flags are cleared before base.Awake records the start values,
        /// so ResetState keeps them off.
        /// </summary>
        public override void Awake() {
            canUse = false;
            canUseWith = false;
            givable = false;
            base.Awake();
            ParticlesOff();
        }

        /// <summary>
        /// Weapon state resets first, then TakeableObject.ResetState reparents to the starting
        /// parent and restores the item flags.
        /// </summary>
        public override void ResetState() {
            if (this != null && this.gameObject != null && this.transform != null && isIndexed) {
                isEquipped = startIsEquipped;
                firing = startFiring;
                base.ResetState();
            }
        }

        /// <summary>
        /// Once the hold control is released, firing drops to false and FireFor ends at its next
        /// interval check.
        /// </summary>
        protected virtual void Update() {
            if (firing == true && !ControlSchemeHandler.isHeld) {
                firing = false;
            }
        }

        protected void ParticlesOff() {
            foreach (GameObject gameObject in firedParticles) {
                if (gameObject.activeSelf) {
                    gameObject.SetActive(false);
                }
                var system = gameObject.GetComponent<ParticleSystem>();
                if (system != null) {
                    system.Stop();
                }
            }
        }

        protected void ParticlesOn() {
            foreach (GameObject gameObject in firedParticles) {
                if (!gameObject.activeSelf) {
                    gameObject.SetActive(true);
                }
                var system = gameObject.GetComponent<ParticleSystem>();
                if (system != null) {
                    system.Play();
                }
            }
        }

        /// <summary>
        /// Loops the fired clip so it keeps sounding until StopSound runs at the end of the burst.
        /// </summary>
        protected void PlaySound() {
            if (audioSource != null) {
                audioSource.enabled = true;
                audioSource.clip = firedSound;
                audioSource.loop = true;
                audioSource.Play();
            }
        }

        protected void StopSound() {
            if (audioSource != null) {
                if (audioSource.isPlaying) {
                    audioSource.Stop();
                }
            }
        }

        public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false) {

            Dictionary<string, System.Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);

            // equip is offered only for a taken, unequipped weapon, and unequip only for an
            // equipped one. fire is offered only when the interacting entity is not the player
            // avatar.
            if ((isTaken && !isEquipped) || fetchAll) {
                options.Add("equip", equip);
            }

            if ((isTaken && isEquipped) || fetchAll) {
                options.Add("unequip", unequip);
            }

            if (interactingEntity != Globals.playerManager.avatar || fetchAll) {
                if ((isTaken && isEquipped) || fetchAll) {
                    options.Add("fire", UseOn);
                }
            }
            return options;
        }

        /// <summary>
        /// With no interacting entity the player avatar is assumed. For the player, PG13 mode or an
        /// already carried item returns a localized refusal before any change. Otherwise the sound
        /// plays and an already equipped weapon is left where it is. Returns an empty string on
        /// success.
        /// </summary>
        public virtual string equip(InteractiveObject target = null) {
            if (interactingEntity == null) {
                interactingEntity = Globals.playerManager.avatar;
            }
            if (interactingEntity == Globals.playerManager.avatar && AccessibilitySettingsMenu.PG13mode == true) {
                return I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/PG13 mode is active");
            }

            if (interactingEntity == Globals.playerManager.avatar && Globals.contextMenu.carrying != null) {
                return I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/You already have something equipped");
            }

            if (Globals.sfxManager != null) {
                Globals.sfxManager.PlaySfx("Equip_Weapon");
            }

            if (interactingEntity != null) {

                // A WeaponsSystem is added on demand, so the steps below depend on its
                // rightHandWeaponMount being set.
                var wm = interactingEntity.GetComponent<WeaponsSystem>();
                if (wm == null) {
                    wm = interactingEntity.AddComponent<WeaponsSystem>();
                }

                if (wm != null && !isEquipped) {

                    originalParent = transform.parent;
                    originalRotation = transform.rotation;
                    originalPosition = transform.position;

                    // Parents first, then snaps world rotation and position to the mount, then
                    // applies the offsets. The carried item and log entry apply only to the
                    // player.
                    transform.SetParent(wm.rightHandWeaponMount, false);

                    transform.rotation = wm.rightHandWeaponMount.rotation;
                    transform.Rotate(rotationOffset);
                    transform.position = wm.rightHandWeaponMount.position;

                    //Offset back and up slightly
                    transform.localPosition = positionOffset;
                    if (interactingEntity == Globals.playerManager.avatar) {
                        Globals.contextMenu.carrying = this;
                        Globals.sessionManager.LogAction("equipped", objectName);
                    }
                    isEquipped = true;

                    if (GetComponent<Collider>() != null) {
                        GetComponent<Collider>().enabled = false;
                    }
                }
            }

            UpdateAnimationState();

            return "";
        }

        /// <summary>
        /// Restores the saved parent and world position and rotation; when the weapon is not
        /// equipped, only the sound and the animator update happen.
        /// </summary>
        public virtual string unequip(InteractiveObject target = null) {
            if (interactingEntity == null) {
                interactingEntity = Globals.playerManager.avatar;
            }

            if (Globals.sfxManager != null) {
                Globals.sfxManager.PlaySfx("Equip_Weapon");
            }

            if (interactingEntity != null && isEquipped) {

                transform.SetParent(originalParent, false);
                transform.rotation = originalRotation;
                transform.position = originalPosition;

                if (interactingEntity == Globals.playerManager.avatar) {
                    Globals.contextMenu.carrying = null;
                    Globals.sessionManager.LogAction("unequipped", objectName);
                }
                isEquipped = false;

                if (GetComponent<Collider>() != null) {
                    GetComponent<Collider>().enabled = true;
                }
            }
            UpdateAnimationState();
            return "";
        }

        /// <summary>
        /// Sets the animator bool named by animationState ("pistol" by default) to isEquipped, so
        /// equipping and unequipping both update it.
        /// </summary>
        private void UpdateAnimationState() {
            //Animate the carrying state
            Animator a = GetAnimator();
            if (a != null) {
                a.SetBool(animationState, isEquipped);
            } else {
                Debug.Log("TakeableProjectileWeapon::UpdateAnimationState::Could not animate equipping the weapon. Couldn't find the animator for the interacting entity.");
            }
        }
        /// <summary>
        /// Prefers the interacting entity's Animator. It falls back to the avatar's when there is
        /// no interacting entity, and returns null when neither exists.
        /// </summary>
        private Animator GetAnimator() {
            Animator a = null;
            if (interactingEntity == null && Globals.playerManager.avatar != null) {
                a = Globals.playerManager.avatar.GetComponent<Animator>();
            }

            if (interactingEntity != null) {
                a = interactingEntity.GetComponent<Animator>();
            }
            return a;
        }

        public string TargetPlayer(InteractiveObject target = null) {
            targeted = Globals.playerManager.avatar;
            return "";
        }

        /// <summary>
        /// A null target keeps the previously targeted object, so the shot goes to the last target.
        /// </summary>
        public string FireAt(GameObject target = null) {
            if (target != null) {
                targeted = target;
            }
            return UseOn(target != null ? target.GetComponent<InteractiveObject>() : null);
        }

        /// <summary>
        /// targeted persists between calls, so a later call without a target still aims at the last
        /// one. Each call, not each burst interval, sends one Shot and one event.
        /// </summary>
        public override string UseOn(InteractiveObject target) {
            //This fires by MinimalistHandController when on mobile to fire when button is down
            //The opposite method fires when the button is let go in MinimalHandlerController.CheckSpecialHoldButtonLetGo

            if (target != null) {
                targeted = target.gameObject;
            }

            // A burst already running is not restarted; this call only keeps firing true.
            if (firing == false) {
                StartCoroutine(FireFor(0.5f));
            }
            //Dead man switch, you have to hold down(on) the firing button to fire.
            firing = true;

            
            if (targeted != null) {
                if (Vector3.Distance(targeted.transform.position, this.gameObject.transform.position) < range) {
                    //Send the player or targeted object the shot message and they decide how to handle this.
                    targeted.SendMessage("Shot", this, SendMessageOptions.DontRequireReceiver);
                }
                // interactingEntity must carry an InteractiveObject, or building this event name
                // throws; a target without one raises the untargeted Fire event.
                InteractiveObject targetedObject = targeted.GetComponent<InteractiveObject>();
                // With shooter objectName "guard", weapon "pistol" and target "crate", the event
                // is "guard.pistol.Fire.crate".
                Globals.scenario.NotifyEvents(interactingEntity.GetComponent<InteractiveObject>().objectName + "." + objectName + ".Fire" + (targetedObject != null ? "." + targetedObject.objectName : ""));
            }
            else {
                Globals.scenario.NotifyEvents(interactingEntity.GetComponent<InteractiveObject>().objectName + "." + objectName + ".Fire");
            }

            return "";
        }

        /// <summary>
        /// Effects start at once, and the first wait always lasts time seconds. With time 0.5 and
        /// the input released at 1.2 s, Update clears firing, the loop sees it at 1.5 s and the
        /// burst ends there. firing is then set false, so the next fire call starts a new burst.
        /// </summary>
        protected IEnumerator FireFor(float time) {
            ParticlesOn();
            FireAnimation();
            this.PlaySound();

            //Wait at least .5 seconds. More time if still holding.
            yield return new WaitForSeconds(time);
            while (firing == true && automatic == true) {
                yield return new WaitForSeconds(time);
            }
            ParticlesOff();
            StopSound();
            firing = false;
        }

        /// <summary>
        /// Triggered once per burst, only when a trigger name is set and an animator is found.
        /// </summary>
        protected void FireAnimation() {
            if (fireAnimation != "") {
                Animator a = GetAnimator();
                if (a != null) {
                    a.SetTrigger(fireAnimation);
                }
            }
            
        }

    }
}
