/*
 * Binds one DialogOption of a Conversationalist to an editor form. SetupForm copies the option's
 * fields into the headings and inputs, then adds listeners that write each later edit straight
 * back into that same DialogOption, so no separate commit step exists here. The buttons delete the
 * option, reorder it inside npc.allDialogOptions while shifting the form's sibling index in step,
 * clone it through the populator, and open the responses and event-log sub-menus. Awake must run
 * before the responses button is used, and each SetupForm call adds another full set of listeners.
 */
using System;
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EvleNor
{
    public class DialogOptionForm : MonoBehaviour, IDraggableFormItem
    {
        public Button deleteButton;

        /// <summary>
        /// Collapsed header labels; the id, text and class listeners update them together with the
        /// matching DialogOption field, so the header follows every edit.
        /// </summary>
        public Text headingId;
        public Text headingClass;
        public Text headingText;
        public InputField id;
        public InputField dialogText;
        public Dropdown dialogClass; // from scenario dictionary
        public Dropdown roles;

        public InputField dependencies;
        public InputField group;
        public InputField scorePoints;
        public InputField scoreRationale;
        public Toggle scoreIsBest;

        public Button editResponsesButton;
        public Button moveUpButton;
        public Button moveDownButton;
        public Button viewEventLogButton;
        public Button cloneButton;

        /// <summary>
        /// Fetched once in Awake from the shared menu object and reused by every press of the
        /// responses button.
        /// </summary>
        protected EditResponsesMenu editResponsesMenu;


        /// <summary>
        /// Same object as the d passed to SetupForm: the closures capture d, while MoveUp,
        /// MoveDown, MoveTo and the clone handler read currentDO.
        /// </summary>
        protected DialogOption currentDO;
        protected Conversationalist npc;
        protected DialogOptionsPopulator populator;

        // Use this for initialization
        void Awake()
        {
            editResponsesMenu = Globals.MenuGameObject.GetComponent<EditResponsesMenu>();
        }

        /// <summary>
        /// Stores the npc, option and populator for later handlers, fills every wired control from
        /// d and attaches listeners. The controls are set before their listeners are added, so that
        /// setup alone does not write back into d.
        /// </summary>
        public void SetupForm(Conversationalist npc, DialogOption d, DialogOptionsPopulator populator)
        {
            this.populator = populator;
            currentDO = d;
            this.npc = npc;

            // Finds the option by reference, removes the first match from the npc's list, then
            // destroys this form. It does not remove the option from
            // DialogOption.allDialogOptions.
            deleteButton.onClick.AddListener(delegate()
            {
                for (int i = 0; i < npc.allDialogOptions.Count; i++) {
                    if (npc.allDialogOptions[i] == d) {
                        npc.allDialogOptions.RemoveAt(i);
                        break;
                    }
                }
                Destroy(gameObject);
            });

            headingId.text = d.id;
            headingText.text = d.text;
            headingClass.text = d.dialogClass;

            id.text = d.id;
            // Only the object's id field changes; the key under which npc.allDialogOptions stores
            // it changes only when a move re-inserts it with currentDO.id.
            id.onValueChanged.AddListener(delegate(string s) {
                d.id = id.text;
                headingId.text = id.text;
            });
            dialogText.text = d.text;
            dialogText.onValueChanged.AddListener(delegate(string s) {
                d.text = dialogText.text;
                headingText.text = dialogText.text;
            });
            // The option list holds the scenario's classes first, then each localized built-in
            // class whose exact text is not already present. For example, a scenario class equal
            // to the localized "General" appears only once.
            dialogClass.ClearOptions();

            foreach (var c in Globals.scenario.allDialogClasses)
            {
                dialogClass.options.Add(new Dropdown.OptionData(c));
            }
            string[] builtinClasses = {
                SafeLocalize.Localize("DialogClass/Greetings"),
                SafeLocalize.Localize("DialogClass/General"),
                SafeLocalize.Localize("DialogClass/Questions"),
                SafeLocalize.Localize("DialogClass/Advice"),
                SafeLocalize.Localize("DialogClass/End")
            };
            foreach (string s in builtinClasses) {
                if (dialogClass.options.FindIndex(delegate(Dropdown.OptionData x) { return x.text == s; } ) == -1) {
                    dialogClass.options.Add(new Dropdown.OptionData(s));
                }
            }


            // The listener is added before value is assigned, so selecting the stored class below
            // can fire it and write the matched option text back into d.dialogClass.
            dialogClass.onValueChanged.AddListener(delegate(int i) {
                d.dialogClass = dialogClass.options[i].text;
                headingClass.text = d.dialogClass;
            });

            // FindIndex compares exact option text and returns -1 when d.dialogClass matches no
            // entry.
            dialogClass.value = dialogClass.options.FindIndex(delegate(Dropdown.OptionData x) { return x.text == d.dialogClass; } );
            dialogClass.RefreshShownValue();

            // The raw dependency string is edited through original. It is copied back on every
            // keystroke.
            dependencies.text = d.dependency.original;
            dependencies.onValueChanged.AddListener(delegate(string s) {
                d.dependency.original = dependencies.text;
            });
            group.text = d.group;
            group.onValueChanged.AddListener(delegate(string s) {
                d.group = group.text;
            });
            scorePoints.text = d.score.score.ToString();
            // A lone "-" or an empty field is ignored, so the user can start a negative number or
            // clear the field while the stored score keeps its last good value. Typing "-5" passes
            // "-" (skipped), then "-5", which stores -5. Any other text that does not parse, such
            // as "1a" or a number outside the Int32 range, empties the field. That re-fires this
            // listener with "", which is skipped.
            scorePoints.onValueChanged.AddListener(delegate(string s) {
                if (s != "-" && s != "") {
                    try{
                        int score = Int32.Parse(s);
                        d.score.score = score;
                    } catch (System.Exception) {
                        scorePoints.text = "";
                    }
                }
            });
            scoreRationale.text = d.score.rationale;
            scoreRationale.onValueChanged.AddListener(delegate(string s) {
                d.score.rationale = scoreRationale.text;
            });
            scoreIsBest.isOn = d.score.isBest;
            scoreIsBest.onValueChanged.AddListener(delegate(bool b) {
                d.score.isBest = b;
            });

            // Hands the live d.responses list to the responses menu before opening it, because
            // that menu's open populates from whatever list was last set.
            editResponsesButton.onClick.AddListener(delegate ()
            {
                editResponsesMenu.SetResponses(d.responses);
                Menu.currentlyOpen.openSubMenu(editResponsesMenu);
            });

            // The populator appends a new option with a free numeric id and a form for it. Setting
            // that form's inputs fires its own listeners, which fill the new DialogOption. Each
            // response is then rebuilt from per-field Clone copies, and the new form is finally
            // moved beside this one.
            cloneButton.onClick.AddListener(delegate ()
            {
                DialogOptionForm newOption = populator.AddNewDialogOptionF();

                newOption.dependencies.text = currentDO.dependency.original;
                newOption.dialogText.text = currentDO.text;
                newOption.dialogClass.value = newOption.dialogClass.options.FindIndex(delegate(Dropdown.OptionData x) { return x.text == currentDO.dialogClass; } );
                newOption.group.text = currentDO.group;
                newOption.scorePoints.text = currentDO.score.score.ToString();
                newOption.scoreRationale.text = currentDO.score.rationale;
                foreach (Response r in currentDO.responses) {
                    Response newResponse = ResponsesPopulator.CreateNewResponse(newOption.gameObject, newOption.GetDialogOption().responses);
                    // Clone all of the stuff so it's not just references.

                    // Animation overrider.
                    if (r.animations != null) {
                        newResponse.animations = r.animations.Clone() as AnimationOverrider;
                    }
                    // Expression / Dependencies.
                    if (r.dependency != null) {
                        newResponse.dependency = r.dependency.Clone() as Expression;
                    }
                    // Walker destinations.
                    if (r.destinations != null) {
                        // ConvertAll builds a new list in which every element is the Clone of the
                        // source element.
                        newResponse.destinations = r.destinations.ConvertAll(delegate(WalkerDestination param) { return param.Clone() as WalkerDestination; } );
                    }
                    // Id.
                    newResponse.id = r.id.Clone() as string;
                    // InteractEvents.
                    if (r.interactions != null) {
                        newResponse.interactions = r.interactions.ConvertAll(delegate(InteractEvent param) { return param.Clone() as InteractEvent; } );
                    }
                    // MoodModifiers.
                    if (r.moods != null) {
                        newResponse.moods = r.moods.ConvertAll(delegate(MoodModifier param) { return param.Clone() as MoodModifier; } );
                    }
                    // Music.
                    if (r.music != null) {
                        newResponse.music = r.music.Clone() as string;
                    }
                    // Score.
                    if (r.score != null) {
                        newResponse.score = r.score.Clone() as Score;
                    }
                    // SpawnEvents.
                    if (r.spawns != null) {
                        newResponse.spawns = r.spawns.ConvertAll(delegate(SpawnEvent param) { return param.Clone() as SpawnEvent; } );
                    }
                    // Speeches.
                    if (r.speeches != null) {
                        newResponse.speeches = r.speeches.ConvertAll(delegate(Speech param) { return param.Clone() as Speech; } );
                    }
                    // Misc events
                    newResponse.eventCodes = r.eventCodes.ConvertAll(delegate(string param) { return param.Clone() as string; } );
                    // Other stuff.
                    if (r.imageResponse != null) {
                        newResponse.imageResponse = r.imageResponse.Clone() as ImageResponse;
                    } else {
                        // A source without an image response still gets a fresh empty
                        // ImageResponse instead of null.
                        newResponse.imageResponse = ScriptableObject.CreateInstance<ImageResponse>();
                    }
                    newResponse.vitalsModifiers = r.vitalsModifiers.ConvertAll(delegate(VitalsModifier param) { return param.Clone() as VitalsModifier; } );
                    // Plain value fields are assigned directly.
                    newResponse.fadeOutDelay =  r.fadeOutDelay;
                    newResponse.fadeOutTime =  r.fadeOutTime;
                    newResponse.loadScenarioID = r.loadScenarioID;

                    // The copy is registered both in the new option's list and in the global
                    // Response.allResponses.
                    newOption.GetDialogOption().responses.Add(newResponse);
                    Response.allResponses.Add(newResponse);
                }
                // GetComponentInParent checks this GameObject first, so the target is this source
                // form. With [A,B,C], cloning B first gives [A,B,C,B']. MoveTo then removes B' at
                // index 3 and inserts it at 1, giving [A,B',B,C].
                newOption.MoveTo(gameObject.GetComponentInParent<IDraggableFormItem>());
            });

            moveUpButton.onClick.AddListener(delegate()
            {
                MoveUp();
            });
            moveDownButton.onClick.AddListener(delegate()
            {
                MoveDown();
            });
            viewEventLogButton.onClick.AddListener(delegate()
            {
                Menu.currentlyOpen.openSubMenu(Globals.MenuGameObject.GetComponent<EventLogMenu>());
            });
        }

        /// <summary>
        /// Swaps the option with the next one in the npc's list and moves the form down one sibling
        /// to match. This assumes the sibling index mirrors the list index. For example, the entry
        /// at index 2 of 5 is removed and re-inserted at 3. On the last entry, or if the option is
        /// not found (-1), nothing changes.
        /// </summary>
        protected void MoveDown() {
            int currentScriptLine = -1;
            for (int i = 0; i < npc.allDialogOptions.Count; i++) {
                if (npc.allDialogOptions[i] == currentDO) {
                    currentScriptLine = i;
                    break;
                }
            }
            if (currentScriptLine > -1 && currentScriptLine < npc.allDialogOptions.Count - 1) {
                npc.allDialogOptions.RemoveAt(currentScriptLine);
                npc.allDialogOptions.Insert(currentScriptLine + 1, currentDO.id, currentDO);

                transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            }
        }
        /// <summary>
        /// Mirror of MoveDown. Index 0 is excluded by the &gt; 0 test, and so is -1 for an option
        /// that is not found.
        /// </summary>
        protected void MoveUp() {
            int currentScriptLine = -1;
            for (int i = 0; i < npc.allDialogOptions.Count; i++) {
                if (npc.allDialogOptions[i] == currentDO) {
                    currentScriptLine = i;
                    break;
                }
            }
            if (currentScriptLine > 0) {
                npc.allDialogOptions.RemoveAt(currentScriptLine);
                npc.allDialogOptions.Insert(currentScriptLine - 1, currentDO.id, currentDO);

                transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);
            }
        }

        /// <summary>
        /// Reads currentDO from f, so f must be a DialogOptionForm. The loop has no break, so one
        /// pass finds both indices. After removal the insert lands at the target's old index. With
        /// [A,B,C,D], moving A onto C gives [B,C,A,D], after C, while moving D onto B gives
        /// [A,D,B,C], before B. The sibling index is set to that same index.
        /// </summary>
        public void MoveTo(IDraggableFormItem f) {
            Debug.Log("moving to ");
            int currentScriptLine = -1;
            int newScriptLine = -1;
            DialogOptionForm componentToCheck = f as DialogOptionForm;
            for (int i = 0; i < npc.allDialogOptions.Count; i++) {
                if (npc.allDialogOptions[i] == currentDO) {
                    currentScriptLine = i;
                }
                if (npc.allDialogOptions[i] == componentToCheck.currentDO) {
                    newScriptLine = i;
                }
            }
            if (newScriptLine > -1) {
                npc.allDialogOptions.RemoveAt(currentScriptLine);
                npc.allDialogOptions.Insert(newScriptLine, currentDO.id, currentDO);
                transform.SetSiblingIndex(newScriptLine);
            }
        }

        public void AddNewDialogClass() {
            // Opens an alphanumeric-only input box whose callback is the string overload below.
            Menu.OpenInputBox("InputBox/Add Class", "InputBox/Add Class Message", "InputBox/OK", InputField.CharacterValidation.Alphanumeric, AddNewDialogClass);
        }

        /// <summary>
        /// Ignores a class already in the scenario list. Otherwise it adds the class to the
        /// scenario and npc lists and to this form's dropdown only. Selecting the new last entry
        /// fires the dropdown listener, which stores the class in d.
        /// </summary>
        public void AddNewDialogClass(string s) {
            if (!Globals.scenario.allDialogClasses.Contains(s)) {
                Globals.scenario.allDialogClasses.Add(s);

                dialogClass.options.Add(new Dropdown.OptionData(s));
                dialogClass.value = dialogClass.options.Count - 1;
                dialogClass.RefreshShownValue();
                npc.allDialogClasses.Add(s);
            }
        }

        /// <summary>
        /// The clone handler uses this to reach the DialogOption behind a newly created form.
        /// </summary>
        public DialogOption GetDialogOption() {
            return currentDO;
        }

    }
}
