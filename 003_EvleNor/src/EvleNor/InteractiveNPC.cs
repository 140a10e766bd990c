using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FCG;
using CrazyMinnow.SALSA;
using EvleNor;
using UnityEngine.AI;
using EvleNor.Helpers;

namespace EvleNor {
    /*
     * InteractiveNPC
     * This is a class for NPCs that are interactive with the player. Has a simple text box
     * that floats around, Mecanim controlling its animations, and MonoBehaviours for "knowing" 
     * where they are and "pathing" to locations.
     */
    public class InteractiveNPC : Conversationalist {
        
        public Transform head;

        protected Transform headTarget;

        protected Vector3 desiredHeadTargetPosition;

        public bool displayTutorialMessage = true;
        
        public Sitter sitter;

        protected GameObject tutorialMessagePrefab;
        private static int tutorialTapPatientCount;
        
        public Sprite profilePicture;

        protected Salsa salsa3D;

        public bool coughIsWet;
        
        public float coughFreq = float.MaxValue;
        
        public float coughSeverity;
        
        protected Coroutine coughRoutine;

        public override void Awake() {
            base.Awake();
            // NPCs with an empty npcID skip all setup, including head, audio and component wiring.
            if (this.npcID == "")
                return;

            //Try and find the head which some features need to use
            if (head == null) {
                headTarget = this.transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck/mixamorig:Head");

                if (headTarget == null) {
                    headTarget = this.transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck/mixamorig:Head");
                }

                if (headTarget == null) {
                    headTarget = this.transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck/mixamorig:Head_OffsetAxis/mixamorig:Head_FixedAxis/mixamorig:Head");
                }

                if (headTarget == null) {
                    headTarget = this.transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck/mixamorig:Head_OffsetAxis/mixamorig:Head_FixedAxis/mixamorig:Head");
                }

                // When a head bone is found, a "FakeHead" copy is placed at its position and used
                // as head. The real bone stays as headTarget, which Update follows.
                if (headTarget == null) {
                    headTarget = this.transform.Find("Head");
                } else {
                    var fodder = Resources.Load("FakeHead") as GameObject;
                    fodder = Instantiate(fodder, transform, false);
                    fodder.transform.position = headTarget.position;
                    head = fodder.transform;
                }

                if (head == null) {
                    head = this.transform;
                    
                    Debug.Log("InteractiveNPC::Awake:: Assumed head transform was root transform, no proper head found! " + gameObject.name);
                }
            }

            // Don't look at the narrator, they can't!
            if (this.name == "NARRATOR") {
                // Set after the head search, so the narrator never gets a head audio source or
                // speech bubble.
                head = null;
            }

            if (head == null) {
                Debug.Log("InteractiveNPC::Awake:: Could not find Head transform in " + gameObject.name);
            } else {
                // This is how I made lipsync work: source is placed on Head instead of body.
                AudioSource headAudioSource = head.GetComponent<AudioSource>();
                if (headAudioSource != null) {
                    // Voice audio comes from the head so that lip-sync and audio position follow
                    // the head.
                    audioSource = headAudioSource;
                    voiceSource = headAudioSource;
                } else {
                    audioSource = head.gameObject.AddComponent<AudioSource>();
                    voiceSource = audioSource;
					
                    audioSource.outputAudioMixerGroup = interactionMixerGroup;
                    audioSource.playOnAwake = false;
                    audioSource.loop = false;
                }

                // If we have a speech bubble, put it where it should be on the head so it tracks with the head movements
                if (speechBubblePrefab != null) {
                    // Parented with worldPositionStays false, so the bubble keeps its local offset
                    // relative to the head.
                    speechBubblePrefab.transform.SetParent(head, false);
                } else {
                    Debug.Log("InteractiveNPC::Awake:: " + gameObject.name + " had no speech bubble prefab");
                }
            }

            if (!disembodied) {
                //Find a Salsa3D on me and make it use the script on me for analysis
                salsa3D = GetComponent<Salsa>();

                Eyes eyes = GetComponent<Eyes>();

                // Eyes issue... 
                // Switch to not use SALSA's eyes for now
                if (eyes != null) {
                    eyes.headRandom = false;
                    eyes.headEnabled = false;
                }

                if (salsa3D != null) {
                    salsa3D.audioSrc = voiceSource;
                    salsa3D.useExternalAnalysis = false;
                } else {
                    Debug.Log("InteractiveNPC::Awake::No Salsa3D setup on " + gameObject.name + " - lipsync and eyes will be broken!");
                }

                // Get an AutoTalker on us - these do speech balloon animations when you set their lines 
                // to translate
                if (autoTalker == null) {
                    autoTalker = GetComponent<AutoTalker>();
                }

                if (autoTalker == null) {
                    autoTalker = gameObject.AddComponent<AutoTalker>();
                }

                if (autoTalker == null) {
                    Debug.Log("InteractiveNPC::Awake:: Couldn't find an AutoTalker on " + gameObject.name);
                }

                if (!GetComponent<AutoBlinker>())
                    gameObject.AddComponent<AutoBlinker>();

                AttackableEntity a = GetComponent<AttackableEntity>();

                if (a == null) {
                    a = gameObject.AddComponent<AttackableEntity>();
                }

                if (a != null) {
                    a.SetNpc(this);
                }

                // Try and find an animator script on us
                this.animator = GetComponent<Animator>();

                if (animator == null) {
                    Debug.Log("InteractiveNPC::Awake:: Could not find an Animator on " + gameObject.name);
                }

                if (walker == null) {
                    walker = GetComponent<Walker>();
                }

                if (walker == null) {
                    walker = this.gameObject.AddComponent<Walker>();
                }
                if (sitter == null) {
                    sitter = GetComponent<Sitter>();
                }
                // The narrator and telephone-type NPCs never get a Sitter added.
                if (sitter == null && npcID != "narrator" && classType != "telephone") {
                    sitter = this.gameObject.AddComponent<Sitter>();
                }
            }
        }

