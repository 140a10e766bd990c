using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HighlightingSystem;
using TMPro;
using I2.Loc;
namespace EvleNor
{
    /// <summary>
    /// A GameObject we can inspect and interact with in the virtual world, and do something interesting with the result.
    /// 
    /// Dependencies:
    ///   Scenario
    ///   Menu
    /// </summary>
    public class InteractiveObject : MonoBehaviour
    {
        // index of InteractiveObjects by objectName, so duplicates can be found easily
        public static Dictionary<string, List<InteractiveObject>> interactiveObjectIndex = new Dictionary<string, List<InteractiveObject>>();

        public string objectName = "";
        public string displayName = "";
        public GameObject interactingEntity = null;
        public string examineText = "object examined";
        public string smellText = "object smelled";
        public bool canExamine = false;
        public bool canSmell = false;
        public float height = 1.0f;
        public bool isSelected;
        private Highlighter ogr;
        public Color highlightColor = new Color(0.6f, 1f, 0.6f, 1);
        public string defaultBehaviour = "examine";
        public bool doColor = false;
        public bool instantiated = false;

        // used to toggle how this object behaves in response to various interaction events
        public bool canInteract = true;
        public bool isIndexed = true;        // flag allowing special indexing (e.g. colour, light, fire indexable)
        public bool shownInDropdowns = true;   // auto added InteractiveObjects have this interaction disabled so they are not shown in the dropdown events returned in ContextMenu.FindInteractionEvents
        public AudioClip highlightSound;  // sound to play when object is mouse overed
        public AudioClip unhighlightSound;
        protected AudioSource audioSource;
        public UnityEngine.Audio.AudioMixerGroup interactionMixerGroup;   // interactions should use the SFX channel.

        protected Collider collider = null;

        public TutorialMessage tutorialMessage;     // added in InteractiveObject Awake

        public bool alwaysContextMenu = false;      // if true, when user clicks on the interactiveObject, even if no menu options - show blank context menu
        public int indexAddress = -1;               // used to rapidly find this object without a Find - e.g. when unloading a scenario
        public bool hasBeenIndexed = false;         // to avoid unindexing when not indexed.

        protected Vector3 startPosition;
        protected Quaternion startRotation;
        protected GameObject startInteractingEntity;
        protected bool startColliderEnabled;

        /// <summary>
        /// Runs once per instance; captures the start pose and collider state that ResetState later
        /// restores, so anything moved before Awake becomes the reset target.
        /// </summary>
        public virtual void Awake()
        {
            hasBeenIndexed = false;

            collider = GetComponent<Collider>();

            // Adds a Highlighter when none exists, so highlight and unhighlight can always call
            // ogr; the highlight colour is only applied to a newly added component.
            ogr = GetComponent<Highlighter>(); // gets the script responding to highlighting
            if (ogr == null)
            {
                ogr = gameObject.AddComponent<Highlighter>();
                ogr.color = highlightColor;
            }
            if (ogr == null)
            {
                Debug.Log("InteractiveObject::Start::Couldn't add a Outline component?");
            }

            if (audioSource == null)
            {
                audioSource = gameObject.GetComponent<AudioSource>();
            }
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
            // Fully 3D sound, so highlight and unhighlight clips fall off with distance from this
            // object.
            audioSource.spatialBlend = 1.0f;
            audioSource.outputAudioMixerGroup = interactionMixerGroup;

            // only support one per interactiveObject
            tutorialMessage = GetComponentInChildren<TutorialMessage>(true);
            if (tutorialMessage != null)
            {
                tutorialMessage.TurnOff();
            }

            startPosition = transform.position;
            startRotation = transform.rotation;
            startInteractingEntity = interactingEntity;
            if (collider != null)
            {
                startColliderEnabled = collider.enabled;
            }

            instantiated = true;

            // Indexing is deferred to the end of the frame so fields set right after Awake, such
            // as objectName or isIndexed, are in place before the object is added to the index.
            StartCoroutine(Index());
            
            // Runs straight away in Awake, before indexing, so displayName falls back to the raw
            // objectName when no "Objects/" translation exists; with an empty objectName and no
            // translation, displayName keeps its inspector value.
            DoTranslation();
        }

