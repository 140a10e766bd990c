/*
 * Edits one line of a speech: its text, look-at target, duration, and the gesture and facial flags
 * kept in the line's AnimationOverrider. The gesture and facial dropdowns are not filled here;
 * their existing options are matched against the overrider's boolean parameter names, and each
 * dropdown is bound to the parameter it matches, or to a newly appended placeholder parameter when
 * none does. Delete and download listeners are cleared before being added, so calling SetupForm
 * again on the same form leaves one of each.
 */
namespace EvleNor
{
    using EvleNor.Helpers;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class SpeechLineForm : MonoBehaviour
    {
        public Button deleteButton;
        public InputField text;
        public Dropdown lookAtNpcIdDropdown;
        public InputField duration;
        public Dropdown gestureDropdown;
        public Dropdown facialDropdown;
        public Button downloadAudioButton;

        Speech currentSpeech;
        SpeechLine currentSpeechLine;

        public void SetupForm(Speech s, SpeechLine sl) {
            currentSpeech = s;
            currentSpeechLine = sl;

            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(() => {
                // Deleting removes the line from its speech and calls DeleteClip before destroying
                // the row.
                s.speechLines.Remove(sl);
                sl.DeleteClip();
                Destroy(gameObject);
            });

            downloadAudioButton.onClick.RemoveAllListeners();
            downloadAudioButton.onClick.AddListener(() => {
                sl.GenerateAudio(false);
            });

            text.text = sl.text;
            text.onValueChanged.AddListener(str => {
                sl.text = str;
                sl.isChanged = true;
            });

            NPCsDropdown.CreateDropdown(lookAtNpcIdDropdown, true, true, false);
            lookAtNpcIdDropdown.onValueChanged.AddListener(i => {
                sl.lookAt = lookAtNpcIdDropdown.options[i].text;
            });

            // The listener is attached before the stored target is selected, so that selection can
            // write the same text back into sl.lookAt.
            lookAtNpcIdDropdown.value = lookAtNpcIdDropdown.options.FindIndex(x => x.text == sl.lookAt);
            lookAtNpcIdDropdown.RefreshShownValue();

            
            duration.text = sl.duration.ToString();
            // A zero duration prints as "0" and is blanked; a blank field is stored back as 0, and
            // any other text goes to float.Parse.
            if (duration.text == "0") {
                duration.text = ""; // The Placeholder number
            }   
            
            duration.onValueChanged.AddListener(str => {
                if (str == "") {
                    sl.duration = 0;
                    return;
                } else {
                    float f = float.Parse(str);
                    sl.duration = f;
                }
            });

            

            AnimationOverrider animations = sl.animations;

            bool gestureAdded = false;
            bool facialAdded = false;
            
            if (animations != null) {
                // For each boolean parameter, the first gesture option with the same name selects
                // it and binds the dropdown to that parameter object; choosing another option
                // renames the parameter and sets it true. The facial dropdown is matched the same
                // way for the same parameter.
                foreach (AnimParamBoolean param in animations.booleanParameters) {
                    foreach (Dropdown.OptionData gestureOption in gestureDropdown.options) {
                        if ( gestureOption.text == param.param) {
                            gestureDropdown.value = gestureDropdown.options.FindIndex(x => x.text == param.param);
                            gestureDropdown.onValueChanged.AddListener(i => {
                                param.param = gestureDropdown.options[i].text;
                                param.value = true;
                            });
                            gestureAdded = true;
                            // break exits only the option loop; the outer loop goes on to later
                            // parameters.
                            break;                        
                        }
                    }

                    foreach (Dropdown.OptionData facialOption in facialDropdown.options) {
                        if (facialOption.text == param.param) {
                            facialDropdown.value = facialDropdown.options.FindIndex(x => x.text == param.param);
                            facialDropdown.onValueChanged.AddListener(i => {
                                param.param = facialDropdown.options[i].text;
                                param.value = true;
                            });
                            facialAdded = true;
                            break;
                        }
                    }
                }
            }

            // Without a matching gesture, a "no gesture" parameter is appended and the dropdown
            // edits it by list index. A line with no overrider is left without this
            // fallback.
            if (!gestureAdded && animations != null) {
                gestureDropdown.value = gestureDropdown.options.FindIndex(x => x.text == "no gesture");

                // The listener captures a list index rather than the parameter object. With two
                // existing parameters and none named "no gesture", FindIndex returns 2, and later
                // selections rename and enable entry 2.
                sl.animations.booleanParameters.Add(new AnimParamBoolean("no gesture", false, 0.2f));
                int gestureBooleanIndex = sl.animations.booleanParameters.FindIndex(x => x.param == "no gesture");
                gestureDropdown.onValueChanged.AddListener(i => {
                    sl.animations.booleanParameters[gestureBooleanIndex].param = gestureDropdown.options[i].text;
                    sl.animations.booleanParameters[gestureBooleanIndex].value = true;
                });
            }

            // Same fallback for the facial dropdown with a "no animation" parameter, appended
            // after any gesture placeholder.
            if (!facialAdded && animations != null) {
                facialDropdown.value = facialDropdown.options.FindIndex(x => x.text == "no animation");

                sl.animations.booleanParameters.Add(new AnimParamBoolean("no animation", false, 0.2f));
                int facialBooleanIndex = sl.animations.booleanParameters.FindIndex(x => x.param == "no animation");
                facialDropdown.onValueChanged.AddListener(i => {
                    sl.animations.booleanParameters[facialBooleanIndex].param = facialDropdown.options[i].text;
                    sl.animations.booleanParameters[facialBooleanIndex].value = true;
                });
            }
        }
    }
}
