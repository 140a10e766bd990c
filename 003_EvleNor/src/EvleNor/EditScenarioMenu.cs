/*
 * Base menu for the scenario editor. open proceeds only in edit mode, and the public actions save,
 * preview, upload, share and change moderation of Globals.scenario. Save makes a non-local
 * scenario local first, writes it and reloads the manifest; TrySave, Preview and Upload all go
 * through it. CreateNewActor spawns a Conversationalist with a default voice, destination and
 * class type and an id unused in allConversationalists, and may add default alarm interact
 * responses from an XML file in streaming assets. Moderation and sharing chain confirm and input
 * boxes whose callbacks carry the flow onward.
 */
using System.Collections.Generic;
using System.Xml;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;
using Enumerators = FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators;
using I2.Loc;
using JetBrains.Annotations;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EvleNor
{
    public class EditScenarioMenu : Menu
    {
        public NPCsDropdown npcsDropdown;
        /// <summary>
        /// Set true when sharing starts, and cleared only by the "no" branch of the prompt for an
        /// already uploaded scenario.
        /// </summary>
        public static bool isTryingToShare;

        public string selectedTab = "Scenario Metadata";

        public override void open(bool playSound=true) {
            // Only allow this menu to open in EditScenario mode.
            if (Scenario.editMode) {
                base.open(playSound);
            }
        }

        public void SetSelectedTab(string s) {
            selectedTab = s;
        }

        /// <summary>
        /// Returns false when no manifest item is loaded or MakeLocal fails; otherwise it saves,
        /// reloads the manifest and returns true.
        /// </summary>
        protected bool Save() {
            // Cannot save if there is no scenario manifest item...
            if (Globals.scenario.scenarioManifestItem == null) {
                Debug.LogError("EditScenarioMenu::Save::No scenario is loaded. Cannot save.");
                return false;
            }
            Scenario s = Globals.scenario;

            bool goodToSave = true;
            if (!s.scenarioManifestItem.local) {
                goodToSave = s.MakeLocal();
            }
            if (goodToSave) {
                s.Save();
                Globals.scenarioManager.LoadScenarioManifest();
                return true;
            }
            return false;
        }

        [UsedImplicitly]
        public void TrySave()
        {
            if (Save())
            {
                DisplayErrorMessage(LocalizationManager.GetTranslation("Editor/Scenario saved"), "ErrorMessage/Success");
            }
        }

        [UsedImplicitly]
        public void Preview() {
            // Nothing is reloaded unless the save succeeds.
            if (Save()) {
                Scenario.SetEditMode(true);
                // Shouldn't close all menus, but the next menu to open doesn't know that whether we're in edit mode or not. It will open the edit menu next time the scenario loads.
                // Example: If the scenario doesn't have a current slide.
                Menu.closeAllMenus();
                
                Scenario.StartLoadingScenario(Globals.scenario.scenarioManifestItem);
            }
        }

        /// <summary>
        /// The avatar picks the prefab and spawn picks the spawn point. The character gets one
        /// destination, "dispensary", at speed 0.98 with no delay. The type argument never becomes
        /// the class type: "default" with simulationID 1 selects a hospital or pharmacy patient by
        /// scene name, and any other combination gives "normal".
        /// </summary>
        public static Conversationalist CreateNewActor(string npcID = "new_npc", string npcName = "Actor", string avatar = "middle_aged_man", string spawn = "default", string type = "default", bool spawnAtLoad = true) {
            GameObject prefab = Globals.spawnManager.GetNPC(avatar);
            GameObject npc = Globals.spawnManager.GetSpawnPoint(spawn).Spawn(prefab);
            Conversationalist character = npc.AddComponent<Conversationalist>();
            character.objectName = npcName;
            character.destinations = new List<WalkerDestination>();
            WalkerDestination d = ScriptableObject.CreateInstance<WalkerDestination>();
            d.destination = "dispensary";
            d.speed = 0.98f;
            d.delay = 0;
            character.avatar = avatar;
            character.spawnPoint = spawn;
            character.spawnOnLoad = spawnAtLoad;
            if (type == "default" && Globals.webserverManager.simulationID == 1) {
                if (Globals.scenario.sceneName == "Hospital") {
                    character.classType = "hospital-patient";
                } else {
                    character.classType = "pharmacy-patient";
                }
            } else {
                character.classType = "normal";
            }

            // Every new actor gets the same male en-AU voice at 44100 Hz.
            character.gcVoice = new Voice();
            character.gcVoice.name = "en-AU-Wavenet-B";
            character.gcVoice.ssmlGender = Enumerators.SsmlVoiceGender.MALE;
            character.gcVoice.naturalSampleRateHertz = 44100;
            character.gcVoice.languageCodes = new string[] { "en-AU" };
            character.destinations.Add(d);
            int i = 1;
            string baseNpcID = npcID;
            // Suffixes are appended to the base id, not stacked. If "new_npc" and "new_npc1"
            // exist, the loop tries "new_npc1", then "new_npc2".
            while (Conversationalist.allConversationalists.ContainsKey(npcID)) {
                npcID = baseNpcID + i;
                i++;
            }
            character.id = npcID;
            character.npcID = npcID;
            Debug.Log("---ADDED [" + npcID + "]");
            // Compares the final, possibly suffixed id, so only an exact "police-officer" skips
            // this.
            if (npcID != "police-officer") { // Police officers don't have interact responses.
                // The file name comes from the scene name; if it is absent, no defaults are added.
                string path = System.IO.Path.Combine(Application.streamingAssetsPath, Globals.scenario.sceneName + "_default_interact_events.xml");
                if (System.IO.File.Exists(path)) {
                    XmlHelper eventXml = new XmlHelper();
                    eventXml.Load(path);
                    XmlNodeList evNodeList;
                    List<InteractResponse> iList = new List<InteractResponse>();
                    // Only load the fire alarm if we don't already have something for that interaction.
                    if (!Scenario.interactResponses.ContainsKey("player.fire alarm.activate")) {
                        evNodeList = eventXml.SelectNodes("defaults/fire_alarm/interact_response");
                        if (evNodeList.Count > 0) {
                            iList = InteractResponse.LoadFromXmlList(evNodeList, npcID);
                            // The int overload of Random.Range excludes its upper bound, so with 3
                            // loaded responses index 0, 1 or 2 is picked.
                            var ir = iList[UnityEngine.Random.Range(0, iList.Count)];
                            Scenario.interactResponses.Add(ir.ToString(), ir);
                        }
                    }

                    // Only load the silent alarm if we don't already have something for that interaction.
                    if (!Scenario.interactResponses.ContainsKey("player.silent alarm.activate")) {
                        evNodeList = eventXml.SelectNodes("defaults/silent_alarm/interact_response");
                        if (evNodeList.Count > 0) {
                            iList = InteractResponse.LoadFromXmlList(evNodeList, npcID);
                            var ir = iList[UnityEngine.Random.Range(0, iList.Count)];
                            Scenario.interactResponses.Add(ir.ToString(), ir);
                        }
                    }
                }
            }

            return character;
        }

        [UsedImplicitly]
        public void Upload() {
            // The save runs before the guest check, so guests still save locally.
            bool save = Save();
            // The length test keeps Substring from throwing on names shorter than six characters.
            // "guest-42" is blocked, while "guest" passes.
            if (Globals.sessionManager.username.Length >= 6 && Globals.sessionManager.username.Substring(0,6) == "guest-") {
                DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Guests cant upload"), "Error");
            } else {
                if (save) {
                    WebserverManager.RunWebRequest(UploadScenarioRequest.Create(Globals.webserverManager.ApiCallBaseUrl, Globals.webserverManager.simulationID, Globals.scenario));
                }
            }
        }

        /// <summary>
        /// Both prompts read the same flag, so at most one opens. "Yes" leads to the reason prompt
        /// and "no" does nothing.
        /// </summary>
        public void MarkAsModerated() {
            Menu.closeAllMenus();
            if (Globals.scenario != null && !Globals.scenario.scenarioManifestItem.isModerated) {
                Menu.OpenConfirmBox("ConfirmBox/Are You Sure Title", "ConfirmBox/Set Scenario Moderated", "ConfirmBox/Yes Label", "ConfirmBox/No Label", PromptReasonString, delegate() { } );
            }
            if (Globals.scenario != null && Globals.scenario.scenarioManifestItem.isModerated) {
                Menu.OpenConfirmBox("ConfirmBox/Are You Sure Title", "ConfirmBox/Set Scenario Unmoderated", "ConfirmBox/Yes Label", "ConfirmBox/No Label", PromptReasonString, delegate() { } );
            }
        }
        
        protected void PromptReasonString() {
            Menu.OpenInputBox("InputBox/Reason Title", "InputBox/Moderation Reason Message", "InputBox/OK", InputField.CharacterValidation.None, DoMarkAsModerated);
        }
        
        protected void DoMarkAsModerated(string reason) {
            // Sends the opposite of the moderation flag as it stands when the reason is entered.
            Globals.webserverManager.SetScenarioModerated(Globals.scenario.derivesFromVersionId, !Globals.scenario.scenarioManifestItem.isModerated, reason);
        }

        /// <summary>
        /// When the scenario already has a version id and a sims_id, "yes" re-uploads and "no"
        /// shows share links for the existing id. Otherwise the user is only asked to upload, and
        /// "no" leaves isTryingToShare set.
        /// </summary>
        public void CreateShareLink() {
            isTryingToShare = true;
            if (Globals.scenario != null && Globals.scenario.derivesFromVersionId != null 
                                                        && !string.IsNullOrEmpty(Globals.scenario.scenarioManifestItem.sims_id)) {
                Debug.Log(Globals.scenario.scenarioManifestItem);
                OpenConfirmBox("ConfirmBox/Upload Label", "ConfirmBox/Share Link Upload Ok", "ConfirmBox/Yes Label", "ConfirmBox/No Label",  delegate() {
                                Upload();
                        
                }, delegate() {
                    Menu.OpenCopyableTextfieldBox(GenerateLinkHTML(Globals.scenario.scenarioManifestItem.sims_id));
                    isTryingToShare = false;
                });
            } else {
                OpenConfirmBox("ConfirmBox/Upload Label", "ConfirmBox/Share Link Upload", "ConfirmBox/Yes Label", "ConfirmBox/No Label",  delegate() {
                    Upload();
                }, delegate() {
                });

            }
        }

        /// <summary>
        /// Returns two anchor lines, an app-scheme link and a web link, each ending in a newline.
        /// sims_id is appended as-is in both.
        /// </summary>
        public static string GenerateLinkHTML(string sims_id) {
            return "<a href='pharmsim://?scenarioID=" + sims_id + "'>Load scenario in Pharmacy Simulator</a>\n"
            + "<a href='https://www.evlenor.example/webgl?scenarioID=" + sims_id + "'>Load scenario in Web Browser</a>\n";
        }

    }
}
