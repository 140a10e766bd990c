/*
 * Binds one Response to an editor panel. SetupForm copies each field into its control, then
 * attaches a listener that writes later edits straight back into the same Response object. The
 * form shares the responses list with whoever built it, so delete and the move methods change that
 * list and the form's place among its siblings together. SetupForm must run before any move button
 * or MoveTo call, because it sets both the response and the list they search.
 */
namespace EvleNor
{
    using System;
    using System.Collections.Generic;
    using EvleNor.Helpers;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using Exception = System.Exception;

    public class ResponseForm : MonoBehaviour, IDraggableFormItem
    {
        public Button deleteButton;
        public Text headingId;
        public Text headingText;
        public InputField id;
        public InputField dependencies;
        public Toggle end_scenarioToggle;
        public Toggle close_dialogToggle;
        public InputField loadScenarioIDInput;
        public InputField fadeToBlackTimeInput;
        public InputField fadeToBlackDelayInput;
        public Dropdown music;
        public InputField scorePoints;
        public InputField scoreRationale;
        public Toggle scoreIsBest;

        public SpeechPopulator speechPopulator;
        public MoodModifiersPopulator moodPopulator;
        public VitalModifiersPopulator vitalModifiersPopulator;
        public DestinationsPopulator destinationsPopulator;
        public InteractEventPopulator interactionsPopulator;
        public SpawnEventPopulator spawnEventPopulator;

        public Button moveUpButton;
        public Button moveDownButton;

        public Button viewEventLogButton;
        public ImageForm imageForm;
        Response response;

        /// <summary>
        /// Holds the builder's list by reference, so every reorder made here is seen by the owner.
        /// </summary>
        protected List<Response> responses;

        public void SetupForm( 
            List<Response> responses, Response r) {
            response = r;

            this.responses = responses;

            // Removes the response from the shared list by reference and destroys the whole form
            // object, child controls included.
            deleteButton.onClick.AddListener(() => {
                responses.Remove(r);
                Destroy(gameObject);
            });

            headingId.text = r.id;
            headingText.text = r.dependency.original;

            id.text = r.id;
            id.onValueChanged.AddListener(s => {
                r.id = id.text;
                headingId.text = id.text;
            });

            dependencies.text = r.dependency.original;
            dependencies.onValueChanged.AddListener(s => {
                r.dependency.original = dependencies.text;
                headingText.text = dependencies.text;
            });

            // isOn is set before the listener is attached, so showing the stored state does not
            // add the code again; after that, turning a toggle on adds its code string and turning
            // it off removes it.
            end_scenarioToggle.isOn = r.eventCodes.Contains("end_scenario");
            end_scenarioToggle.onValueChanged.AddListener(b => { if (b) r.eventCodes.Add("end_scenario");
                                                                 else r.eventCodes.Remove("end_scenario"); });
            close_dialogToggle.isOn = r.eventCodes.Contains("close_dialog");
            close_dialogToggle.onValueChanged.AddListener(b => { if (b) r.eventCodes.Add("close_dialog");
                                                                 else r.eventCodes.Remove("close_dialog"); });

            loadScenarioIDInput.text = r.loadScenarioID.ToString("f0");
            loadScenarioIDInput.onValueChanged.AddListener(s => 
            {
                int loadScenarioID;
                // Only values that ValidateAsInt accepts in 0..int.MaxValue reach
                // r.loadScenarioID; anything else replaces the text with "0" rather than storing
                // what was typed.
                if (FormValidation.ValidateAsInt(s, out loadScenarioID, 0, int.MaxValue))
                {
                    r.loadScenarioID = loadScenarioID;
                }
                else
                {
                    loadScenarioIDInput.text = "0";
                }
            });

            // Shown with two decimals, so 1.5 appears as "1.50"; invalid text is reset to "0" the
            // same way, and the 0 lower bound keeps negatives out.
            fadeToBlackTimeInput.text = r.fadeOutTime.ToString("f2");
            fadeToBlackTimeInput.onValueChanged.AddListener(s =>
            {
                float fadeOutTime;
                if (FormValidation.ValidateAsFloat(s, out fadeOutTime, 0, float.MaxValue))
                {
                    r.fadeOutTime = fadeOutTime;
                }
                else
                {
                    fadeToBlackTimeInput.text = "0";
                }
            });

            fadeToBlackDelayInput.text = r.fadeOutDelay.ToString("f2");
            fadeToBlackDelayInput.onValueChanged.AddListener(s =>
            {
                float fadeOutDelay;
                if (FormValidation.ValidateAsFloat(s, out fadeOutDelay, 0, float.MaxValue))
                {
                    r.fadeOutDelay = fadeOutDelay;
                }
                else
                {
                    fadeToBlackDelayInput.text = "0";
                }
            });

            imageForm.SetupForm(r.imageResponse);

            // Index 0 is an empty entry meaning no music, so each song ID sits one place after its
            // position in song_ids.
            music.ClearOptions();
            music.options.Add(new Dropdown.OptionData(""));
            music.AddOptions(Globals.musicPlayer.song_ids);

            // Clearing stops a repeated SetupForm from keeping an earlier writer; the listener
            // goes on before the value is set, so selecting the stored song can write the same
            // text back.
            music.onValueChanged.RemoveAllListeners();
            music.onValueChanged.AddListener(i => {
                r.music = music.options[i].text;
            });
            music.value = music.options.FindIndex(x => x.text == r.music);
            music.RefreshShownValue();

            scorePoints.text = r.score.score.ToString();
            scorePoints.onValueChanged.AddListener(s => {
                // "-" and "" are skipped so the user can start a negative number or clear the
                // field; other text Int32.Parse rejects, such as "abc" or "99999999999" (beyond
                // int range), empties the field and keeps the previous score.
                if (s != "-" && s != "") {
                    try {
                        int i = Int32.Parse(s);
                        r.score.score = i;
                    } catch (Exception) {
                        scorePoints.text = "";
                    }
                }
            });

            scoreRationale.text = r.score.rationale;
            scoreRationale.onValueChanged.AddListener(s => {
                r.score.rationale = scoreRationale.text;
            });

            scoreIsBest.isOn = r.score.isBest;
            scoreIsBest.onValueChanged.AddListener(b => r.score.isBest = b);

            speechPopulator.Populate(r);
            moodPopulator.Populate(r);
            destinationsPopulator.Populate(r);
            interactionsPopulator.Populate(r);
            spawnEventPopulator.Populate(r);
            vitalModifiersPopulator.Populate(r);

            moveUpButton.onClick.AddListener(() => {
                MoveUp();
            });
            moveDownButton.onClick.AddListener(() => {
                MoveDown();
            });  
            viewEventLogButton.onClick.AddListener(() => {
                Menu.currentlyOpen.openSubMenu(Globals.MenuGameObject.GetComponent<EventLogMenu>());
            });

        }

