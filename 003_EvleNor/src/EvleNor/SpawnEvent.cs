/*
 * SpawnEvent is a scenario-triggered NPC spawn keyed by npcid, read from a <spawn npcid="...">
 * element. Spawn finds the NPC in the Conversationalist registry. An NPC not yet spawned is
 * activated and runs its spawn actions, and the event is marked fired. An already-spawned NPC
 * instead has its visibility toggled; if it is currently active, it is first stood up from any bed
 * or chair it occupies. The static LoadFromXml builds one event per node, and Clone copies npcid
 * and fired.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class SpawnEvent : ScriptableObject, System.ICloneable
    {
        public string npcid;
        public bool fired;
        public void Spawn()
        {
            // Once fired, Spawn does nothing at all. This includes the visibility toggle below.
            if (fired)
            {
                return;
            }
            
            Conversationalist conversationalist = null;
            // TryGetValue leaves the variable null for an unknown id, which leads to the error log
            // below.
            Conversationalist.allConversationalists.TryGetValue(npcid, out conversationalist);

            if (conversationalist != null)
            {
                if (!conversationalist.isSpawned)
                {
                    conversationalist.gameObject.SetActive(true);
                    // fired is set only on this first-spawn path. Toggling an already-spawned NPC
                    // never sets it, so that path can run repeatedly.
                    fired = true;
                    conversationalist.DoSpawnActions();
                    Debug.Log("SpawnEvent::Spawn::Spawned " + npcid);
                }
                else
                {
                    // Only an NPC that is about to be hidden is stood up first. This check covers
                    // every bed and chair whose occupant has the same npcID.
                    if (conversationalist.isActiveAndEnabled)
                    {
                        // standUp so they can be removed by spawn action
                        foreach (InteractiveBed bed in GameObject.FindObjectsOfType<InteractiveBed>())
                        {
                            if (bed.avatar != null)
                            {
                                var avatarConvo = bed.avatar.GetComponent<Conversationalist>();

                                if (avatarConvo != null && avatarConvo.npcID == conversationalist.npcID)
                                {
                                    conversationalist.GetComponent<Sitter>().standUp();
                                }
                            }
                        }

                        foreach (InteractiveChair chair in GameObject.FindObjectsOfType<InteractiveChair>())
                        {
                            if (chair.avatar != null)
                            {
                                var avatarConvo = chair.avatar.GetComponent<Conversationalist>();

                                if (avatarConvo != null && avatarConvo.npcID == conversationalist.npcID)
                                {
                                    conversationalist.GetComponent<Sitter>().standUp();
                                }
                            }
                        }
                    }

                    // Visibility is toggled, and isSpawned then mirrors the new state. For
                    // example, an active NPC is deactivated and isSpawned becomes false. A later
                    // call then takes the first branch, reactivates the NPC, runs its spawn
                    // actions and sets fired.
                    conversationalist.gameObject.SetActive(!conversationalist.isActiveAndEnabled);
                    conversationalist.isSpawned = conversationalist.isActiveAndEnabled;

                    Debug.Log("SpawnEvent::Spawn::Changed visibility of " + npcid + " to " + conversationalist.isActiveAndEnabled);
                }
            }
            else
            {
                var msg = "SpawnEvent::Spawn::Couldn't spawn " + npcid + ".";
                Debug.LogError(msg);
            }
        }

        public void LoadFromXml(System.Xml.XmlNode node)
        {
            //   <spawnEvents>
            //        <spawn>
            //            <spawn npcid="Customer_Spawnable" />
            //        </spawn>
            //    </spawnEvents>
            if (node != null)
            {
                // The npcid attribute is read with the shared XML helper.
                npcid = EvleNor.Helpers.XmlHelper.CheckAndSetString(node, "@npcid");
            }

        }

        public static List<SpawnEvent> LoadFromXml(System.Xml.XmlNodeList nodes)
        {
            List<SpawnEvent> spawnEvents = new List<SpawnEvent>();
            foreach (System.Xml.XmlNode spawnNode in nodes)
            {
                // Each node gets its own instance from CreateInstance, with fired left false.
                SpawnEvent spawnEvent = ScriptableObject.CreateInstance<SpawnEvent>();
                spawnEvent.LoadFromXml(spawnNode);
                spawnEvents.Add(spawnEvent);
            }
            return spawnEvents;
        }
        public System.Xml.XmlNode ToXml(EvleNor.Helpers.XmlHelper xmlOut)
        {
            System.Xml.XmlNode node = xmlOut.CreateElement("spawn");
            xmlOut.AddAttribute(node, "npcid", npcid);
            return node;
        }

        public object Clone()
        {
            var newObject = ScriptableObject.CreateInstance<SpawnEvent>();
            newObject.fired = this.fired;
            // string.Clone returns the same reference, which is fine because strings cannot
            // change. Because fired is copied too, a clone of a fired event also does nothing when
            // Spawn is called.
            newObject.npcid = this.npcid.Clone() as string;
            return newObject;
        }
    }

}
