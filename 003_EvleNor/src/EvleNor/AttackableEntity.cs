/*
 * Lets a character react to being punched or shot, scoring, logging and notifying the scenario
 * along the way. An entity linked to a Conversationalist through SetNpc reacts as an NPC; with no
 * link, a shot is handled as the player being knocked out. A punch flinches and then flees, and
 * the scenario ends 2.5 s after the flee. An unscripted shot on a non-pacifist NPC kills it. A
 * shot on the player knocks them out. In both shot cases the scenario ends 5 s after the death
 * animation, unless Scenario.interactResponses holds a scripted response for the event.
 */
using System.Collections;
using CrazyMinnow.SALSA;
using I2.Loc;
using UnityEngine;
using EvleNor.Helpers;

namespace EvleNor
{
    /// <summary>
    /// This component is to enable entities, such as NPCs, to be striken and shot, triggering an appropriate reaction.
    /// </summary>
    public class AttackableEntity:MonoBehaviour
    {
        /// <summary>
        /// Stays null until SetNpc is called; while null, Punched skips scoring and logging, and
        /// Shot takes the player branch.
        /// </summary>
        private Conversationalist npc;
        /// <summary>
        /// Only SetNpc assigns this, so Grunt makes no sound on an entity that was never linked.
        /// </summary>
        private AudioSource voiceSource;
        private Animator animator;
        public float bedSize = 15f;
        /// <summary>
        /// Set by Die or by the player knockout; once true, Shot returns at once, so a second shot
        /// can't score or die again.
        /// </summary>
        public bool dead = false;
        public bool pacifist = false; // if set the NPC will not count against the player

        /// <summary>
        /// Head bob value saved at the moment the player is shot, so ResetHeadBob can put it back.
        /// </summary>
        private bool origHeadBobSetting;

        protected virtual void Awake()
        {
            animator = GetComponent<Animator>();
            if (animator == null)
            {
                Debug.Log("AttackableEntity::Awake::Could not find animator on " + gameObject.name);
            }
        }

        /// <summary>
        /// Takes the NPC's voice source at call time so that Grunt can play on it.
        /// </summary>
        public void SetNpc(Conversationalist npc)
        {
            this.npc = npc;
            voiceSource = npc.voiceSource;
        }

        /// <summary>
        /// Scores -3 and logs only for a linked, non-pacifist NPC; the impact sound and the
        /// flinch-then-flee sequence run for every entity.
        /// </summary>
        public void Punched()
        {
            if (npc != null && !pacifist) {
                Globals.scenario.AddScoreEvent(-3, LocalizationManager.GetTranslation("ScoreCard/Fighting is not the answer"), LocalizationManager.GetTranslation("ScoreCard/Attacked") + " " + npc.objectName, false);
                Globals.sessionManager.LogAction("punched", npc.objectName);
            }
            Globals.sfxManager.PlaySfx("Punch_Impact");
            StartCoroutine(DelayedPunchReaction());
        }

        /// <summary>
        /// Flinch plays 0.2 s after the punch and the flee starts 0.2 + 0.5 = 0.7 s after it.
        /// </summary>
        public IEnumerator DelayedPunchReaction()
        {
            yield return new WaitForSeconds(0.2f);
            Flinch();
            yield return new WaitForSeconds(0.5f);
            Flee();
        }

        protected void Flinch()
        {
            animator.SetTrigger("flinch1");
            Grunt();
        }

        protected void Death()
        {
            animator.SetBool("dying_backwards", true);
            Grunt();
        }

        /// <summary>
        /// The clip is picked from the object's name, ignoring case: "Woman_Clerk" gets
        /// Grunt_Female and "Guard_2" gets Grunt_Male.
        /// </summary>
        protected void Grunt() {
            if (voiceSource != null)
            {
                string lowerName = gameObject.name.ToLowerInvariant();
                if (lowerName.Contains("female") || lowerName.Contains("woman"))
                {
                    voiceSource.clip = Globals.sfxManager.GetClip("Grunt_Female");
                }
                else
                {
                    voiceSource.clip = Globals.sfxManager.GetClip("Grunt_Male");
                }
                voiceSource.loop = false;
                voiceSource.Play();
            }
        }

