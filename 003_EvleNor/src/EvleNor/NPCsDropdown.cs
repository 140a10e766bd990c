/*
 * Lists the keys of the conversationalist registry in a dropdown. When an entry is chosen, that
 * conversationalist goes to the NPC editor and the delete button is rewired to remove it. OnEnable
 * rebuilds the options every time, optionally hiding "narrator", and reselects the remembered
 * name, or the last option if there is none. The name is remembered on each change so that a
 * rebuild after a create or delete can find it again by text. CreateDropdown separately fills any
 * dropdown with the same names plus optional "none" and "player" entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvleNor.Helpers;

namespace EvleNor
{
    public class NPCsDropdown : MonoBehaviour
    {
        string selected;
        public Dropdown dropdown;
        public EditNPCPopulator editNPCPopulator;
        public Button editDialogOptionsButton;
        public Button deleteActorButton;
        public bool displayNarrator = false;

        private void Awake()
        {
            dropdown = GetComponent<Dropdown>();
            if (dropdown == null) { Debug.LogError("NPCsDropdown::Start:: No Dropdown component on gameobject " + gameObject.name); }
            if (editNPCPopulator == null) { Debug.LogError("NPCsDropdown::Awake::No EditNPCPopulator linked. You have to do this in the inspector."); }
        }

        private void OnEnable()
        {
            // The old listener is removed before the rebuild, so setting the value during the
            // rebuild does not run it.
            dropdown.onValueChanged.RemoveAllListeners();
            dropdown.ClearOptions();
            // We have to disable the dropdown to get up-to-the-minute npc listings because of the way O1 works.
            foreach (KeyValuePair<string, Conversationalist> kvp in Conversationalist.allConversationalists)
            {
                if(kvp.Key == "narrator" && !displayNarrator) { continue; }
                Dropdown.OptionData o = new Dropdown.OptionData(kvp.Key);
                List<Dropdown.OptionData> l = new List<Dropdown.OptionData>();
                l.Add(o);
                dropdown.AddOptions(l);
            }

            // A remembered name that is no longer present makes FindIndex return -1, which
            // SelectNPC treats as 0.
            if(selected == "" || selected == null) { SelectNPC(dropdown.options.Count - 1); }
            else { SelectNPC(dropdown.options.FindIndex((x)=> { return x.text == selected; })); }

            // The listener is attached after the initial selection, so only later changes update
            // the remembered name.
            dropdown.onValueChanged.AddListener((i) =>
            {
                selected = dropdown.options[i].text;
                dropdown.GetComponent<NPCsDropdown>().SelectNPC(i);
            });
        }

        /// <summary>
        /// Returns early, without changing the dropdown value, when there are no conversationalists
        /// or no options.
        /// </summary>
        public void SelectNPC(int i)
        {
            // There can sometime be active race conditions when OnEnable is run right before this runs.
            if (i == -1) { i = 0; }

            if (Conversationalist.allConversationalists.Count == 0) { return; }

            if (dropdown.options.Count == 0) { return; }

            Dropdown.OptionData o = dropdown.options[i];
            if( o != null )
            {
                string s = dropdown.options[i].text;
                Debug.Log("NPCsDropdown::SelectNPC::looking up NPC " + s);
                Conversationalist c = Conversationalist.allConversationalists[s];
                if (c != null)
                {
                    editNPCPopulator.Populate(c, this);
                    // Only one delete action is kept on the button: the one for the most recent
                    // selection.
                    deleteActorButton.onClick.RemoveAllListeners();
                    // The action captures the name s, not the index, so it deletes the entry that
                    // was selected when it was wired; OnEnable then rebuilds the list and
                    // reselects from the remembered name.
                    deleteActorButton.onClick.AddListener(() => {
                        Conversationalist.allConversationalists[s].DeleteAudio();
                        Conversationalist.allConversationalists.Remove(s);
                        OnEnable();
                    });
                }
                else { Debug.LogError("NPCsDropdown::SelectNPC::[" + i + "] resolved to [" + s + "] but could not be found in list of NPCs!"); }
            }
            // This does not loop back through the listener. From OnEnable no listener is attached
            // yet, and from the listener the value already equals i.
            dropdown.value = i;
            dropdown.RefreshShownValue();
        }

        /// <summary>
        /// Options are ordered as "none" if requested, then "player", then every registry key in
        /// enumeration order. Example: with both flags true, index 0 is "none" and index 1 is
        /// "player".
        /// </summary>
        public static void CreateDropdown( Dropdown d, bool includePlayer, bool includeNA, bool includeNarrator = false )
        {
            d.ClearOptions();
            d.interactable = true;
            if (includeNA) { d.options.Add(new Dropdown.OptionData("none")); }
            if (includePlayer) { d.options.Add(new Dropdown.OptionData("player")); }
            foreach (KeyValuePair<string, Conversationalist> kvp in Conversationalist.allConversationalists)
            {
                if(!includeNarrator && (kvp.Key == "narrator")) { continue; }
                Dropdown.OptionData o = new Dropdown.OptionData(kvp.Key);
                List<Dropdown.OptionData> l = new List<Dropdown.OptionData>();
                l.Add(o);
                d.AddOptions(l);
            }
        }

        public void CreateNewActor( string npcID = "new_npc" )
        {
            EditScenarioMenu.CreateNewActor(npcID, "Actor", "middle_aged_man", "default", "default", true);
            selected = npcID;
            // The name is stored before the delayed OnEnable is scheduled, so that rebuild
            // reselects npcID by its text.
            StartCoroutine(DelayedActions.Void(0.2f, OnEnable));
        }
    }
}
