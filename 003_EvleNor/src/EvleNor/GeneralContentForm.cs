/*
 * Binds the scenario-wide settings panel to Globals.scenario and its manifest item. Each time the
 * panel is enabled it waits for the end of the frame, then SetupForm fills the controls from the
 * scenario and binds listeners that write user changes back. Every listener SetupForm binds is
 * preceded by clearing that event, so repeated enables don't stack copies. Changing the narrator
 * voice flags the narrator's speech lines as changed, and the generate button deletes the
 * scenario's Audio folder and rebuilds audio for each speech line that has a usable voice.
 */
using EvleNor.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;
using System.IO;

namespace EvleNor {
    public class GeneralContentForm : MonoBehaviour {

        public InputField scenarioName;
        public InputField scenarioDesc;
        public InputField authorsAttr;
        public Slider maxScore;
        public Dropdown regionDropdown;
        public Dropdown languageDropdown;
        public Dropdown musicDropdown;
        public Dropdown sceneDropdown;
        public Dropdown playerRoleDropdown;
        public Dropdown spawnPointDropdown;
        public Dropdown difficultyDropdown;
        public InputField timeLimitInput;
        public Toggle handHygieneToggle;
        public Toggle dispensingRobotEnabledToggle;
        public Toggle busynessToggle;

        public Dropdown narratorVoiceDropdown;

        /// <summary>
        /// Static, so shared by every instance; SetupForm clears it and refills it with the trimmed
        /// spawn point names in dropdown order.
        /// </summary>
        private static List<string> spawnPointNames = new List<string>();

        public Button generateAllDialogAudioButton;

        public InputField addCollaboratorUsername;
        public Button addCollaboratorButton;
        public CollaboratorPopulator collaboratorPopulator;

        public InputField learningObjectives;
        public InputField references;

        /// <summary>
        /// Logs one error if any listed reference is unset but keeps going, so a missing control
        /// fails later when SetupForm touches it; several used fields, such as authorsAttr and
        /// handHygieneToggle, are not in the list.
        /// </summary>
        private void Awake() {
            if (scenarioName == null ||
                scenarioDesc == null ||
                maxScore == null ||
                regionDropdown == null ||
                languageDropdown == null ||
                musicDropdown == null ||
                sceneDropdown == null ||
                spawnPointDropdown == null ||
                generateAllDialogAudioButton == null ||
                difficultyDropdown == null ||
                playerRoleDropdown == null ||
                timeLimitInput == null ||
                dispensingRobotEnabledToggle == null ||
                narratorVoiceDropdown == null ||
                busynessToggle == null) {
                    Debug.LogError("GeneralContentForm::Awake::There are unset values. This form will misbehave!");
                }

            // The dropdown reference is replaced by what SetupVoicesList returns, before any
            // SetupForm call reads it.
            narratorVoiceDropdown = MainNPCForm.SetupVoicesList(narratorVoiceDropdown);
        }

        private void OnEnable() {
            StartCoroutine(WaitThenSetupForm());
        }

        private IEnumerator WaitThenSetupForm() {
            // Setup runs at the end of the frame in which the panel was enabled, not inside
            // OnEnable itself.
            yield return new WaitForEndOfFrame();
            SetupForm(Globals.scenario);
        }