        /// <summary>
        /// Broadcasts "&lt;id&gt;.fled" first; the default walk to "outside.left" runs only when no
        /// scripted response handles that event. The scenario end is scheduled either way, even for
        /// an unlinked entity.
        /// </summary>
        protected void Flee()
        {
            if (npc != null) {
                Globals.scenario.NotifyEvents(npc.id + ".fled");
                if (!Scenario.interactResponses.ContainsKey(npc.id + ".fled"))
                {
                    npc.SetMood(0, 0, 0.1f);
                    npc.SetDestination(new WalkerDestination().SetParameters(npc.id, "outside.left", 2f, 1f, false, false, "", 0.9f, 0.9f, false, true, "", 0f, 0f, 0f));
                }
            }
            StartCoroutine(Globals.scenario.DelayedEndScenario(2.5f));
        }

        /// <summary>
        /// Handles a hit from a projectile weapon. NPCs and the player take separate branches, and
        /// both check for a scripted response before applying the default reaction.
        /// </summary>
        public void Shot(TakeableProjectileWeapon gun)
        {
            // if already dead don't respond to shots
            if (dead) return;

            // This is an exact type comparison: a null gun counts as a real shot, and only an
            // exact TakeableThermometer is ignored.
            if (gun?.GetType() != typeof(TakeableThermometer))
            {
                if (npc != null) {
                    Globals.sessionManager.LogAction("shot", npc.objectName);
                    // notify other NPCs in the scene of the shooting
                    Globals.scenario.NotifyEvents(npc.id + ".shot");
                    // A scripted response for "<id>.shot" or the pacifist flag skips both the
                    // penalty and the death; the shot is still logged and broadcast.
                    if (!Scenario.interactResponses.ContainsKey(npc.id + ".shot") && !pacifist)
                    {
                        // apply default reaction i.e. NPC is shot and dies
                        Globals.scenario.AddScoreEvent(-5, LocalizationManager.GetTranslation("ScoreCard/Fighting is not the answer"), LocalizationManager.GetTranslation("ScoreCard/Attacked") + " " + npc.objectName, false);
                        Die();
                        return;
                    }
                } else {
                    Globals.sessionManager.LogAction("shot", gameObject.name);
                    Globals.scenario.NotifyEvents("player.shot");
                    // Saved before the response check, so the value is captured even when a
                    // scripted response takes over.
                    origHeadBobSetting = ControlSettingsMenu.headBob;
                    if (!Scenario.interactResponses.ContainsKey("player.shot")) {
                        Globals.scenario.AddScoreEvent(-5, "You were knocked out.", "Attacked", false);

                        // Head bob is forced on during the knockout and put back by ResetHeadBob 1
                        // s after the death animation starts.
                        ControlSettingsMenu.headBob = true;
                        StartCoroutine(DelayedShotReaction());

                        dead = true;
                        animator.SetTrigger("dead");

                        DisableableMouseLook.avatarToRotate = null;
                    }
                }
            }
        }

        /// <summary>
        /// Timeline from the shot: the death animation and grunt come at 0.2 s, the head bob is
        /// restored at 1.2 s for the player only, and the scenario ends about 5.2 s after the shot.
        /// </summary>
        public IEnumerator DelayedShotReaction()
        {
            yield return new WaitForSeconds(0.2f);
            Death();

            if (npc == null) {
                StartCoroutine(DelayedActions.Void(1f, ResetHeadBob));
            }

            StartCoroutine(Globals.scenario.DelayedEndScenario(5f));
        }

        /// <summary>
        /// Puts the saved head bob value back; when it was off, the camera is also pointed back at
        /// the avatar's cameraMount.
        /// </summary>
        private void ResetHeadBob() {
            // Reset the player.
            ControlSettingsMenu.headBob = origHeadBobSetting;
            if (!origHeadBobSetting) {
                DisableableMouseLook.LookAt(Globals.playerManager.avatar.GetComponent<PlayerNetworked>().cameraMount, false);
            }
        }

        /// <summary>
        /// Fires the "dead" trigger at once and starts DelayedShotReaction for the falling
        /// animation and the scenario end. It also turns off Eyes, if present, so the eyes stop
        /// moving on the body.
        /// </summary>
        protected void Die()
        {
            StartCoroutine(DelayedShotReaction());
            animator.SetTrigger("dead");
            dead = true;
            Eyes eyes = GetComponent<Eyes>();
            if (eyes != null) {
                eyes.enabled = false;
            }
        }
    }
}