        /// <summary>
        /// Finds this response by reference and swaps it with the next entry, moving the form one
        /// sibling lower to match. Example: at index 2 of 4 it becomes index 3; at index 3 of 4, or
        /// when not found, nothing changes.
        /// </summary>
        protected void MoveDown () {
            Debug.Log("moving down");
            // Check if is not last item, so move lower
            int thisIndex = -1;
            for (int i = 0; i < responses.Count; i++) {
                if (responses[i] == response) {
                    thisIndex = i;
                    break;
                }
            }
            if (thisIndex > -1 && thisIndex < responses.Count - 1) {
                responses.RemoveAt(thisIndex);
                responses.Insert(thisIndex + 1, response);
                this.transform.SetSiblingIndex(this.transform.GetSiblingIndex() + 1);
            }
        }

        /// <summary>
        /// Index 1 becomes 0; index 0 or a response not in the list leaves both list and hierarchy
        /// untouched.
        /// </summary>
        protected void MoveUp() {
            Debug.Log("moving up");
            // Check if is not first item, so move higher
            int index = -1;
            for (int i = 0; i < responses.Count; i++) {
                if (responses[i] == response) {
                    index = i;
                    break;
                }
            }
            if (index > 0) {
                responses.RemoveAt(index);
                responses.Insert(index - 1, response);
                this.transform.SetSiblingIndex(this.transform.GetSiblingIndex() - 1);
            }
        }

        /// <summary>
        /// The search does not stop early, so one pass finds both positions; newIndex is the
        /// target's place before removal. With [A,B,C,D], moving B onto D gives [A,C,D,B], and
        /// moving D onto B gives [A,D,B,C]. The sibling index is set to that list index.
        /// </summary>
        public void MoveTo (IDraggableFormItem f) {
            Debug.Log("moving to ");
            int index = -1;
            int newIndex = -1;

            ResponseForm form = f as ResponseForm;

            for (int i = 0; i < responses.Count; i++) {
                if (responses[i] == response) {
                    index = i;
                }
                if (responses[i] == form.response) {
                    newIndex = i; 
                }
            }
       

            if (newIndex > -1) {
                responses.RemoveAt(index);
                responses.Insert(newIndex, response);
                this.transform.SetSiblingIndex(newIndex);
            }
        }
    }
}
