/*
 * Holds one scenario interaction trigger read from an XML node: the NPC id, the command, the scene
 * object, an optional target, and an ordered list of candidate Responses. LoadFromXml fills these
 * fields, finds the named object in the scene to get simplifiedName, then loads the child response
 * nodes. ToString turns the fields into the lookup key, so the key is only complete after loading.
 * The static loaders build either a dictionary keyed by that string or a plain list, and
 * SelectResponse later picks a response from the list. ToXml writes the same attributes back out.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// Scriptable object (not GameObjects) that is updated by SimulationScriptables
    /// </summary>
    public class InteractResponse : ScriptableObject
    {
        /// <summary>
        /// When non-empty, this string is used unchanged as the key, replacing the generated
        /// npcid.object.command form.
        /// </summary>
        public string explicitCommand = null;
        public string npcid;
        public string objectName;
        public string simplifiedName;
        public string target = "";
        /// <summary>
        /// Stays null when LoadFromXml finds no matching object in the scene.
        /// </summary>
        public InteractiveObject interactiveObject = null;
        public string command = null;
        public List<Response> responses = new List<Response>();

        public Response SelectResponse()
        {
            Debug.Log("Finding a response");
            // The list order sets the priority: the first candidate whose dependency is satisfied
            // wins, and later ones are not checked.
            foreach (Response candidate in responses)
            {
                if (candidate.dependency.isSatisfied() == true)
                {
                    return candidate;
                }
            }
            // An empty list also ends here, so callers get null and must handle it.
            Debug.LogError("InteractResponse::SelectResponse::Couldn't find a response that was satisfied for " + this);
            return null;
        }

        /// <summary>
        /// Casts the response function to a string
        /// </summary>
        public override string ToString()
        {
            if (explicitCommand != null && explicitCommand != "")
            {
                return explicitCommand;
            }

            // An empty target adds nothing, so the key has three parts. For example, npcid
            // "Nurse1", simplifiedName "Portrait", command "Examine" and target "Bed" give
            // "nurse1.portrait.examine.bed"; without the target the key is
            // "nurse1.portrait.examine".
            string target_str = "";
            if (target != "")
            {
                target_str = "." + target;
            }

            return (npcid + "." + simplifiedName + "." + command + target_str).ToLower();
        }

        /// <summary>
        /// Writes the response function to xml to save in scenario
        /// </summary>
        /// <param name="xmlOut">XML helper to append XML node elements to</param>
        public XmlNode ToXml(Helpers.XmlHelper xmlOut)
        {
            XmlNode node = xmlOut.CreateElement("interact_response");
            xmlOut.AddAttribute(node, "npcid", npcid);
            xmlOut.AddAttribute(node, "command", command);
            xmlOut.AddAttribute(node, "object", objectName);
            xmlOut.AddAttribute(node, "explicit", explicitCommand);
            xmlOut.AddAttribute(node, "target", target);
            foreach (Response r in responses)
            {
                node.AppendChild(r.ToXml(xmlOut));
            }
            return node;
        }

        /// <summary>
        /// Loads xml node into response function objects
        /// </summary>
        /// <param name="node">XML node to retrieve all possible response functions with attributes</param>
        /// <param name="npc_id">NPC ID</param>
        public void LoadFromXml(XmlNode node, string npc_id = null)
        {
            if (node != null)
            {
                explicitCommand = Helpers.XmlHelper.CheckAndSetString(node, "@explicit", true);

                npcid = Helpers.XmlHelper.CheckAndSetString(node, "@npcid", false);
                // The "%%npcid%%" placeholder lets one template serve many NPCs. It is replaced
                // only when the caller passes an npc id, which the dictionary loader does not do.
                if (npc_id != null && npcid == "%%npcid%%")
                {
                    npcid = npc_id;
                }

                command = Helpers.XmlHelper.CheckAndSetString(node, "@command", false);
                objectName = Helpers.XmlHelper.CheckAndSetString(node, "@object", false);
                target = Helpers.XmlHelper.CheckAndSetString(node, "@target", false);

                // First tries a GameObject with a matching name. Otherwise it scans every
                // InteractiveObject for a matching objectName, and because the loop does not stop,
                // the last match wins.
                GameObject io_go = GameObject.Find(objectName);
                if (io_go != null)
                {
                    InteractiveObject io = io_go.GetComponent<InteractiveObject>();
                    if (io != null)
                    {
                        interactiveObject = io;
                        simplifiedName = interactiveObject.objectName;   // to remove language disambiguation ("Portrait of someone" to "Portrait"
                    }
                    else
                    {
                        Debug.Log("InteractResponse::LoadFromXml::Couldn't find an InteractiveObject script on the GameObject " + objectName);
                    }
                }
                else
                {
                    InteractiveObject[] io_arr = GameObject.FindObjectsOfType<InteractiveObject>();
                    foreach (InteractiveObject io in io_arr)
                    {
                        if (io.objectName.Equals(objectName))
                        {
                            interactiveObject = io;
                            simplifiedName = io.objectName;
                        }
                    }
                }

                if (interactiveObject == null && explicitCommand == "")
                {
                    Debug.LogError("InteractResponse::LoadFromXml::Couldn't find a GameObject called " + objectName + " in the scene.");
                }

                XmlNodeList response_nodes = node.SelectNodes("response");
                // The same npc id is passed down so nested responses get the same placeholder
                // substitution.
                responses = Response.LoadFromXml(null, response_nodes, npc_id);

                Debug.Log("InteractResponse::LoadFromXml::Loaded InteractResponse " + this.ToString());
            }
        }

        public static Dictionary<string, InteractResponse> LoadFromXml(XmlNodeList nodes)
        {
            Dictionary<string, InteractResponse> responses = new Dictionary<string, InteractResponse>();

            foreach (XmlNode subnode in nodes)
            {
                // ScriptableObjects are created through CreateInstance rather than a constructor.
                InteractResponse opt = InteractResponse.CreateInstance<InteractResponse>();
                opt.LoadFromXml(subnode);
                // The ToString key decides duplicates. The first instance with a given key is
                // kept; a later one is only reported through the menu error message and is not
                // stored.
                if (!responses.ContainsKey(opt.ToString()))
                {
                    responses.Add(opt.ToString(), opt);
                }
                else
                {
                    Menu.DisplayErrorMessage("ErrorMessage/Duplicate interact event key " + opt, "Error");
                }
            }

            Debug.Log("InteractResponse::LoadFromXml::Loaded " + responses.Count.ToString() + " InteractResponses");

            return responses;
        }

        public static List<InteractResponse> LoadFromXmlList(XmlNodeList nodes, string npc_id = null)
        {
            List<InteractResponse> responses = new List<InteractResponse>();

            foreach (XmlNode subnode in nodes)
            {
                InteractResponse opt = InteractResponse.CreateInstance<InteractResponse>();
                // Unlike the dictionary loader, this one makes no duplicate check and forwards the
                // npc id, so every node gives one entry in document order.
                opt.LoadFromXml(subnode, npc_id);
                responses.Add(opt);
            }

            Debug.Log("InteractResponse::LoadFromXmlList::Loaded " + responses.Count.ToString() + " InteractResponses");

            return responses;
        }
    }
}
