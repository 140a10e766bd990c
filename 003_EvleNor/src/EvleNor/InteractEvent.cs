/*
 * Describes a scripted action in which one actor, either the player avatar or a Conversationalist
 * found by id, performs a named menu command on an InteractiveObject, or looks at an object. Fire
 * runs DoEvent at once or after delay through a coroutine on the scenario manager. DoEvent
 * resolves the actor and takes the first object with the given name. It asks that object for its
 * menu options, invokes the matching option with an optional target object, and reports
 * "actor.object.command" to the scenario's event notifications. LoadFromXml reads the attributes,
 * swapping the "%%npcid%%" placeholder for a supplied id, and ToXml writes them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace EvleNor {
    public class InteractEvent : ScriptableObject, ICloneable {
        public string npcid = "";
        public string interactCommand = "";
        public string objectName = "";
        /// <summary>
        /// Seconds before the event runs; 0 or less runs it immediately.
        /// </summary>
        public float delay = 0f;
        public string target = "";
        public void Fire() {
            // With no scenario manager the event is dropped, even when delay is 0.
            if (Globals.scenarioManager != null) {
                if (delay > 0)
                    Globals.scenarioManager.StartCoroutine(Helpers.DelayedActions.VoidF(delay, () => { return DoEvent(); }));
                else
                    DoEvent();
            }
        }

        /// <summary>
        /// Returns the string produced by the invoked option, or "" when the actor, object or
        /// command is not found, or for lookAt.
        /// </summary>
        protected string DoEvent() {
            GameObject g = null;
            // The id "player" maps to the player avatar instead of the Conversationalist lookup.
            if (npcid == "player")
                g = Globals.playerManager.avatar;
            else if (npcid != null && Conversationalist.allConversationalists.ContainsKey(npcid)) {
                g = Conversationalist.allConversationalists[npcid].gameObject;
            }

            if (g != null) {
                //If looking at a target
                if(interactCommand == "lookAt") {
                    // lookAt passes objectName straight to the Walker with no object lookup and
                    // sends no scenario notification.
                    g.GetComponent<Walker>().SetLookAtTarget(objectName);
                } else {

                    Debug.Log("InteractEvent::Fire Searching for gameobject " + objectName);
                    var interactiveObjects = InteractiveObject.LookupInteractiveObjectByName(objectName);
                    InteractiveObject obj = null;
                    if(interactiveObjects.Count > 0) {
                        // When several objects share the name, only the first one found is used.
                        obj = interactiveObjects[0];
                    }
            
                    if (obj != null) {
                        obj.interactingEntity = g;

                        Conversationalist npcObj = obj.GetComponent<Conversationalist>();
                        bool isNpcStart = false;
                        // isNpcStart is true only when the interactive object found is itself the
                        // Conversationalist component.
                        if (npcObj != null && npcObj == obj) {
                            isNpcStart = true;
                        }
                        Dictionary<string, Func<InteractiveObject, string>> list = obj.getMenuOptions(isNpcStart);

                        Debug.Log("InteractEvent::Fire Found " + list.Count + " menu options for " + objectName);
                        foreach (KeyValuePair<string, Func<InteractiveObject, string>> entry in list) {
                            Debug.Log("InteractEvent::Fire found " + entry.Key + " menu option for " + objectName);
                        }

                        // The command must match an option key exactly, so an unmatched command
                        // only logs.
                        if (list.ContainsKey(interactCommand)) {

                            InteractiveObject target_obj = null;
                            // An empty target means the option is invoked with null.
                            if (target != "") {
                                var targetObjects = InteractiveObject.LookupInteractiveObjectByName(target);
                                if(targetObjects.Count > 0) {
                                    target_obj = targetObjects[0];
                                }
                            }

                            Func<InteractiveObject, string> option = null;
                            obj.interactingEntity = g;
                            list.TryGetValue(interactCommand, out option);
                            var interactiveResponse = option(target_obj);
                            // Cleared after the call so the object does not keep a reference to
                            // this actor.
                            obj.interactingEntity = null;
                            Debug.Log("InteractEvent::Fire::Successfully executed " + interactCommand + " on " + objectName);

                            // The event name uses the actor's Conversationalist npcID when it has
                            // one, otherwise the stored npcid; an actor "nurse" using "sit" on
                            // "Bed" gives "nurse.Bed.sit".
                            var playerCharacter = g.GetComponent<Conversationalist>();
                            if (playerCharacter != null) {
                                Globals.scenario.NotifyEvents(playerCharacter.npcID + "." + objectName + "." + interactCommand);
                            } else {
                                Globals.scenario.NotifyEvents( this.npcid + "." + objectName + "." + interactCommand);
                            }
                            
                            return interactiveResponse;
                        } else {
                            Debug.Log("InteractEvent::Fire::" + objectName + " did not contain an option for " + interactCommand);
                        }

                    } else {
                        Debug.Log("InteractEvent::Fire::The object to interact with did not exist.");
                    }
                }
            } else {
                Debug.Log("InteractEvent::Fire::NPC " + npcid + " does not exist. Cannot perform the interaction.");
            }
            return "";
        }

        #region ScenarioXMLLoader
        public XmlNode ToXml(Helpers.XmlHelper xmlOut) {
            XmlNode xml = xmlOut.CreateElement("interact_event");
            xmlOut.AddAttribute(xml, "npcid", npcid);
            xmlOut.AddAttribute(xml, "command", interactCommand);
            xmlOut.AddAttribute(xml, "object", objectName);
            // "f3" writes three decimals with the invariant culture, so 0.5 becomes "0.500".
            xmlOut.AddAttribute(xml, "delay", delay.ToString("f3", CultureInfo.InvariantCulture));
            xmlOut.AddAttribute(xml, "target", target);

            return xml;
        }

        public void LoadFromXml(XmlNode n, string npc_id = null) {
            this.npcid = Helpers.XmlHelper.CheckAndSetString(n, "@npcid", false);
            // The placeholder is replaced only when a caller supplies npc_id; otherwise
            // "%%npcid%%" stays as the actor id and DoEvent will not find it.
            if (npc_id != null && this.npcid == "%%npcid%%")
                this.npcid = npc_id;
            this.interactCommand = Helpers.XmlHelper.CheckAndSetString(n, "@command", false);
            this.objectName = Helpers.XmlHelper.CheckAndSetString(n, "@object", false);
            this.delay = Helpers.XmlHelper.CheckAndSetFloat(n, "@delay", true);
            this.target = Helpers.XmlHelper.CheckAndSetString(n, "@target", false);

        }

        /// <summary>
        /// Builds one new instance per node, keeping the node order, with each one sharing the same
        /// npc_id substitution.
        /// </summary>
        public static List<InteractEvent> LoadFromXml(XmlNodeList list, string npc_id = null) {
            List<InteractEvent> ies = new List<InteractEvent>();

            foreach (XmlNode n in list) {
                InteractEvent ge = ScriptableObject.CreateInstance<InteractEvent>();
                ge.LoadFromXml(n, npc_id);
                ies.Add(ge);
            }

            return ies;
        }
        #endregion ScenarioXMLLoader

        /// <summary>
        /// The clone is a separate instance with the same field values, so changing it does not
        /// affect the original.
        /// </summary>
        public object Clone() {
            InteractEvent newInteractEvent = ScriptableObject.CreateInstance<InteractEvent>();
            newInteractEvent.delay = this.delay;
            newInteractEvent.npcid = this.npcid;
            newInteractEvent.target = this.target.Clone() as string;
            newInteractEvent.interactCommand = this.interactCommand.Clone() as string;
            newInteractEvent.objectName = this.objectName.Clone() as string;
            return newInteractEvent;
        }
    }
}