        /// <summary>
        ///  Used by context menu call to "attempt forced" speech.
        ///  Overriden by the NPC to set its head target/make it look at the player.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public override string talk(InteractiveObject target = null) {
            
            // VR-Mode uses the other mouse look script...
            if (!Menu.vrMode) {
                // point npc towards player camera
                if (head != null && npcID != "narrator" && !disembodied) {
                    // Turns the player's view toward this NPC before the base talk logic runs.
                    DisableableMouseLook.LookAt(head.transform);
                } else {
                    Debug.LogError("InteractiveNPC::talk::NPC's head transform not found. You need to set this up.");
                }
            }

            return base.talk();
        }

        /// <summary>
        /// Update - override for the base controller's update.
        /// 1. Check for changes in the head target and look towards that, if it exists.
        /// 2. Call the base update for the loading animations
        /// </summary>
        protected override void Update() {
            // Fix a bug with some head position being animated (sometimes a head would start far above the shoulders, at the height of the hips, etc)
            if (headTarget != null && head != null) {
                // Follows the head bone only when it has drifted more than 0.1 vertically.
                // Otherwise the target is Vector3.zero, which means "no target".
                if (Mathf.Abs(headTarget.position.y - head.position.y) > .1f) {
                    desiredHeadTargetPosition = headTarget.position;
                } else {
                    desiredHeadTargetPosition = Vector3.zero;
                }
            }

            // Check for whether to "look" in a direction
            if (desiredHeadTargetPosition != Vector3.zero) {
                // A lerp factor above 1 is clamped to 1, so the head snaps straight to the target.
                head.position = Vector3.Lerp(head.position, desiredHeadTargetPosition, 2f);
                if (isTalking && head != null) {
                    DisableableMouseLook.LookAt(head, true);
                    npcText.SetMoveTarget();
                }
            }
            
            // Update the speech animations
            // Update default conversationalist elements
            base.Update();
        }

        /// <summary>
        /// Act in response to being given something
        /// Plays happy feedback if given what they want
        /// Plays sad if not.
        /// This assumes that it is in the active_events catalog, which was set in NPCManager.
        /// </summary>
        /// <param name="t"></param>
        public override void Given(TakeableObject t) {
            if (t.GetType() == typeof(TakeableCup)) {
                TakeableCup cup = t as TakeableCup;
                if (npcText != null) {
                    SpeechLine speechLine = new SpeechLine(); speechLine.text = "Thanks.";
                    npcText.SetTextOverride(speechLine);
                }

                // The event name includes the NPC id, and the cup's fill goes along with it.
                Globals.scenario.NotifyEvents("cup.giveto." + npcID, cup.fill);

            } else {
                if (npcText != null) {
                    SpeechLine speechLine = new SpeechLine(); speechLine.text = "I don't want that...";
                    npcText.SetTextOverride(speechLine);
                }
                Globals.sessionManager.LogAction("gave " + t.objectName + " to", objectName);
            }
        }

        public override IEnumerator FireSpeech(Speech s) {
            yield return new WaitForSeconds(s.delay);

            // Waits the speech delay first; if the NPC has died during that time, the speech is
            // dropped.
            if (attackableEntity != null && attackableEntity.dead) {
                Debug.Log("InteractiveNPC::FireSpeech::" + npcID + " tried to talk while dead.");
            } else {
                // point npc towards player camera
                if (head != null) {
                    DisableableMouseLook.LookAt(head.transform);
                }

                SetSpeech(s.speechLines);
            }
        }

        /// <summary>
        /// coughFreq is the number of seconds between coughs. A value of 0 or less ends the loop,
        /// so no cough plays.
        /// </summary>
        public virtual void SetCoughing(float freq, bool isWet = false, float severity = 0.05f) {
            coughFreq = freq;
            coughIsWet = isWet;
            coughSeverity = severity;

            if (coughRoutine != null) {
                StopCoroutine(coughRoutine);
            }

            // Any running cough routine is replaced, so only one ever runs.
            coughRoutine = StartCoroutine(Cough());
        }

        public virtual void StopCoughing() {
            if (coughRoutine != null) {
                StopCoroutine(coughRoutine);
                coughRoutine = null;
            }
        }

        // Thread to do coughing behavior if there's some kind of cough active, then sleep!
        private System.Collections.IEnumerator Cough() {
            while (coughFreq > 0) {

                animator.SetFloat("coughing", coughSeverity);
                animator.SetBool("wet_cough", coughIsWet);
                animator.SetTrigger("cough");

                // Re-read on each pass, so SetCoughing takes effect from the next cough onward.
                yield return new WaitForSeconds(coughFreq);
            }
        }

        public bool IsCoughing() {
            // Returns true even after the loop has ended with a positive frequency, since the
            // routine reference isn't cleared there.
            if (coughRoutine != null && coughFreq > 0) {
                return true;
            }

            return false;
        }
    }
}
