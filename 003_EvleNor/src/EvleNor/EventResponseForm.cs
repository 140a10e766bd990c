/*
 * Binds one row of the event-response editor to a single InteractResponse stored in
 * Scenario.interactResponses. SetupForm fills the heading, text field and dropdowns, and gives
 * each control a listener that writes the new value into the response and then calls
 * UpdateHeading. When UpdateHeading refuses the resulting key, the listener puts the old value
 * back. The key is built from the response's own fields, so an edit can re-key the shared
 * dictionary, and currentEventResponseID follows the key in use. The move buttons rebuild the
 * dictionary in a new order and shift the row's sibling index to match, while the delete button
 * removes both the entry and the row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EvleNor.Helpers;

namespace EvleNor  {
    public class EventResponseForm : MonoBehaviour {
        public Button deleteButton;
        public Text headingId;
        public InputField explicitCommand;
        public Dropdown npcid;
        public Dropdown objectName;
        public Dropdown objectCommand;
        public Dropdown target;
        public Button editResponsesButton;
        public Button moveUpButton;
        public Button moveDownButton;
        public Button viewEventLogButton;
        /// <summary>
        /// Looked up once in Awake; the edit-responses button passes it this response's responses
        /// list and then opens it as a submenu.
        /// </summary>
        protected EditResponsesMenu editResponsesMenu;

        /// <summary>
        /// Key this response is stored under right now, starting as the key given to SetupForm and
        /// replaced whenever UpdateHeading re-keys the entry, which is why the delete and move
        /// listeners read this field rather than the captured eventResponseID.
        /// </summary>
        private string currentEventResponseID;
        /// <summary>
        /// True only while SetupForm runs: assigning initial dropdown values can fire their
        /// listeners, and while this is set UpdateHeading only refreshes the heading text and
        /// leaves the dictionary alone.
        /// </summary>
        private bool populatePhase;

        private void Awake() {
            editResponsesMenu = Globals.MenuGameObject.GetComponent<EditResponsesMenu>();
        }

        /// <summary>
        /// Called once per row after it is instantiated; every call adds listeners without removing
        /// earlier ones.
        /// </summary>
        public void SetupForm(string eventResponseID, InteractResponse eventResponse) {
            populatePhase = true;
            currentEventResponseID = eventResponseID;

            deleteButton.onClick.AddListener(delegate {
                // The removal uses currentEventResponseID, so a renamed entry is removed under
                // its current key before the row is destroyed.
                Scenario.interactResponses.Remove(currentEventResponseID);
                Destroy(gameObject);
            });

            //					explicitCommand
            explicitCommand.text = eventResponse.explicitCommand;
            // Fires when editing ends, not on each keystroke; a non-empty explicit command becomes
            // the whole key in place of the npcid.object.command form.
            explicitCommand.onEndEdit.AddListener(delegate (string s) {
                string oldText = eventResponse.explicitCommand;
                eventResponse.explicitCommand = s;
                if (!UpdateHeading(eventResponse)) {
                    eventResponse.explicitCommand = oldText;
                }
            });

            //					npcid
            NPCsDropdown.CreateDropdown(npcid, true, true);
            npcid.onValueChanged.AddListener(delegate (int i) {
                string oldText = eventResponse.npcid;
                eventResponse.npcid = npcid.options[i].text;
                if (!UpdateHeading(eventResponse)) {
                    eventResponse.npcid = oldText;
                }
            });
            // Selects the stored NPC by option text; if this raises the listener, populatePhase
            // keeps it from touching the dictionary.
            npcid.value = npcid.options.FindIndex(x => x.text == eventResponse.npcid);

            //					objectName
            objectName.ClearOptions();
            // Only objects whose first entry exists, is not named "ProductsContainer" and has
            // shownInDropdowns set become options, each labelled with that entry's objectName.
            foreach (var kvp in InteractiveObject.interactiveObjectIndex) {
                if (kvp.Value[0] != null 
                    && kvp.Value[0].name != "ProductsContainer" 
                    && kvp.Value[0].shownInDropdowns) {
                        objectName.options.Add(new Dropdown.OptionData(kvp.Value[0].objectName));
                }
            }
            // Choosing an object also sets simplifiedName, which the heading uses, and rebuilds
            // the command options from that object's menu option keys. The current command is then
            // looked up again by text, so FindIndex gives -1 when the new object lacks it.
            objectName.onValueChanged.AddListener(delegate (int i) {
                string oldText = eventResponse.objectName;
                eventResponse.objectName = objectName.options[i].text;
                eventResponse.simplifiedName = eventResponse.objectName;

                objectCommand.ClearOptions();
                if (InteractiveObject.interactiveObjectIndex.ContainsKey(eventResponse.objectName)) {
                    foreach (var kvp in InteractiveObject.interactiveObjectIndex[eventResponse.objectName][0].getMenuOptions(true)) {
                        objectCommand.options.Add(new Dropdown.OptionData(kvp.Key));
                    }
                }
                objectCommand.value = objectCommand.options.FindIndex(x => x.text == eventResponse.command);
                objectCommand.RefreshShownValue();

                if (!UpdateHeading(eventResponse)) {
                    eventResponse.objectName = oldText;
                    eventResponse.simplifiedName = oldText;
                }
            });

            // Setting value to the index it already holds raises no onValueChanged, so in that
            // case the listener is called by hand; either way the command options get filled for
            // the stored object.
            int objectIndex = objectName.options.FindIndex(x => x.text == eventResponse.objectName);
            if (objectIndex == objectName.value) {
                objectName.onValueChanged.Invoke(objectIndex);
            }
            objectName.value = objectIndex;
            // When the value reads -1, the stored name is appended as an extra option and
            // selected, so a name filtered out above still shows.
            if (objectName.value ==  -1) {
                objectName.options.Add(new Dropdown.OptionData(eventResponse.objectName));
                objectName.value = objectName.options.FindIndex(x => x.text == eventResponse.objectName);
            }

            //					objectCommand
            objectCommand.onValueChanged.AddListener(delegate (int i) {
                string oldText = eventResponse.command;
                eventResponse.command = objectCommand.options[i].text;
                if (!UpdateHeading(eventResponse)) {
                    eventResponse.command = oldText;
                }
            });
            objectCommand.value = objectCommand.options.FindIndex(x => x.text == eventResponse.command);


            //					target
            target.ClearOptions();
            // The blank first option lets a response have no target.
            target.options.Add(new Dropdown.OptionData(""));
            foreach (var kvp in InteractiveObject.interactiveObjectIndex) {
                // Unlike the object list, this loop also logs and skips a null key and checks the
                // value list for null before reading its first entry.
                if (kvp.Key == null) {
                    Debug.LogError("A null kvp?");
                    continue;
                }
                if (kvp.Value != null
                    && kvp.Value[0] != null 
                    && kvp.Value[0].name != "ProductsContainer"
                    && kvp.Value[0].shownInDropdowns) {
                        target.options.Add(new Dropdown.OptionData(kvp.Value[0].objectName));
                }
            }
            target.onValueChanged.AddListener(delegate (int i) {
                string oldText = eventResponse.target;
                eventResponse.target = target.options[i].text;
                if (!UpdateHeading(eventResponse)) {
                    eventResponse.target = oldText;
                }
            });
            target.value = target.options.FindIndex(x => x.text == eventResponse.target);

            //					editResponsesButton
            editResponsesButton.onClick.AddListener(delegate {
                editResponsesMenu.SetResponses(eventResponse.responses);
                Menu.currentlyOpen.openSubMenu(editResponsesMenu);
            });


            //		moveUpButton
            moveUpButton.onClick.AddListener(delegate {
                Debug.Log("moving up");
                Dictionary<string, InteractResponse> update = new Dictionary<string, InteractResponse>();
                Dictionary<string, InteractResponse>.Enumerator iterator = Scenario.interactResponses.GetEnumerator();
                bool first = true;
                KeyValuePair<string, InteractResponse> previous = new KeyValuePair<string, InteractResponse>();
                Debug.Log("looking for " + eventResponseID);
                Debug.Log("size: " + Scenario.interactResponses.Count);
                while (iterator.MoveNext()) {
                    if (first) {
                        if (iterator.Current.Key == currentEventResponseID) {
                            Debug.Log("can't move top option up any further");
                            return;
                        } else {
                            first = false;
                            previous = iterator.Current;
                        }
                    } else {
                        if (iterator.Current.Key == currentEventResponseID) {
                            update.Add(currentEventResponseID, eventResponse);
                            iterator.MoveNext();
                            transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);
                        }
                        update.Add(previous.Key, previous.Value);
                        previous = iterator.Current;
                    }
                }
                // last item won't be hit by the iterator, need to add it to the list seperately.
                if (previous.Key != null && !update.ContainsKey(previous.Key)) {
                    update.Add(previous.Key, previous.Value);
                }
                // The whole dictionary is swapped for the rebuilt one, so anything holding the old
                // instance keeps the old order.
                Scenario.interactResponses = update;
            });

            //		moveDownButton
            moveDownButton.onClick.AddListener(delegate {
                Debug.Log("moving down");
                Dictionary<string, InteractResponse> update = new Dictionary<string, InteractResponse>();
                Dictionary<string, InteractResponse>.Enumerator iterator = Scenario.interactResponses.GetEnumerator();
                Debug.Log("looking for " + eventResponseID);
                Debug.Log("size: " + Scenario.interactResponses.Count);
                while (iterator.MoveNext()) {
                    if (iterator.Current.Key == currentEventResponseID) {
                        if (iterator.MoveNext()) {
                            update.Add(iterator.Current.Key, iterator.Current.Value);
                            update.Add(currentEventResponseID, eventResponse);
                            transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
                        } else {
                            update.Add(currentEventResponseID, eventResponse);
                            // On the last entry the method returns before the assignment below, so
                            // the dictionary and rows stay as they were.
                            Debug.Log("can't move the last item any later");
                            return;
                        }
                    } else {
                        update.Add(iterator.Current.Key, iterator.Current.Value);
                    }
                }
                Scenario.interactResponses = update;
            });

            //		viewEventLogButton
            viewEventLogButton.onClick.AddListener(delegate {
                Menu.currentlyOpen.openSubMenu(Globals.MenuGameObject.GetComponent<EventLogMenu>());
            });
            // Runs while populatePhase is still true, so it only writes the heading text.
            UpdateHeading(eventResponse);



            populatePhase = false;
        }

        /// <summary>
        /// Builds the heading from explicitCommand when it is non-empty, otherwise as
        /// npcid.simplifiedName.command; for npcid "a", simplifiedName "b" and command "c" that
        /// gives "a.b.c". Outside setup, a new unused key replaces the old one in the dictionary. A
        /// key held by another response is refused: the heading is restored and false returned so
        /// the caller can revert its field. Returns true otherwise.
        /// </summary>
        protected bool UpdateHeading(InteractResponse eventResponse) {
            string oldHeading = headingId.text;
            string newHeading = "";

            if (eventResponse.explicitCommand == "") {
                headingId.text = eventResponse.npcid + "." + eventResponse.simplifiedName + "." + eventResponse.command;
            } else {
                headingId.text = eventResponse.explicitCommand;
            }

            newHeading = headingId.text;

            // Setup phase shouldn't be resetting anything.
            if (!populatePhase) {

                if (!Scenario.interactResponses.ContainsKey(newHeading)) {
                    if (newHeading != currentEventResponseID) {
                        Scenario.interactResponses.Remove(currentEventResponseID);
                        Scenario.interactResponses.Add(newHeading, eventResponse);
                        this.currentEventResponseID = newHeading;
                    }
                } else {
                    // An existing key counts as this same response when its responses list is the
                    // same reference, so recomputing an unchanged heading is not refused.
                    if (Scenario.interactResponses[newHeading].responses != eventResponse.responses) {
                        Menu.DisplayErrorMessage("Cannot rename response to " + newHeading + " because that key already exists.", "Error");
                        this.headingId.text = oldHeading;
                        return false;
                    }
                }

            }
            return true;
        }
    }
}