        /// <summary>
        /// maxScore, music, spawn point, scene, role and difficulty are only filled in here;
        /// SetupForm binds no listeners to them.
        /// </summary>
        public void SetupForm(Scenario scenario) {
            Conversationalist narrator = Conversationalist.allConversationalists["narrator"];
            if (narrator != null && narrator.gcVoice != null) {
                // Set the narrator voice
                int index = narratorVoiceDropdown.options.FindIndex(x => x.text == scenario.scenarioManifestItem.narratorVoice);
                // A saved voice missing from the list but not empty is appended as a new option
                // and selected, so the saved choice still shows.
                if (index >= 0) {
                    narratorVoiceDropdown.value = index;
                } else if (!string.IsNullOrEmpty(scenario.scenarioManifestItem.narratorVoice) ) {
                    narratorVoiceDropdown.options.Add(new Dropdown.OptionData(scenario.scenarioManifestItem.narratorVoice));
                    narratorVoiceDropdown.value = narratorVoiceDropdown.options.FindIndex(x => x.text == scenario.scenarioManifestItem.narratorVoice);
                }
            } else {
                // With no narrator or no narrator voice, the first option is shown instead.
                narratorVoiceDropdown.value = 0;
            }
            // Earlier listeners are removed first, so only one copy is bound at a time.
            narratorVoiceDropdown.onValueChanged.RemoveAllListeners();
            narratorVoiceDropdown.onValueChanged.AddListener(delegate (int i) {
                Voice old = narrator.gcVoice;
                // Picks the first known voice whose name contains the option text, so a short
                // option text can match a longer voice name; with no match the voice becomes null.
                narrator.gcVoice = MainNPCForm._voices.ToList().Find(x => x.name.Contains(narratorVoiceDropdown.options[i].text));
                scenario.scenarioManifestItem.narratorVoice = narratorVoiceDropdown.options[i].text;
                // A sample clip plays only when the list holds more than five options and a clip
                // is cached under the chosen name.
                if (narratorVoiceDropdown.options.Count > 5) {
                    AudioClip clipToPlay = null;
                    if (MainNPCForm.sampleVoiceClips.ContainsKey(narratorVoiceDropdown.options[i].text)) {
                        clipToPlay = MainNPCForm.sampleVoiceClips[narratorVoiceDropdown.options[i].text];
                    }
                    if (clipToPlay != null) AudioSource.PlayClipAtPoint(clipToPlay, Camera.main.transform.position);
                }
                // Only a switch between two different named voices marks the narrator's lines;
                // choosing the same voice again, or going to or from null, flags nothing.
                if (old != null && narrator.gcVoice != null && old.name != narrator.gcVoice.name) {
                    foreach (Response r in Response.allResponses) {
                        foreach (Speech s in r.speeches) {
                            if (s.npcid == narrator.npcID) {
                                foreach (SpeechLine sl in s.speechLines) {
                                    sl.isChanged = true;
                                }
                            }
                        }
                    }
                }
            });


            // Name, description and authors go through Scenario setter methods on end of edit,
            // while the later fields are written straight into the manifest item or scenario.
            scenarioName.onEndEdit.RemoveAllListeners();
            scenarioName.onEndEdit.AddListener(delegate (string s) {
                Globals.scenario.SetScenarioName(s);
            });

            scenarioDesc.onEndEdit.RemoveAllListeners();
            scenarioDesc.onEndEdit.AddListener(delegate (string s) {
                Globals.scenario.SetDescription(s);
            });


            authorsAttr.onEndEdit.RemoveAllListeners();
            authorsAttr.onEndEdit.AddListener(delegate (string s) {
                Globals.scenario.SetAuthors(s);
            });

            regionDropdown.onValueChanged.RemoveAllListeners();
            regionDropdown.onValueChanged.AddListener(delegate {
                Globals.scenario.SetRegion(regionDropdown.value);
            });

            languageDropdown.onValueChanged.RemoveAllListeners();
            languageDropdown.onValueChanged.AddListener(delegate {
                Globals.scenario.SetLanguage(languageDropdown.value);
            });

            // The music list is rebuilt from the player's song ids each time. The starting track
            // is matched exactly first, then with "-LOOPS" appended; if both miss, -1 is assigned.
            musicDropdown.ClearOptions();
            musicDropdown.AddOptions(Globals.musicPlayer.song_ids);
            int musicIndex = musicDropdown.options.FindIndex(x => x.text == Globals.scenario.startingMusic);
            if (musicIndex == -1)
                musicIndex = musicDropdown.options.FindIndex(x => x.text == (Globals.scenario.startingMusic + "-LOOPS"));
            musicDropdown.value = musicIndex;
            musicDropdown.RefreshShownValue();

            Dropdown spawnPoints = spawnPointDropdown;
            // Always true here, so the filter below lets every spawn point through, player ones
            // included.
            bool allSpawnPoints = true;
            spawnPoints.ClearOptions();
            spawnPointNames.Clear();

            List<Dropdown.OptionData> spawnPointOptions = new List<Dropdown.OptionData>();
            List<GameObject> availableSpawnPoints = Globals.spawnManager.getAvailableNPCs().ToList();
            foreach (SpawnPoint sp in SpawnManager.allSpawnPoints) {
                if (allSpawnPoints || !sp.isPlayer) {
                    Dropdown.OptionData temp = new Dropdown.OptionData();
                    // Get rid of the verbose "name spawn point" we place on spawn points.
                    if (sp.name.Contains(" Spawn Point")) {
                        // Cuts the name at the first " Spawn Point", so "Ward Spawn Point 2" is
                        // shown as "Ward".
                        temp.text = sp.name.Substring(0, sp.name.IndexOf(" Spawn Point"));
                    } else {
                        temp.text = sp.name;
                    }
                    spawnPointNames.Add(temp.text);
                    spawnPointOptions.Add(temp);
                }
            }
            spawnPoints.AddOptions(spawnPointOptions);
            spawnPoints.value = spawnPoints.options.FindIndex(x => x.text == scenario.playerSpawn);
            spawnPoints.RefreshShownValue();


            // Both start disabled and are enabled again further down only for a scenario without
            // derivesFromVersionId.
            languageDropdown.interactable = false;
            regionDropdown.interactable = false;

            // Setting InputField.text does not raise onEndEdit, so filling these does not call the
            // setters bound above.
            this.scenarioName.text = scenario.scenarioManifestItem.scenarioName;
            this.scenarioDesc.text = scenario.scenarioManifestItem.desc;
            this.authorsAttr.text = scenario.scenarioManifestItem.authors;
            this.maxScore.value = scenario.maxScore;
            this.regionDropdown.value = regionDropdown.options.FindIndex(x => x.text == scenario.scenarioManifestItem.region);
            this.regionDropdown.Hide();

            this.regionDropdown.RefreshShownValue();

            sceneDropdown.ClearOptions();
            sceneDropdown.AddOptions(NewScenarioMenu.sceneNames.ToList());
            this.sceneDropdown.value = sceneDropdown.options.FindIndex(x => x.text == scenario.sceneName);
            sceneDropdown.RefreshShownValue();

            // Role and difficulty are stored as option indices and assigned directly as the
            // dropdown value.
            this.playerRoleDropdown.value = scenario.scenarioManifestItem.role;
            playerRoleDropdown.RefreshShownValue();

            this.difficultyDropdown.value = Globals.scenario.scenarioManifestItem.difficulty;
            difficultyDropdown.RefreshShownValue();

            // The text is set before the new listener is bound; later, only text that passes float
            // validation is stored, and invalid input leaves the saved limit unchanged.
            timeLimitInput.text = Globals.scenario.scenarioManifestItem.timeLimit.ToString();
            timeLimitInput.onValueChanged.RemoveAllListeners();
            timeLimitInput.onValueChanged.AddListener(delegate (string s) {
                float valToSet;
                if (FormValidation.ValidateAsFloat(s, out valToSet)) {
                    scenario.scenarioManifestItem.timeLimit = valToSet;
                }
            });

            this.handHygieneToggle.isOn = scenario.scenarioManifestItem.enforceHandHygiene;
            handHygieneToggle.onValueChanged.RemoveAllListeners();
            handHygieneToggle.onValueChanged.AddListener(delegate (bool b) {
                scenario.scenarioManifestItem.enforceHandHygiene = b;
            });

            this.dispensingRobotEnabledToggle.isOn = scenario.scenarioManifestItem.dispensingRobotEnabled;
            dispensingRobotEnabledToggle.onValueChanged.RemoveAllListeners();
            dispensingRobotEnabledToggle.onValueChanged.AddListener(delegate (bool b) {
                scenario.scenarioManifestItem.dispensingRobotEnabled = b;
            });

            this.busynessToggle.isOn = scenario.scenarioManifestItem.busyness;
            busynessToggle.onValueChanged.RemoveAllListeners();
            busynessToggle.onValueChanged.AddListener(delegate (bool b) {
                scenario.scenarioManifestItem.busyness = b;
            });

            generateAllDialogAudioButton.onClick.RemoveAllListeners();
            generateAllDialogAudioButton.onClick.AddListener(delegate () {
                GenerateAllDialogAudio();
            });


            addCollaboratorButton.onClick.RemoveAllListeners();
            addCollaboratorButton.onClick.AddListener(delegate () {
                // Needs at least three characters; with enough text but no derivesFromVersionId
                // nothing happens, and the button is disabled in that case anyway.
                if (addCollaboratorUsername.text.Length > 2) {
                    if (Globals.scenario.derivesFromVersionId != null) {
                        WebserverManager.RunWebRequest(CollaboratorAddRequest.Create(Globals.webserverManager.ApiCallBaseUrl,
                                                                               addCollaboratorUsername.text,
                                                                               Globals.scenario.derivesFromVersionId));
                    }
                } else {
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Input too short"), "Error");
                }
            });
            addCollaboratorButton.interactable = (Globals.scenario.derivesFromVersionId != null);

            collaboratorPopulator.Populate();

            // Only a new scenario can have its region and language chnaged. 
            if (Globals.scenario.derivesFromVersionId == null) {
                this.languageDropdown.interactable = true;
                this.regionDropdown.interactable = true;
            }


            // Filled before the listeners below are bound; once bound, every change writes
            // straight back to the scenario.
            this.learningObjectives.text = Globals.scenario.learningObjectives;
            this.references.text = Globals.scenario.references;

            learningObjectives.onValueChanged.RemoveAllListeners();
            learningObjectives.onValueChanged.AddListener((s) => {
                Globals.scenario.learningObjectives = s;
            });

            references.onValueChanged.RemoveAllListeners();
            references.onValueChanged.AddListener((s) => {
                Globals.scenario.references = s;
            });

        }

