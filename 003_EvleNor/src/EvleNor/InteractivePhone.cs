using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// Defines a phone from which the user can call any of the registered NPCs.
    /// </summary>
    public class InteractivePhone : TouchableObject
    {
        /// <summary>
        /// Where NPC components are spawned when they load. Must be set in the inspector.
        /// </summary>
        public GameObject npcHolder;

        protected SpeechBubbleController speechBubble;

        /// <summary>
        /// The NPCs that can be called from a phone
        /// </summary>
        public static List<Conversationalist> npcs = new List<Conversationalist>();

        public override void Awake()
        {
            if (npcHolder == null)
                Debug.LogError("InteractivePhone::Awake::No definition given for where NPC components will be spawned when they load. This must be set in the inspector.");

            speechBubble = npcHolder.GetComponentInChildren<SpeechBubbleController>();
            if (speechBubble == null)
                Debug.LogError("InteractivePhone::Awake::Did not find a speech bubble controller in phone " + this.gameObject.name);

            base.Awake();
        }

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);

            foreach (Conversationalist npc in npcs)
            {
                if (npc.willTalk || fetchAll)
                {
                    if (speechBubble != null)
                    {
                        // Route the NPC's speech through this phone
                        npc.npcText = speechBubble;
                        speechBubble.npc = npc;
                        npc.voiceSource = npcHolder.GetComponent<AudioSource>();
                        // An AudioSource is added only once; later builds reuse it.
                        if (npc.voiceSource == null)
                            npc.voiceSource = npcHolder.AddComponent<AudioSource>();
                    }
                    // Dictionary.Add throws on a duplicate key, so NPC object names must differ.
                    options.Add("call " + npc.objectName, npc.talk);
                }
            }

            return options;
        }

        public static void AddNPC(Conversationalist npc)
        {
            npcs.Add(npc);
        }

        public static void ClearNPCs()
        {
            npcs.Clear();
        }
    }
}