        protected void DoTranslation()
        {
            string translation = LocalizationManager.GetTranslation("Objects/" + objectName); // main language
            if (!string.IsNullOrEmpty(translation))
            {
                displayName = translation;
            }
            else if (!string.IsNullOrEmpty(objectName))
            {
                Debug.Log("InteractiveObject::Missing translation entry for Objects/" + objectName);
                displayName = objectName;
            }
        }

        public virtual void ResetState()
        {
            // Guards against being called on a destroyed object, where Unity's overloaded null
            // check makes this compare equal to null.
            if (this != null && gameObject != null && transform != null)
            {
                // Objects with isIndexed off are never reset, so their pose and collider state
                // persist across resets.
                if (isIndexed)       // this indexing stuff is messing with the SessionManager GameObject (so if you want it, you'll need to destroy it)
                {
                    interactingEntity = startInteractingEntity;
                    transform.rotation = startRotation;
                    transform.position = startPosition;
                    if (collider != null)
                    {
                        collider.enabled = startColliderEnabled;
                    }
                }
            }
        }

        /// <summary>
        /// Adds this object to the static index under objectName and records its list position in
        /// indexAddress; Unload relies on that position.
        /// </summary>
        public virtual IEnumerator Index()
        {
            yield return new WaitForEndOfFrame();
            if (isIndexed)
            {
                // if the object has no name, we can't index it. Problems will ensue.
                if (string.IsNullOrEmpty(this.objectName))
                {
                    Debug.LogError("InteractiveObject::Index::Indexing an object with no objectName. This shouldn't happen.", this.gameObject);
                    // The empty name is replaced so every nameless object shares one "no_name"
                    // bucket instead of breaking the dictionary key.
                    this.objectName = "no_name";
                }

                if (interactiveObjectIndex.ContainsKey(this.objectName))
                {
                    // A repeated Index call leaves the list and indexAddress unchanged.
                    if (!interactiveObjectIndex[this.objectName].Contains(this))
                    {
                        interactiveObjectIndex[this.objectName].Add(this);
                        indexAddress = interactiveObjectIndex[this.objectName].Count - 1;
                    }
                }
                else
                {
                    List<InteractiveObject> intObjList = new List<InteractiveObject>();
                    intObjList.Add(this);
                    interactiveObjectIndex.Add(this.objectName, intObjList);
                    indexAddress = 0;
                }
                hasBeenIndexed = true;
            }
        }

        public string examine(InteractiveObject target = null)
        {
            if (this.canExamine)
            {
                Globals.sessionManager.LogAction("examined", objectName);
                return this.examineText;
            }
            return "";
        }

        public string smell(InteractiveObject target = null)
        {
            if (this.canSmell)
            {
                Globals.sessionManager.LogAction("smelled", objectName);
                return this.smellText;
            }
            return "";
        }

        // If fetch all is false, we should not include incongruous actions to the user (such as trying to examine a ghost, who is immaterial)
        // A menu option is "verb_string", InteractiveObject.methodToInvokeOnClick
        // VERB / Preposition / OBJECT
        public virtual Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            // Keys must be unique per call: a subclass that adds a key already present gets an
            // exception from Dictionary.Add.
            var options = new Dictionary<string, Func<InteractiveObject, string>>();

            // because they're added to context menu by default:
            if (this.canExamine || fetchAll)
            {
                options.Add("examine", this.examine);
            }

            if (this.canSmell || fetchAll)
            {
                options.Add("smell", this.smell);
            }

            // Highlight is hidden while a PlayerWalker holds the object, unless fetchAll asks for
            // every option.
            if (interactingEntity == null || interactingEntity.GetComponent<PlayerWalker>() == null || fetchAll)
            {
                options.Add("highlight", (target) => { this.highlight(); return ""; });
            }

            // Not on by default in contextMenu
            return options;
        }