        /// <summary>
        /// Deletes the whole Audio folder first, then makes every line's audio again (unchanged
        /// lines too); a line whose actor has no voice set is left without audio.
        /// </summary>
        protected void GenerateAllDialogAudio() {
            // Clear directory
            if (Directory.Exists(Globals.scenario.fullDirectory + "/Audio/")) {
                // Recursive delete, so audio for lines skipped in the loop below is lost as well.
                Directory.Delete(Globals.scenario.fullDirectory + "/Audio/", true);
            }

            // Iterate all speechlines and generate audio.
            foreach (SpeechLine spl in SpeechLine.allSpeechLines) {
                // Lines whose speaker has no voice, or a voice of unspecified gender, get no new
                // audio. GetNPC() is dereferenced without a null check.
                if (spl.speech.GetNPC().gcVoice == null || spl.speech.GetNPC().gcVoice.ssmlGender == global::FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators.SsmlVoiceGender.SSML_VOICE_GENDER_UNSPECIFIED) {
                    Debug.Log("GeneralContentForm::GenerateAllDialogAudio::No google voice set for " + spl.speech.GetNPC().npcID + ", skipping.");
                } else {
                    // Lines with a usable voice are regenerated whether or not they are marked as
                    // changed.
                    spl.GenerateAudio(true);
                }
            }
        }
    }
}
