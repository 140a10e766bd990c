/*
 * Describes one change to an NPC's vital sign: which sign, by how much, over what time and whether
 * it overrides values. It loads from the attributes of an XML vital element, finds its
 * Conversationalist by npcid in the static registry, and Apply passes the whole modifier to that
 * NPC's UpdateVitals. ToXml writes the same attributes back, and Clone copies the values but not
 * the resolved npc reference.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace EvleNor
{

    //scriptable object for triggering NPC vitals changes from scenario elements
    public class VitalsModifier : ScriptableObject, ICloneable
    {
        public bool overrideValues;
        /// <summary>
        /// Enum order defines the integers stored in XML and lines up with the 14 entries of
        /// indices, from Temperature = 0 to CoughIsWet = 13.
        /// </summary>
        public enum Vitals { Temperature, BPSystolic, BPDiastolic, RespiratoryRate, HeartRate, O2, Height, Weight, Pain, Cough, Breathlessness, Delirium, CoughFreq, CoughIsWet }
        public Vitals vitalSign;
        public float modifierAmount;
        public float modifierTime = 5.0f;
        public Conversationalist npc;
        /// <summary>
        /// Placeholder id kept until LoadFromXml replaces it.
        /// </summary>
        public string npcid = "IDX";

        public void Apply()
        {
            if (npc == null)
            {
                Debug.LogError("VitalsModifier::Apply::No npc set? This shouldn't happen.");
                return;
            }

            // The NPC receives the whole modifier and decides how to apply the amount, time and
            // override flag.
            npc.UpdateVitals(this);
        }

        public void LoadFromXml(XmlNode node)
        {
            // The integer is cast without a range check; for example, 4 becomes HeartRate.
            vitalSign = (Vitals)Helpers.XmlHelper.CheckAndSetInt(node, "@vitalSign", true);
            modifierAmount = Helpers.XmlHelper.CheckAndSetFloat(node, "@modifierAmount", true);
            modifierTime = Helpers.XmlHelper.CheckAndSetFloat(node, "@modifierTime", true);
            overrideValues = Helpers.XmlHelper.CheckAndSetBool(node, "@override", true, false);
            npcid = Helpers.XmlHelper.CheckAndSetString(node, "@npcid", false);

            // With no id, npc stays null, so a later Apply logs an error and does nothing.
            if (npcid == "")
            {
                Debug.LogError("VitalsModifier::LoadFromXml::No npcid in <vital> tag.");
                return;
            }
            // The NPC must already be registered in allConversationalists when the XML loads, or
            // npc stays null.
            if (Conversationalist.allConversationalists.ContainsKey(npcid))
            {
                npc = Conversationalist.allConversationalists[npcid];
            }
            else
            {
                Debug.LogError("VitalsModifier::LoadFromXml::npcid [" + npcid + "] is not in the scene.");
            }
        }

        public static List<VitalsModifier> LoadFromXml(XmlNodeList nodes)
        {
            List<VitalsModifier> vitals = new List<VitalsModifier>();
            foreach (XmlNode node in nodes)
            {
                // One modifier per node, in node order; modifiers whose load failed are still
                // added, with a null npc.
                VitalsModifier vital = CreateInstance<VitalsModifier>();
                vital.LoadFromXml(node);
                vitals.Add(vital);
            }
            return vitals;
        }

        public XmlNode ToXml(Helpers.XmlHelper xmlOut)
        {
            XmlNode itemNode = xmlOut.CreateElement("vital");
            xmlOut.AddAttribute(itemNode, "npcid", npcid);
            xmlOut.AddAttribute(itemNode, "vitalSign", ((int)vitalSign).ToString());
            // "f" with the invariant culture writes two decimals with a dot, for example 1.5 as
            // "1.50".
            xmlOut.AddAttribute(itemNode, "modifierAmount", modifierAmount.ToString("f", CultureInfo.InvariantCulture));
            xmlOut.AddAttribute(itemNode, "modifierTime", modifierTime.ToString("f", CultureInfo.InvariantCulture));
            xmlOut.AddAttribute(itemNode, "override", overrideValues.ToString());
            return itemNode;
        }

        // use this to set vitals indexes in unity
        public static string[] indices =
        {
            "Editor/Actor/Vital Signs/Temperature",
            "Editor/Actor/Vital Signs/Systolic BP",
            "Editor/Actor/Vital Signs/Diastolic BP",
            "Editor/Actor/Vital Signs/Respiratory Rate",
            "Editor/Actor/Vital Signs/Heart Rate",
            "Editor/Actor/Vital Signs/SpO2",
            "Editor/Actor/Vital Signs/Height",
            "Editor/Actor/Vital Signs/Weight",
            "Editor/Actor/Vital Signs/Pain",
            "Editor/Actor/Vital Signs/Cough",
            "Editor/Actor/Vital Signs/Breathlessness",
            "Editor/Actor/Vital Signs/Delirium",
            "Editor/Actor/Vital Signs/CoughFreq",
            "Editor/Actor/Vital Signs/CoughIsWet",
        };

        public object Clone()
        {
            // The npc reference is not copied, so the clone needs its npc set before Apply can
            // reach the NPC.
            VitalsModifier newVitals = CreateInstance<VitalsModifier>();
            newVitals.npcid = this.npcid;
            newVitals.modifierAmount = this.modifierAmount;
            newVitals.modifierTime = this.modifierTime;
            newVitals.overrideValues = this.overrideValues;
            newVitals.vitalSign = this.vitalSign;
            return newVitals;
        }
    }
}