        public virtual void highlight()
        {
            // The isSelected check keeps the sound and highlight from restarting on every
            // mouse-over frame.
            if (this.canInteract && !isSelected)
            {
                if (highlightSound != null)
                {
                    audioSource.clip = highlightSound;
                    audioSource.Play();
                }
                
                isSelected = true;
                ogr.ConstantOn(highlightColor, 0.25f);

                if (tutorialMessage != null)
                {
                    if (tutorialMessage.mode == TutorialMessage.DisappearMode.onHighlight)
                    {
                        tutorialMessage.DelayedTurnOff();
                    }
                }
            }
        }

        public virtual void unhighlight()
        {
            // The unhighlight sound only plays if the object was actually highlighted, so repeated
            // calls stay silent.
            bool wasSelected = isSelected;
            isSelected = false;
            ogr.ConstantOff(0.25f);
            if (canInteract && wasSelected && unhighlightSound != null)
            {
                audioSource.clip = unhighlightSound;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Two objects are equal whenever they share an objectName, so different copies of the same
        /// item count as equal.
        /// </summary>
        public virtual bool Equals(InteractiveObject obj)
        {
            if (obj == null)
                return false;

            if (obj.objectName == this.objectName)
                return true;

            return false;
        }

        public virtual void Given(TakeableObject t)
        {
            Globals.gameText.SetText(LocalizationManager.GetTranslation("Objects/That doesnt work"));
        }

        public static List<InteractiveObject> LookupInteractiveObjectByName(string ioName)
        {
            if (interactiveObjectIndex.ContainsKey(ioName))
            {
                return interactiveObjectIndex[ioName];
            }
            else
            {
                Debug.Log("Scenario::LookupInteractiveObjectByName::Couldn't find an InteractiveObject by name " + ioName);
                // Missing names return a new empty list, never null, so callers can iterate
                // without a check; adding to it does not touch the index.
                return new List<InteractiveObject>();
            }
        }


        /// <summary>
        /// Removes this object from the index by position; every later entry's indexAddress is
        /// shifted down by one so the stored positions still match the list after RemoveAt.
        /// </summary>
        public virtual void Unload()
        {
            if (hasBeenIndexed)
            {
                // because of DestroyImmediate in a prefab test, checks out the first if the indexAddress has been reset to -1. Don't know if this is the best solution.
                try
                {
                    // Example: with entries at 0, 1, 2 and this one at 1, the entry at 2 becomes 1
                    // before this one is removed.
                    for (int i = indexAddress + 1; i < interactiveObjectIndex[objectName].Count; i++)
                    {
                        interactiveObjectIndex[objectName][i].indexAddress--;
                        if (indexAddress < 0)
                        {
                            Debug.LogError("InteractiveObject::Unload::Index address less than zero? What? " + objectName);
                        }
                    }

                    try
                    {
                    interactiveObjectIndex[objectName].RemoveAt(indexAddress);
                    } catch (Exception e)
                    {
                        Console.WriteLine(e);
                        throw;
                    }
                    // An emptied bucket is dropped so ContainsKey reports the name as gone.
                    if (interactiveObjectIndex[objectName].Count == 0) 
                    {
                        interactiveObjectIndex.Remove(objectName);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }

                hasBeenIndexed = false;
            }
        }

        // VERB / Preposition / OBJECT
        // WALKER may return "pick up", "talk |to"|" : so need a space at front rather than back
        public virtual string GetVerb(InteractiveObject target)
        {
            return LocalizationManager.GetTranslation("Objects/Use");
        }

        public virtual string GetPreposition(InteractiveObject target)
        {
            return LocalizationManager.GetTranslation("Objects/with");
        }

        public virtual string UseOn(InteractiveObject target)
        {
            if (target != null)
            {
                // forward the given event, which was procedurally called from the context menu interactiveObject ("Item1|to|Item2")
                
                target.SendMessage("Given", this, SendMessageOptions.DontRequireReceiver);

                Globals.scenario.NotifyEvents("player." + objectName + ".given");
            }
            // Clears any carried item after each use, whether or not a target was given.
            Globals.contextMenu.carrying = null;  // just in case - shouldn't happen
            return "";
        }

        public virtual void OnDestroy()
        {
            Unload();
        }


        public virtual void OnLanguageChanged()
        {
            DoTranslation();
        }
    }
}
