using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Globalization;
using System;

namespace EvleNor
{
    /// <summary>
    /// Scriptable object detailing mood effects of actions to update NPC mood conditions
    /// 
    /// Dependencies:
    ///  Conversationalist
    /// </summary>
    public class MoodModifier : ScriptableObject, ICloneable
    {
        /// <summary>
        /// The ID of the NPC whose mood is affected (must already be in the scene)
        /// </summary>
        public string npcid = "IDX";

        /// <summary>
        /// Does this modifier need to override the setting (e.g we're removing pain when analgesia is given)
        /// Otherwise all mood effects will be cumulative.
        /// </summary>
        public bool overrideValues = false;

        /// <summary>
        /// Amount that anger should increase or decrease by
        /// </summary>
        public float angerModifier = 0f;

        /// <summary>
        /// Amount that happiness should increase or decrease by
        /// </summary>
        public float happinessModifier = 0f;

        /// <summary>
        /// Conversationalist (So we can reverse engineer into ID easily)
        /// </summary>
        public Conversationalist npc = null;

        public void Apply()
        {
            if (npc == null)
            {
                Debug.LogError("MoodModifier::Apply::No npc set? This shouldn't happen.");
                return;
            }

            // With override set the modifiers become the mood values directly; otherwise they are
            // added to the current mood.
            if (overrideValues){
                npc.SetMood(angerModifier, happinessModifier);
            } else {
                npc.UpdateMood(angerModifier, happinessModifier);
            }
        }

        public void LoadFromXml(XmlNode node)
        {
            angerModifier = Helpers.XmlHelper.CheckAndSetFloat(node, "@anger", true);
            happinessModifier = Helpers.XmlHelper.CheckAndSetFloat(node, "@happiness", true);
            overrideValues = Helpers.XmlHelper.CheckAndSetBool(node, "@override", true);
            npcid = Helpers.XmlHelper.CheckAndSetString(node, "@npcid", false);
            // An empty npcid stops loading before the scene lookup, leaving npc null so Apply only
            // logs.
            if (npcid == "")
            {
                Debug.LogError("MoodModifier::LoadFromXml::No npcid in <mood> tag.");
                return;
            }
        
            if (Conversationalist.allConversationalists.ContainsKey(npcid))
            {
                npc = Conversationalist.allConversationalists[npcid];
            }
            else
            {
                Debug.LogError("MoodModifier::LoadFromXml::npcid [" + npcid + "] is not in the scene.");
            }
        }

        public static List<MoodModifier> LoadFromXml(XmlNodeList nodes)
        {
            List<MoodModifier> moodModifiers = new List<MoodModifier>();

            foreach (XmlNode subnode in nodes)
            {
                MoodModifier opt = MoodModifier.CreateInstance<MoodModifier>();
                opt.LoadFromXml(subnode);
                moodModifiers.Add(opt);
            }

            return moodModifiers;
        }

        public XmlNode ToXml(Helpers.XmlHelper xmlOut) 
        {
            XmlNode node = xmlOut.CreateElement("mood");
            xmlOut.AddAttribute(node, "npcid", npcid);
            // Invariant culture keeps the decimal point a dot whatever the machine locale, with
            // three decimals, so 0.5 is written as "0.500".
            xmlOut.AddAttribute(node, "anger", angerModifier.ToString("f3", CultureInfo.InvariantCulture));
            xmlOut.AddAttribute(node, "happiness", happinessModifier.ToString("f3", CultureInfo.InvariantCulture));
            // The override flag is written so a saved modifier reloads with the same behaviour.
            xmlOut.AddAttribute(node, "override", overrideValues ? "true" : "false");
            return node;
        }

        public object Clone()
        {
            MoodModifier newOpt = MoodModifier.CreateInstance<MoodModifier>();

            newOpt.overrideValues = overrideValues;
            // npc is not copied; a clone has npc null until it is set again, and Apply logs an
            // error until then.
            newOpt.npcid = npcid.Clone() as string;
            newOpt.angerModifier = angerModifier;
            newOpt.happinessModifier = happinessModifier;

            return newOpt;
        }
    }
}
