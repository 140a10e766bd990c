/*
 * Runs a talking scenario character. It finds the character's entry in the scenario XML, builds
 * its voice, vitals, walking destinations, interact events and dialog tree from that entry, and
 * writes them all back out through ToXml. Start registers the character in the shared
 * allConversationalists table and, after a short delay, calls NetworkLoadNPCData, which retries
 * every half second until the scenario file is up to date and then sets ready and readyState. talk
 * and getMenuOptions load the data on demand if it is not ready, open the shared DialogMenu and
 * report events to Globals.scenario. Mood changes are blended into animator floats by
 * interpolators that Update samples each frame, and Update also advances the vitals.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.Xml;
using UnityEngine.XR;
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using System.IO;
using EvleNor.Helpers;
using I2.Loc;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators;
using Random = UnityEngine.Random;

namespace EvleNor
{
    /// <summary>
    /// objectName, examineText, defaultBehaviour and the indexing flags used below belong to the
    /// TouchableObject base.
    /// </summary>
    public class Conversationalist : TouchableObject
    {
        /// <summary>
        /// Tracks load progress: NetworkLoadNPCData moves to LoadingMetaData, LoadDialogOptions to
        /// LoadingDialog, and a load that finds its entry ends at Ready; when no entry matches, the
        /// state stays at LoadingMetaData.
        /// </summary>
        public enum ReadyState { NotStarted, LoadingMetaData, LoadingDialog, Ready };

        /// <summary>
        /// Registry shared by all instances. Start adds by npcID for indexed objects, a successful
        /// load adds by the XML id if absent, ChangeNpcId rekeys, Unload removes by npcID and
        /// UnloadNPCs clears it.
        /// </summary>
        static public Dictionary<string, Conversationalist> allConversationalists = new Dictionary<string, Conversationalist>();

        /// <summary>
        /// Read from the entry's id attribute during a load and empty until then, which ToXml
        /// treats as the sign to load first; SubstituteNPCNames matches tokens against this field.
        /// </summary>
        public string id = "";
        public string directory = "";
        /// <summary>
        /// Path prefix to the character's element in the scenario XML; the load appends an id
        /// predicate to it. The delayed load in Start and the on-demand loads both need it
        /// non-empty.
        /// </summary>
        public string xPath = "";
        /// <summary>
        /// Key used to find the XML entry, the registry slot, event names such as
        /// player.&lt;npcID&gt;.talk, and the audio file prefix in DeleteAudio.
        /// </summary>
        public string npcID = "";
        public string classType = "";
        public string avatar = "";
        public string spawnPoint = "";
        /// <summary>
        /// When false, WaitBeforeLoadNpcData hides the object once loading is done; ToXml writes it
        /// to the spawn element's atLoad attribute.
        /// </summary>
        public bool spawnOnLoad = false;
        public Voice gcVoice;
        /// <summary>
        /// Set true on a successful load and also when no XML entry matches, so the polling loop
        /// and the on-demand loads stop in both cases.
        /// </summary>
        public bool ready = false;
        public ReadyState readyState = ReadyState.NotStarted;
        public bool isTalking = false;
        //PLAYER State
        public List<WalkerDestination> destinations = new List<WalkerDestination>();
        /// <summary>
        /// Controls whether getMenuOptions offers talk, unless fetchAll is set.
        /// </summary>
        public bool willTalk = true;
        // END PLAYER STATE
        protected DialogMenu dialogMenu;
        public NPCMood mood;
        /// <summary>
        /// Both stay null until the first BlendMood; Update drives the animator mood floats only
        /// once both exist.
        /// </summary>
        FloatInterpolaterer angerInterpolater;
        FloatInterpolaterer happinessInterpolater;
        /// <summary>
        /// Written by ToXml; replaced by a clone of vitals when the XML has a startVitals element,
        /// otherwise it keeps the instance built in Awake.
        /// </summary>
        public PatientVitals startingVitals;
        /// <summary>
        /// Live values, advanced each frame by Update and changed by UpdateVitals.
        /// </summary>
        public PatientVitals vitals;
        protected Animator animator;
        public AnimationOverrider startAnimations;
        public AudioMixerGroup voiceMixerGroup;

        public SpeechBubbleController npcText;
        protected GameObject speechBubblePrefab;
        public AudioSource voiceSource;

        /// <summary>
        /// Ordered, so ToXml writes options back in the order they were loaded; the values are
        /// DialogOption objects.
        /// </summary>
        public OrderedDictionary allDialogOptions = new OrderedDictionary();
        public List<string> allDialogClasses = new List<string>();

        /// <summary>
        /// Loaded from interact_event elements, fired once by WaitBeforeLoadNpcData and saved by
        /// ToXml.
        /// </summary>
        public List<InteractEvent> interactions = new List<InteractEvent>();
        public string selectedClass = "";

        /// <summary>
        /// When true, SetDestination still waits out its delay but never moves the character.
        /// </summary>
        public bool disembodied = false;
        protected AutoTalker autoTalker;
        public AttackableEntity attackableEntity;
        public bool isSpawned;
        public Walker walker;
        public bool canBeAdministeredTo = true;

        public override void Awake() 
        {
            // Resets load state before the base Awake runs; the mood starts at zero anger and zero
            // happiness and the default click action is talk.
            readyState = ReadyState.NotStarted;
            base.Awake();
            selectedClass = "";
            mood = new NPCMood(0f, 0f);
            defaultBehaviour = "talk";
            walker = GetComponent<Walker>();

            //***************************
            // PLAYER State
            //***************************
            if (npcText == null)
            {
                // Looks for a speech bubble already in the hierarchy first and instantiates the
                // Speech Bubble resource as a child only when none is found, so a prefab that
                // already has one is not given a second.
                npcText = gameObject.GetComponentInChildren<SpeechBubbleController>();
            }
            if (npcText == null)
            {
                speechBubblePrefab = Instantiate(Resources.Load<GameObject>("Speech Bubble"), transform);
                npcText = speechBubblePrefab.GetComponent<SpeechBubbleController>();
            }
            if (npcText != null)
            {
                // objectName here is the value before any XML load, since the XML name is applied
                // only later by NetworkLoadNPCData.
                npcText.npcName = objectName;
                npcText.npc = this;
            }
            else
                Debug.LogError("Conversationalist::Awake:: Couldn't find a SpeechBubbleController on the " + gameObject.name + " NPC. Has the Speech Bubble prefab been added?");

            if (voiceSource == null)
            {
                // Fallback chain: the assigned source, then an AudioSource on this object, then a
                // newly added one.
                voiceSource = GetComponent<AudioSource>();
            }
            if (voiceSource == null)
            {
                voiceSource = gameObject.AddComponent<AudioSource>();
            }
            if (voiceSource == null)
            {
                Debug.LogError("Conversationalist::Awake:: Couldn't find or add an AudioSource to " + gameObject.name);
            }
            //***************************
            // END PLAYER State
            //***************************
            gcVoice = new Voice();
            // Default voice used until a load replaces gcVoice with the values from the XML voice
            // element.
            gcVoice.name = "en-AU-WaveNet-B";
            gcVoice.ssmlGender = SsmlVoiceGender.MALE;     // 0=ignored, 1=male, 2=female, 3=neutral
            gcVoice.naturalSampleRateHertz = 44100;
            gcVoice.languageCodes = new string[1];         // default cariable has just one item
            gcVoice.languageCodes[0] = "en-AU";

            // Note that at this point we don't know which animator to use.
            animator = GetComponent<Animator>();
            // Both vitals objects are built from the Animator found now and tagged with the npcID
            // set on the component; a load later sets vitals.npcid again from the id it was given.
            vitals = new PatientVitals(animator);
            startingVitals = new PatientVitals(animator);
            vitals.npcid = npcID;
            startingVitals.npcid = npcID;
        }

        // Called to change the animation
        protected virtual void Update()
        {
            // Mood floats change only after BlendMood has created both interpolators.
            if (animator != null)
            {
                if (angerInterpolater != null && happinessInterpolater != null)
                {
                    animator.SetFloat("angry_happy", angerInterpolater.CurrentValue());
                    animator.SetFloat("sad_happy", happinessInterpolater.CurrentValue());
                }
            }
            if (vitals != null)
            {
                // Advances the vitals every frame, independent of whether there is an animator.
                vitals.ApplyTimeToVitals();
            }
        }

        /// <summary>
        /// Menu callback; the target argument is unused and the result is always an empty string,
        /// matching the Func&lt;InteractiveObject, string&gt; shape the menu dictionary stores.
        /// </summary>
        public virtual string talk(InteractiveObject target = null)
        {
            // On-demand load for when the delayed load from Start has not completed; if the
            // scenario file is not yet up to date, this only schedules a retry, so the menu may
            // open before the data arrives.
            if (!ready && xPath != "")
            {
                Debug.Log("Conversationalist::getMenuOptions::Safeguard Loading NPC data! " + gameObject.name);
                NetworkLoadNPCData(xPath, npcID);
            }
            isTalking = true;
            if (dialogMenu != null)
            {
                // An open menu is closed and reopened so that it opens with this character as the
                // requester; with no DialogMenu, as when Start never found one, only the events
                // below happen.
                if (dialogMenu.isOpen)
                {
                    dialogMenu.close(true);
                }

                dialogMenu.requesting = this;
                unhighlight();
                dialogMenu.open(true);
            }
            //Track interactions
            Globals.scenario.NotifyEvents("player." + npcID + ".talk");
            // Along with the player.<npcID>.talk scenario event above, the session log records the
            // talk under npcID.
            Globals.sessionManager.LogAction("talked to", npcID);
            return "";
        }

        /// <summary>
        /// Builds the context menu on top of the base entries. fetchAll returns every option
        /// regardless of state, adding close, kill, fall down and get up; otherwise talk depends on
        /// willTalk, edit on Scenario.editMode and close on an open dialog. Dictionary.Add throws
        /// on an existing key, so none of these names may already come from the base.
        /// </summary>
        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, Func<InteractiveObject, string>> menu = new Dictionary<string, Func<InteractiveObject, string>>();
            if (!ready && xPath != "")
            {
                Debug.Log("Conversationalist::getMenuOptions::Safeguard Loading NPC data! " + gameObject.name);
                NetworkLoadNPCData(xPath, npcID);
            }
            menu = base.getMenuOptions(fetchAll);
            // A single | evaluates both sides; with bools the result is the same as ||.
            if (willTalk | fetchAll)
            {
                // Wraps talk so the menu's target argument is dropped.
                Func<InteractiveObject, string> talk = (target) => { return this.talk(); };
                menu.Add("talk", talk);
            }
            if (Scenario.editMode)
            {
                menu.Add("edit", this.edit);
            }
            if ((dialogMenu != null && dialogMenu.isOpen) | fetchAll)
            {
                menu.Add("close", this.close_dialog);
            }
            if (fetchAll)
            {
                menu.Add("kill", this.kill);
                menu.Add("fall down", this.fallDown);
                menu.Add("get up", this.getUp);

            }

            return menu;
        }

        public string edit(InteractiveObject target = null)
        {
            // Opens the scenario editor on its Actors tab and, after 0.05 s, selects this
            // character; FindIndex gives -1 when no dropdown entry text equals npcID, and that
            // value goes to SelectNPC unchanged.
            var esm = Globals.MenuGameObject.GetComponent<EditScenarioMenu>();
            esm.SetSelectedTab("Actors");
            esm.open(true);
            StartCoroutine(DelayedActions.Void(0.05f,
               () =>
               {
                   if ((esm.npcsDropdown != null) && (esm.npcsDropdown.dropdown != null))
                   {
                       esm.npcsDropdown.SelectNPC(esm.npcsDropdown.dropdown.options.FindIndex(x => x.text == npcID));
                   }
               }));  // delay is needed for the dropdown to be populated
            return "";
        }


        /// <summary>
        /// dialogMenu must be set here, and Start finds it only when both directory and xPath are
        /// given.
        /// </summary>
        public string close_dialog(InteractiveObject target = null)
        {
            dialogMenu.close(false);
            return "";
        }

        /// <summary>
        /// Reuses the shooting path with no shooter; a character without an AttackableEntity is
        /// unaffected.
        /// </summary>
        public string kill(InteractiveObject target = null)
        {
            AttackableEntity ae = GetComponent<AttackableEntity>();
            if (ae != null)
            {
                ae.Shot(null);
            }
            return "";
        }

        /// <summary>
        /// Starts the fall animation at once, but LayDownDelayed sets the lying flag and disables
        /// walking only after the next physics step; getUp reverses both immediately.
        /// </summary>
        public string fallDown(InteractiveObject target = null)
        {
            animator.SetTrigger("falling_down");
            StartCoroutine(LayDownDelayed());
            return "";
        }

        IEnumerator LayDownDelayed()
        {
            yield return new WaitForFixedUpdate();
            animator.SetBool("lying", true);
            GetComponent<Walker>().enabled = false;
        }

        public string getUp(InteractiveObject target = null)
        {
            animator.SetBool("lying", false);
            GetComponent<Walker>().enabled = true;
            return "";
        }

        /// <summary>
        /// Runs its loading only once a scenario file is known; otherwise nothing is registered or
        /// loaded here, and only the on-demand loads in talk and getMenuOptions remain.
        /// </summary>
        public void Start()
        {
            attackableEntity = GetComponent<AttackableEntity>();
            if ((Globals.scenario == null) || (string.IsNullOrEmpty(Globals.scenario.xmlFilename)))
            {
                // scenario not ready so quit here
                return;
            }
            Debug.Log("Conversationalist::Start::" + gameObject.name + ": npcID:" + npcID
                + ". xPath: " + xPath + " d: " + directory);
            if (isIndexed)
            {
                // A second instance whose npcID is already in the registry is marked ready without
                // loading anything and never gets a DialogMenu reference.
                if (allConversationalists.ContainsKey(npcID))
                {
                    Debug.Log("Conversationalist::Start::" + npcID + " was already loaded!!??");
                    ready = true;
                    return;
                }
                else
                {
                    allConversationalists.Add(npcID, this);
                }
            }
            // Without both a directory and an xPath, no delayed load starts and dialogMenu stays
            // null, so talk cannot open a dialog.
            if ((directory != "") && (xPath != ""))
            {
                //For loads from xml so so much later for network loads
                StartCoroutine(WaitBeforeLoadNpcData());
                dialogMenu = Globals.MenuGameObject.GetComponent<DialogMenu>();
                if (dialogMenu == null)
                {
                    Debug.LogError("Conversationalist::Start:: Could not find DialogMenu on " + gameObject.name);
                }
            }
            else
            {
                Debug.Log("Conversationalist::Start::Tried to load NPC data without knowing where to load it. " + gameObject.name);
            }
        }

        /// <summary>
        /// Waits 0.2 s before loading. For a character not spawned at load, it then polls every 0.1
        /// s until ready and deactivates the object, undoing the SetActive(true) done by a
        /// successful load. When spawnOnLoad is true there is no wait, so the events fired are
        /// whatever interactions holds when the load call returns.
        /// </summary>
        protected IEnumerator WaitBeforeLoadNpcData()
        {
            yield return new WaitForSeconds(0.2f);
            NetworkLoadNPCData(xPath, npcID);
            if (!spawnOnLoad)
            {
                while (!ready)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                gameObject.SetActive(false);
            }

            //***************************
            // Preparing to fire interact events
            Debug.Log("Conversationalist::OnStartClient Preparing to fire " + interactions.Count + " interact events for " + id);
            // Fires each loaded interact event once, in list order.
            if (interactions != null && interactions.Count > 0)
            {
                foreach (InteractEvent ie in interactions)
                {
                    Debug.Log("Conversationalist::OnStartClient Firing InteractEvent " + ie.interactCommand);
                    ie.Fire();
                }
            }
            //***************************
        }

        /// <summary>
        /// Loads and parses the whole scenario file on each call and applies this character's
        /// entry. The xPath and npcID parameters shadow the fields of the same names; the callers
        /// here pass those fields. If the scenario is not up to date, it schedules ReattemptLoad
        /// and returns, leaving ready false.
        /// </summary>
        public virtual void NetworkLoadNPCData(string xPath, string npcID)
        {
            readyState = ReadyState.LoadingMetaData;

            Debug.Log("Conversationalist::BaseNetworkLoadNPCData:: Loading NPC data for " + npcID);
            XmlHelper conversationalistDesc = new XmlHelper();
            string filenameString = Globals.scenario.xmlFilename; // Map data

            try
            {
                if (Globals.scenario.upToDate)
                {
                    conversationalistDesc.Load(filenameString);
                }
                else
                {
                    Debug.Log("Conversationalist::BaseNetworkLoadNPCData:: Scenario is not available locally. Waiting...");
                    // Wait till its loaded
                    StartCoroutine(ReattemptLoad());
                    return;
                }
            }
            catch (FileNotFoundException)
            {
                Debug.Log("Scenario::LoadScenario:: Could not load " + filenameString + "");
            }
            catch (XmlException e)
            {
                Debug.Log("Scenario::LoadScenario:: Invalid XML in " + filenameString + "");
                Debug.LogException(e);
            };

            // Selects the one entry whose id attribute equals npcID under the given path; e.g. a
            // path "//NPC" with id "nurse" gives "//NPC[@id='nurse']". If the scenario load above
            // threw, the helper holds no document and this finds nothing, so the else branch below
            // runs; a deferred load returns above and leaves the character not ready.
            string structureItemXpath = xPath + "[@id='" + npcID + "']";
            XmlNode structureItem = conversationalistDesc.SelectSingleNode(structureItemXpath);
            if (structureItem != null)
            {
                // The id and name attributes and the examine element must exist: SelectSingleNode
                // returns null for a missing node, and reading InnerText on that throws.
                string idString = structureItem.SelectSingleNode("@id").InnerText;
                id = idString;
                string nameString = structureItem.SelectSingleNode("@name").InnerText;
                string examineString = structureItem.SelectSingleNode("examine").InnerText;
                // The translation runs as a coroutine on the scenario object, and its result
                // reaches examineText only through OnTranslationReadyExamine.
                if (Globals.scenario.requiresTranslation)
                {
                    // Translate the examine text
                    Globals.scenario.StartCoroutine(GoogleTranslateBuffer.MakeRequest(examineString, OnTranslationReadyExamine));
                }
                // Replaces whatever destinations were set before, passing this character to each
                // loaded one.
                destinations = WalkerDestination.LoadFromXml(this, structureItem.SelectNodes("destination"));

                // A fresh Voice replaces the Awake defaults. An ssmlGender value other than MALE,
                // FEMALE or NEUTRAL leaves the gender at the Voice default; ToXml writes the enum
                // name, so saved values read back the same way.
                gcVoice = new Voice();
                gcVoice.name = XmlHelper.CheckAndSetString(structureItem, "voice/@name");
                string ssmlGender = XmlHelper.CheckAndSetString(structureItem, "voice/@ssmlGender");
                if (ssmlGender == "MALE") gcVoice.ssmlGender = SsmlVoiceGender.MALE;
                if (ssmlGender == "FEMALE") gcVoice.ssmlGender = SsmlVoiceGender.FEMALE;
                if (ssmlGender == "NEUTRAL") gcVoice.ssmlGender = SsmlVoiceGender.NEUTRAL;
                gcVoice.naturalSampleRateHertz = XmlHelper.CheckAndSetInt(structureItem, "voice/@naturalSampleRateHertz");
                gcVoice.languageCodes = new string[1];         // default cariable has just one item
                gcVoice.languageCodes[0] = XmlHelper.CheckAndSetString(structureItem, "voice/@languageCode");

                interactions = InteractEvent.LoadFromXml(structureItem.SelectNodes("interact_event"));
                Debug.Log("Conversationalist::NetworkLoadNPCData Found " + interactions.Count + " interact events for " + idString);

                // An AnimationOverrider is added only when the entry has an animations element,
                // and only then does ToXml write one back.
                XmlNode animOverride = structureItem.SelectSingleNode("animations");
                if (animOverride != null)
                {
                    startAnimations = gameObject.AddComponent<AnimationOverrider>();
                    startAnimations.LoadFromXml(animOverride);
                    startAnimations.UpdateAnimationState();
                }

                if (string.IsNullOrEmpty(nameString))
                {
                    nameString = "no_name";
                }
                objectName = nameString;
                examineText = examineString;

                // Also sets readyState to LoadingDialog as a side effect.
                allDialogOptions = LoadDialogOptions(npcID, structureItem.SelectSingleNode("dialog"));

                //***************************
                // Moved from OnStartServer
                // Get and Set the object vitals
                XmlNode variations = structureItem.SelectSingleNode("startVitals");
                // Vitals keep their Awake instance and are filled from startVitals when that
                // element is present; startingVitals then becomes a clone, otherwise it stays the
                // Awake default that ToXml writes.
                vitals.npcid = npcID;
                if (variations != null)
                {
                    vitals.LoadFromXml(variations);
                    startingVitals = vitals.Clone();
                }


                //***************************
                // PLAYER State
                //***************************
                // Walkers have their own destination patterns so we start the first one.
                if (destinations != null && destinations.Count > 0)
                {
                    // Only the first destination's walker settings are applied here;
                    // DoSpawnActions starts the actual walk to it.
                    WalkerDestination wd = destinations[0];
                    SetWalkerParameters(wd);
                }
                //***************************
                // END PLAYER State
                //***************************

                //***************************
                // Sets the object to ready
                ready = true;
                //***************************
                readyState = ReadyState.Ready;

                // Activates the object even if it was hidden; WaitBeforeLoadNpcData hides it again
                // for characters not spawned at load.
                gameObject.SetActive(true);

                // Send initial mood events
                Globals.scenario.NotifyEvents(idString + ".anger", mood.anger);
                Globals.scenario.NotifyEvents(idString + ".happiness", mood.happiness);

                // Registers under the XML id, which can differ from the npcID key that Start used;
                // an existing key is left as it is.
                if (!Conversationalist.allConversationalists.ContainsKey(idString))
                {
                    Conversationalist.allConversationalists.Add(idString, this);
                }
            }
            else
            {
                Debug.Log("Conversationalist::NetworkLoadNPCData:: Couldn't load NPC data for " + structureItemXpath);
                // Marks the character ready even though nothing was loaded, so waiting loops end;
                // readyState stays at LoadingMetaData.
                ready = true;
            }
        }

        /// <summary>
        /// currently unused. originally used to speed up initial response of AI customer, but now seems to make it worse
        /// </summary>
        protected void LLMWarmupCompleted()
        {
            Debug.Log("Conversationalist LLM warmup completed: " + npcID);
        }

        // Called after the game initially starts
        public virtual void DoSpawnActions()
        {
            //***************************
            // PLAYER State
            //***************************
            if (destinations != null && destinations.Count > 0)
            {
                // Walking begins with the first destination, whose settings the load already
                // applied; isSpawned is set below whether or not there is one.
                StartCoroutine(SetDestination(destinations[0]));
            }
            isSpawned = true;
        }

        /// <summary>
        /// Retries after 0.5 s; NetworkLoadNPCData schedules another retry while the scenario is
        /// still not up to date, so this repeats every half second until it is.
        /// </summary>
        protected IEnumerator ReattemptLoad()
        {
            yield return new WaitForSeconds(0.5f);
            NetworkLoadNPCData(xPath, npcID);
        }

        /// <summary>
        /// Applies a finished examine-text translation. Full-width question marks and commas become
        /// ASCII ones, and the two-character sequence of a backslash followed by r is removed,
        /// which is not a carriage return. An empty result with no error leaves examineText
        /// unchanged, and RequestCompleted is called on every path, including errors.
        /// </summary>
        private void OnTranslationReadyExamine(string translated, string error)
        {
            if (error == null && !string.IsNullOrEmpty(translated))
            {
                translated = translated.Replace("？", "?");
                translated = translated.Replace("，", ",");
                translated = translated.Replace("\\r", "");
                examineText = translated;
            }
            else if (error != null)
            {
                Debug.LogError("Conversationalist::OnTranslationReadyExamine::" + error);
            }
            GoogleTranslateBuffer.RequestCompleted();
        }

        /// <summary>
        /// Converts the XML for a dialog tree into the dialog options. Called from NetworkLoadNPCData.
        /// </summary>
        public OrderedDictionary LoadDialogOptions(string npcID, XmlNode dialogXML)
        {
            // Returns an empty dictionary when the entry has no dialog element; otherwise
            // DialogOption.LoadFromXml builds the dictionary from the option children.
            readyState = ReadyState.LoadingDialog;

            LoadTask loadDialogTask = ProgressBarHUD.AddTask("Load dialog", npcID);
            OrderedDictionary responseDictionary = new OrderedDictionary();
            if (dialogXML == null)
            {
                Debug.Log("Conversationalist::LoadDialogOptions:: Passed a null dialogXML reference, cannot load dialog for " + gameObject.name);
                return responseDictionary;
            }
            XmlNodeList dialogOptions = dialogXML.SelectNodes("option");
            responseDictionary = DialogOption.LoadFromXml((Conversationalist)this, dialogOptions);
            Debug.Log("Conversationalist::LoadDialogOptions:: Loaded the dialog options for " + name + ": there were: " + responseDictionary.Count + " options");
            ProgressBarHUD.CompleteTask(loadDialogTask);
            return responseDictionary;
        }

        /// <summary>
        /// Logs the end of the talk, clears isTalking and tells the speech bubble it is no longer
        /// interacting; npcText must be set by now.
        /// </summary>
        public virtual void closeConversation()
        {
            Globals.sessionManager.LogAction("stopped talking to", npcID);
            isTalking = false;
            npcText.SetInteracting(false);
        }



        // These should be implemented by the sub class
        protected delegate string SetDialogType(string s);

        public virtual string VariableSubstitution(string text)
        {
            string sub_text = text.Replace("%%playername%%", PlayerProfileSettingsMenu.playerName);
            sub_text = sub_text.Replace("%% playername %%", PlayerProfileSettingsMenu.playerName);
            sub_text = sub_text.Replace("%%npcname%%", objectName);
            sub_text = sub_text.Replace("%% npcname %%", objectName);
            sub_text = SubstituteNPCNames(sub_text);
            return sub_text;
        }

        /// <summary>
        /// Resolves one %%id%% token at a time. For "ask %%doc%% now", start is 4, then 6 after
        /// skipping the marks, and end is 3 (the index of %% in "doc%% now"), so the id is "doc". A
        /// match replaces both forms with that character's objectName and recurses for the next
        /// token; the first token with no match ends the recursion, leaving it and any later tokens
        /// unchanged.
        /// </summary>
        public virtual string SubstituteNPCNames(string text)
        {
            int start = text.IndexOf("%%");
            if (start >= 0)
            {
                start += 2;
                int end = text.Substring(start).IndexOf("%%");
                if (end >= 0)
                {
                    string npcID = text.Substring(start, end);

                    // FindObjectsOfType returns only active objects, so characters hidden because
                    // spawnOnLoad is false are not matched.
                    Conversationalist[] conversationalists = FindObjectsOfType<Conversationalist>();
                    bool found = false;
                    foreach (Conversationalist c in conversationalists)
                    {
                        if (c.id == npcID)
                        {
                            text = text.Replace("%%" + npcID + "%%", c.objectName);
                            text = text.Replace("%% " + npcID + " %%", c.objectName);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        Debug.Log("Conversationalist::SubstituteNPCNames:: Could not replace " + npcID + " with NPC name.");
                    else
                        text = SubstituteNPCNames(text);
                }
            }
            return text;
        }

        /// <summary>
        /// Adds the modifiers to the current mood, whereas SetMood replaces it; both report the new
        /// values as &lt;id&gt;.anger and &lt;id&gt;.happiness events and blend the animator over
        /// period seconds.
        /// </summary>
        public void UpdateMood(float angerModifier, float happinessModifier, float period = 0.3f)
        {
            mood.AdjustAnger(angerModifier);
            mood.AdjustHappiness(happinessModifier);
            Globals.scenario.NotifyEvents(id + ".anger", mood.anger);
            Globals.scenario.NotifyEvents(id + ".happiness", mood.happiness);
            BlendMood(period);
        }

        public void SetMood(float angerModifier, float happinessModifier, float period = 0.3f)
        {
            mood.SetAnger(angerModifier);
            mood.SetHappiness(happinessModifier);
            Globals.scenario.NotifyEvents(id + ".anger", mood.anger);
            Globals.scenario.NotifyEvents(id + ".happiness", mood.happiness);
            BlendMood(period);
        }

        public void UpdateVitals(VitalsModifier vitalsModifier)
        {
            vitals.ApplyModifier(vitalsModifier);
        }

        /// <summary>
        /// Starts new interpolations from the animator's current angry_happy and sad_happy values
        /// toward the mood values, over period seconds from now, so a blend already in progress
        /// continues from its current point instead of jumping. Without an Animator, nothing is
        /// blended.
        /// </summary>
        protected void BlendMood(float period = 0.3f)
        {
            if (animator != null)
            {
                angerInterpolater = new FloatInterpolaterer(Time.time, period,
                    animator.GetFloat("angry_happy"), mood.anger);

                happinessInterpolater = new FloatInterpolaterer(Time.time, period,
                    animator.GetFloat("sad_happy"), mood.happiness);
            }
        }

        /// <summary>
        /// Coroutine that waits destination.delay seconds; then, unless the character is
        /// disembodied or the destination is invalid, it applies the destination's walker settings
        /// and walks to its waypoint. The walker settings are applied even when the waypoint is
        /// missing.
        /// </summary>
        public IEnumerator SetDestination(WalkerDestination destination)
        {
            if (destination != null)
            {
                yield return new WaitForSeconds(destination.delay);
                if (!disembodied && destination != null && destination.IsValid())
                {
                    GameObject dest = destination.GetWaypoint();
                    SetWalkerParameters(destination);

                    if (dest != null)
                    {
                        Walker walker = GetComponent<Walker>();


                        if (walker != null)
                        {
                            // Make sure the walker is enabled before we set the destination.
                            walker.enabled = true;
                            // Basically start walking, regardless if its moving or not.
                            walker.Stop();
                            
                            walker.SetTarget(dest.transform, this);
                            
                            // Closes the shared dialog only when the destination asks for it and
                            // this character is the one the dialog was opened for.
                            DialogMenu dlg = Globals.MenuGameObject.GetComponent<DialogMenu>();
                            if (dlg != null && dlg.isOpen && walker.walkerDestination.closeDialog && dlg.requesting == this)
                            {
                                dlg.close(true);
                            }
                        }
                        else
                        {
                            Debug.Log("Conversationalist::SetDestination::Tried to set destination of " + name + " but no Walker component found.");
                        }
                    }
                    else
                        Debug.Log("Conversationalist::SetDestination::Could not find waypoint '" + destination + " Waypoint'.");
                }
            }

            //... the co-routine will pause at the yield and proceed on the next game cycle.

            yield return null;
        }

        /// <summary>
        /// Uses the Walker cached in Awake; a character without one ignores the call.
        /// </summary>
        public void SetWalkerParameters(WalkerDestination wd)
        {
            if (walker != null)
            {
                // Set up the walkers path finding
                walker.SetWalkerDestination(wd);
            }
        }

        /// <summary>
        /// Removes the registry entry under npcID before the base unload, and only if the base
        /// marked this object as indexed.
        /// </summary>
        public override void Unload()
        {
            if (hasBeenIndexed)
            {
                allConversationalists.Remove(npcID);
            }
            base.Unload();
        }

        /// <summary>
        /// lines must hold at least one entry, because the log reads lines[0] before the bubble is
        /// checked.
        /// </summary>
        public void SetSpeech(List<SpeechLine> lines)
        {
            //***************************
            // For client side
            Debug.Log("Conversationalist::SetSpeech called on " + npcID + " with " + lines[0].text);
            if (npcText != null)
            {
                npcText.SetSpeech(lines);
            }
            else
            {
                Debug.LogError("Conversationalist::SetSpeech::[" + id
                    + "] is Trying to talk, but no Speech Bubble!");
            }
        }

        /// <summary>
        /// A dead character skips the speech at once; otherwise the lines go to the bubble after
        /// s.delay seconds.
        /// </summary>
        public virtual IEnumerator FireSpeech(Speech s)
        {
            if (attackableEntity != null && attackableEntity.dead)
            {
                // can't talk if dead, but what is it doing trying to talk - is there another issue causing this?
                Debug.Log("Conversationalist::FireSpeech::Tried to talk while dead? " + npcID);
            }
            else
            {
                yield return new WaitForSeconds(s.delay);
                SetSpeech(s.speechLines);
            }
        }

        /// <summary>
        /// With a clip, playback restarts after 0.1 s at the menu voice volume. Through a mixer,
        /// the 0 to 1 setting maps linearly onto -40 to 0 for the VoiceVolume parameter, so 0.5
        /// gives -20; without a mixer, it is used directly as the source volume. With no clip, any
        /// playing audio stops and an enabled AutoTalker runs for duration seconds instead.
        /// </summary>
        public void PlayVoice(AudioClip clip, string text, float duration)
        {
            if (clip != null)
            {
                voiceSource.Stop();
                voiceSource.playOnAwake = false;
                if (voiceSource.outputAudioMixerGroup != null && voiceSource.outputAudioMixerGroup.audioMixer != null)
                {
                    voiceSource.outputAudioMixerGroup.audioMixer.SetFloat("VoiceVolume", Mathf.Lerp(-40f, 0f, AudioSettingsMenu.voiceVolume));
                }
                else
                {
                    voiceSource.volume = AudioSettingsMenu.voiceVolume;
                }
                voiceSource.clip = clip;
                voiceSource.PlayDelayed(0.1f);
            }
            else
            {
                if (voiceSource && voiceSource.isPlaying) voiceSource.Stop();
                if (autoTalker != null && autoTalker.enabled)
                {
                    autoTalker.StartTalking(duration);
                }
            }
        }

        /// <summary>
        /// Destroys every registered Conversationalist component except the one keyed narrator,
        /// then empties the registry, including that entry. Destroy on a component removes the
        /// component, not its GameObject.
        /// </summary>
        public static void UnloadNPCs()
        {
            foreach (var npc in allConversationalists)
            {
                if (npc.Key != "narrator")
                {
                    Destroy(npc.Value);
                }
            }
            allConversationalists.Clear();
        }

        /// <summary>
        /// Serialises the character as an NPC element; the narrator and characters without an npcID
        /// produce null. A character whose id is still empty is loaded first so the save has its
        /// XML values; if that load is deferred, id stays empty and the save goes ahead with the
        /// current values.
        /// </summary>
        public XmlNode ToXml(XmlHelper xmlOut)
        {
            if (objectName == "NARRATOR" || npcID == "" || npcID == "narrator")
                return null;

            XmlNode newNode = xmlOut.CreateElement("NPC");
            if (id == "")
            {
                Debug.Log("NPC " + npcID + " wasn't loaded yet - emergency loading so we can save!");
                NetworkLoadNPCData(xPath, npcID);
            }
            xmlOut.AddAttribute(newNode, "id", id);
            xmlOut.AddAttribute(newNode, "name", objectName);
            xmlOut.AddAttribute(newNode, "class", classType);
            xmlOut.AddAttribute(newNode, "avatar", avatar);

            XmlNode examine = xmlOut.CreateSimpleNode("examine", examineText);
            newNode.AppendChild(examine);

            XmlNode spawn = xmlOut.CreateSimpleNode("spawn", spawnPoint);
            // atLoad is written in the form bool.ToString gives, True or False.
            xmlOut.AddAttribute(spawn, "atLoad", spawnOnLoad.ToString());
            newNode.AppendChild(spawn);

            XmlNode voice = xmlOut.CreateElement("voice");
            if (gcVoice != null)
            {
                xmlOut.AddAttribute(voice, "name", gcVoice.name);
                xmlOut.AddAttribute(voice, "ssmlGender", gcVoice.ssmlGender.ToString());
                xmlOut.AddAttribute(voice, "naturalSampleRateHertz", gcVoice.naturalSampleRateHertz.ToString());
                xmlOut.AddAttribute(voice, "languageCode", gcVoice.languageCodes[0]);
            }
            newNode.AppendChild(voice);

            // Writes startingVitals, not the live vitals.
            newNode.AppendChild(startingVitals.ToXml(xmlOut));

            foreach (WalkerDestination wd in destinations)
            {
                XmlNode destination = wd.ToXml(xmlOut);
                newNode.AppendChild(destination);
            }
            // Hook for subclasses to add their own child elements, placed after the destinations
            // and before the animations, interact events and dialog.
            OutputSpecificXmlTags(xmlOut, newNode);

            // Only output these if they're actually present and serialisable. This might not work if the script was added in the editor, which uses reflection.
            if (startAnimations != null)
            {
                XmlNode xmlStartAnimations = startAnimations.ToXml(xmlOut);
                newNode.AppendChild(xmlStartAnimations);
            }

            foreach (InteractEvent ie in interactions)
            {
                newNode.AppendChild(ie.ToXml(xmlOut));
            }

            XmlNode dialogNode = xmlOut.CreateElement("dialog");
            // Options are written in registry order inside one dialog element, each value cast to
            // DialogOption.
            foreach (System.Collections.DictionaryEntry entry in allDialogOptions)
            {
                DialogOption d = entry.Value as DialogOption;
                dialogNode.AppendChild(d.ToXml(xmlOut));
            }
            newNode.AppendChild(dialogNode);

            return newNode;
        }

        protected virtual void OutputSpecificXmlTags(XmlHelper xmlOut, XmlNode newNode)
        {
            //none in this class
        }

        /// <summary>
        /// Renames this character's id and rewrites references to the old id in every registered
        /// character's destinations and dialog responses, in every scenario interact response, and
        /// in the source text of every scenario dependency. A new id that is already in the
        /// registry is refused with a localised error. The npcID field is left as it is; only id
        /// and the registry key change.
        /// </summary>
        public void ChangeNpcId(string newNpcID)
        {
            if (allConversationalists.ContainsKey(newNpcID))
            {
                Debug.LogError("Conversationalist::ChangeNpcId::Tried to change npcID from " + npcID + " to "
                    + newNpcID + " but " + newNpcID + " already exists!");
                Menu.DisplayErrorMessage(EvleNor.Helpers.SafeLocalize.Localize("ErrorMessage/Tried to use npcID that already exists"), "Error");
            }
            else
            {
                // Uses the current id, not npcID, as the old value to search for.
                string oldId = id;
                id = newNpcID;

                foreach (KeyValuePair<string, Conversationalist> entry in Conversationalist.allConversationalists)
                {
                    Conversationalist c = entry.Value;
                    //change any destinations
                    if (c.destinations != null)
                    {
                        foreach (WalkerDestination wd in c.destinations)
                        {
                            if (wd.npcid == oldId)
                            {
                                wd.npcid = newNpcID;
                            }
                        }
                    }
                    // need to change the responses in the dialogs
                    foreach (System.Collections.DictionaryEntry de in c.allDialogOptions)
                    {
                        DialogOption d = de.Value as DialogOption;
                        foreach (Response r in d.responses)
                        {
                            r.ChangeNpcID(oldId, newNpcID);
                        }
                    }
                }

                // and the InteractResponses
                foreach(KeyValuePair<string, InteractResponse> entry in Scenario.interactResponses)
                {
                    InteractResponse ir = entry.Value;
                    if(ir.npcid == oldId)
                    {
                        ir.npcid = newNpcID;
                    }
                    foreach(Response r in ir.responses)
                    {
                        r.ChangeNpcID(oldId, newNpcID);
                    }
                }
                foreach(Expression scenarioDependency in Globals.scenario.allDependencies)
                {
                    // Plain text replacement, so every occurrence of the old id string in the
                    // expression text changes.
                    scenarioDependency.original = scenarioDependency.original.Replace(oldId, newNpcID);
                }
                // Adds the new key, then drops the old one; Remove does nothing if the character
                // was not registered under oldId.
                allConversationalists.Add(newNpcID, this);
                allConversationalists.Remove(oldId);
            }
        }

        /// <summary>
        /// Only logs the live vitals temperature.
        /// </summary>
        public void CheckTemperature(TakeableThermometer gun)
        {
            Debug.Log("Temperature: " + vitals.temperature);
        }

        /// <summary>
        /// Overridable; this version just shows a fixed line in the speech bubble as an override.
        /// </summary>
        public virtual void ReceiveDrug(InteractiveObject io)
        {
            if (npcText != null)
            {
                //don't display dialog since the drug will - new dialog point.
                SpeechLine sl = new SpeechLine();
                sl.text = "What are you doing?";
                npcText.SetTextOverride(sl);
            }

        }

        /// <summary>
        /// Used for debugging to enable retranslations of voices and thereby updates without hassle for quick iteration.
        /// </summary>
        public void DeleteAudio()
        {
            // Deletes the mp3 files in the scenario's Audio folder whose names start with npcID
            // followed by an underscore, for example nurse_*.mp3 for npcID nurse.
            string[] filePaths = Directory.GetFiles(Globals.scenario.fullDirectory + "/Audio/", npcID + "_*.mp3");
            foreach (string path in filePaths)
            {
                File.Delete(path);
                Debug.Log("Deleted " + path);
            }
        }

        protected void OnDestroy()
        {
        }

    }
}
