/*
 * Holds one NPC's speech: an npc id, a delay and an ordered list of SpeechLine objects. It is
 * loaded from a speech XML node, written back by ToXml and deep-copied by Clone. The NPC is looked
 * up by id in Conversationalist.allConversationalists only when first needed, then cached. The
 * static LoadFromXml builds one Speech per node.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;

public class Speech : ScriptableObject, System.ICloneable
{
    public string npcid="IDX";
    public List<SpeechLine> speechLines=new List<SpeechLine>();
    protected Conversationalist npc;
    public float delay;

    public void LoadFromXml(XmlNode node, string npc_id = null)
    {
        npcid = XmlHelper.CheckAndSetString(node, "@npcid", false);  
        // An npcid given as the %%npcid%% placeholder takes the caller's id; with no caller id the
        // placeholder stays.
        if (npc_id != null && npcid == "%%npcid%%")
            npcid = npc_id;         
        delay = XmlHelper.CheckAndSetFloat(node, "@delay", true);
        // A missing id is only logged, and loading continues.
        if (npcid == "")
        {
            Debug.LogError("Speech::LoadFromXml::No npcid set in <speech> tag! "+ node);
        }
        // Clears the cached NPC so that GetNPC looks it up for the new id.
        npc=null;
        


        // Lines are appended, so loading into a Speech that already has lines keeps the old ones.
        foreach (XmlNode n in node.SelectNodes("line"))
        {
            SpeechLine newLine = ScriptableObject.CreateInstance<SpeechLine>();
            newLine.LoadFromXml(this, n);
            speechLines.Add(newLine);
        }
    }

    public static List<Speech> LoadFromXml(XmlNodeList nodes, string npc_id=null)
    {
        List<Speech> speech = new List<Speech>() { };
        foreach (XmlNode node in nodes)
        {
            Speech s = ScriptableObject.CreateInstance<Speech>();
            s.LoadFromXml(node, npc_id);

            speech.Add(s);
        }
        return speech;
    }

    public Conversationalist GetNPC()
    {
        // Once found, the NPC is cached; while it is not spawned, null is returned and the next
        // call tries again.
        if(npc == null && npcid != null && Conversationalist.allConversationalists.ContainsKey(npcid))
            npc=Conversationalist.allConversationalists[npcid];
        if (npc==null)
            Debug.Log("Speech::GetNPC::Couldn't find NPC " + npcid +", are they spawned?");
        return npc;
    }

    public XmlNode ToXml(XmlHelper xmlOut)
    {
        XmlNode n = xmlOut.CreateElement("speech");
        xmlOut.AddAttribute(n, "npcid", npcid);
        // Writes three decimals in the invariant culture, so 1.5 becomes "1.500" whatever the
        // system locale.
        xmlOut.AddAttribute(n, "delay", delay.ToString("f3", CultureInfo.InvariantCulture));

        foreach (SpeechLine line in speechLines)
        {
            n.AppendChild(line.ToXml(xmlOut));
        }

        return n;
    }

    public object Clone()
    {
        Speech s = ScriptableObject.CreateInstance<Speech>();

        s.delay = delay;
        s.npcid = npcid;
        // Each line is cloned, so the copy shares no SpeechLine objects with this one.
        s.speechLines = speechLines.ConvertAll(delegate(SpeechLine param) { return param.Clone() as SpeechLine; });

        // Cloned lines point back to the new copy.
        foreach(SpeechLine sl in s.speechLines)            
            sl.speech = s;

        return s;
    }

    public void DeleteClips()
    {
        foreach (SpeechLine sl in speechLines)
        {
            sl.DeleteClip();
        }
    }
}
