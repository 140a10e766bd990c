using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Collections.Specialized;
using EvleNor.Helpers;

namespace EvleNor
{
    /// <summary>
    /// Defines a dialog option that an NPC says. This class is ScriptableObject
    /// so that it can inherit the inspector
    /// </summary>
    public class DialogOption : ScriptableObject
    {
        public string id = "";
        public string group = "";
        public Score score;
        public int priority = 0;
        public Expression dependency;
        public bool used = false;
        public bool newOption = false;
        public string dialogClass = "";
        public Role.roles availableRoles = Role.roles.All;
        public bool seen;


        /// <summary>
        /// List of dialog option groups that have been used so far.
        /// getDialogOptions() will not return any options whose group is
        /// in this list.
        /// </summary>
        public static List<string> usedGroups = new List<string>();

        /// <summary>
        /// Stores a list of all the dialog options that have been loaded in this
        /// session.
        /// </summary>
        public static List<DialogOption> allDialogOptions = new List<DialogOption>();

        public string text = "";

        public List<Response> responses = new List<Response>();

        /// <summary>
        /// Runs when the translation request returns. Full-width question marks, commas and
        /// exclamation marks become ASCII ones followed by a space. On an error or an empty result
        /// the untranslated text is kept.
        /// </summary>
        void OnTranslationReadyText(string translated, string error)
        {
            if (error == null && !string.IsNullOrEmpty(translated))
            {
                translated = translated.Replace("？", "? ");
                translated = translated.Replace("，", ", ");
                translated = translated.Replace("！", "! ");
                text = translated;
            }
            else if (error != null)
            {
                Debug.LogError("DialogOption::OnTranslationReadyText::" + error);
            }
            // The buffer is told the request finished on every outcome, including failures.
            GoogleTranslateBuffer.RequestCompleted();
        }

        /// <summary>
        /// Returns the first response, in list order, whose dependency is satisfied. Returns null
        /// when none is satisfied or the list is empty.
        /// </summary>
        public Response SelectResponse()
        {
            foreach (Response r in responses)
            {
                if (r.dependency.isSatisfied())
                    return r;
            }
            Debug.Log("DialogOption::SelectResponse:: " + id + ": Could not find an Response that was satisfied.");
            return null;
        }

        public override string ToString()
        {
            return id + ": " + text + ".\n";
        }

        /// <summary>
        /// Loads the contents of an XML Node for a dialog option
        /// </summary>
        /// <param name="option"></param>
        public void LoadFromXml(Conversationalist npc, XmlNode option)
        {
            LoadTask dialogTask = ProgressBarHUD.AddTask("Load dialog option", npc.npcID, false, "", false);
            // Missing id, text and dependencies are not optional (false flag); group, class and
            // priority may be absent.
            this.id = XmlHelper.CheckAndSetString(option, "@id", false);
            this.group = XmlHelper.CheckAndSetString(option, "@group", true);
            this.dialogClass = XmlHelper.CheckAndSetString(option, "class", true);
            this.text = XmlHelper.CheckAndSetString(option, "text", false);
            this.score = ScriptableObject.CreateInstance<Score>();
            this.score.LoadFromXml(option.SelectSingleNode("score"));

            // An empty dependency string gives an expression that is satisfied from the start.
            string dependencyStr = XmlHelper.CheckAndSetString(option, "dependencies", false);
            this.dependency = ScriptableObject.CreateInstance<Expression>();
            this.dependency.CreateExpression(dependencyStr);

            this.priority = XmlHelper.CheckAndSetInt(option, "priority", true);

            XmlNodeList roles = XmlHelper.CheckAndSetChildren(option, "roles");
            // Roles start at None and gain one flag per child element name, so an option with no
            // roles children stays at None.
            availableRoles = Role.roles.None;
            foreach (XmlNode role in roles)
            {
                Role.roles nextRole = Role.FromString(role.Name);
                if (!FlagsHelper.IsSet(availableRoles, nextRole))
                    FlagsHelper.Set(ref availableRoles, nextRole);
            }

            this.responses = Response.LoadFromXml(npc, option.SelectNodes("response"));


            // Each class is recorded once per NPC and once per scenario; repeats are skipped.
            if (!npc.allDialogClasses.Contains(dialogClass))
            {
                // Stores a list of all the allowed dialog classes that are able to be included
                // in the data collection process for helping associate classes with word counts
                npc.allDialogClasses.Add(dialogClass);
            }

            if (!Globals.scenario.allDialogClasses.Contains(dialogClass))
            {
                // Stores a list of all the allowed dialog classes that are able to be included
                // in the data collection process for helping associate classes with word counts
                Globals.scenario.allDialogClasses.Add(dialogClass);
            }

            // Translation is asynchronous, so text holds the source string until
            // OnTranslationReadyText replaces it.
            if (Globals.scenario.requiresTranslation)
            {
                Globals.scenario.StartCoroutine(GoogleTranslateBuffer.MakeRequest(text, OnTranslationReadyText));

            }

            // Every loaded option is appended here, including ones later rejected as duplicate
            // ids.
            allDialogOptions.Add(this);
            ProgressBarHUD.CompleteTask(dialogTask);
        }




        /// <summary>
        /// Loads the contents of an XML NodeList into an ordered dictionary of created
        /// DialogOptions
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public static OrderedDictionary LoadFromXml(Conversationalist npc, XmlNodeList options)
        {
            OrderedDictionary returnedDialogOptions = new OrderedDictionary();

            // The used groups are cleared each time any NPC's option list is loaded.
            DialogOption.usedGroups.Clear();

            foreach (XmlNode option in options)
            {
                DialogOption dialogOption = ScriptableObject.CreateInstance<DialogOption>();
                dialogOption.LoadFromXml(npc, option);

                // The first option with a given id wins; later ones are only logged.
                if (!returnedDialogOptions.Contains(dialogOption.id))
                {
                    returnedDialogOptions.Add(dialogOption.id, dialogOption);
                }
                else
                {
                    Debug.LogError("Conversationalist::LoadDialogOptions:: There is already a dialog option with id " + npc.id + "." + dialogOption.id);
                }
            }

            return returnedDialogOptions;
        }


        /// <summary>
        /// Roles are written as one empty child element per set flag, in a fixed order, matching
        /// the element names read back by Role.FromString.
        /// </summary>
        public XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode dialogOption = xmlOut.CreateElement("option");
            xmlOut.AddAttribute(dialogOption, "id", this.id);
            xmlOut.AddAttribute(dialogOption, "group", this.group);

            XmlNode dclass = xmlOut.CreateSimpleNode("class", this.dialogClass);
            dialogOption.AppendChild(dclass);

            XmlNode dpriority = xmlOut.CreateSimpleNode("priority", this.priority.ToString());
            dialogOption.AppendChild(dpriority);

            XmlNode roles = xmlOut.CreateElement("roles");
            
            if(FlagsHelper.IsSet(availableRoles, Role.roles.Pharmacist))
                roles.AppendChild(xmlOut.CreateElement("pharmacist"));

            if (FlagsHelper.IsSet(availableRoles, Role.roles.MedRep))
                roles.AppendChild(xmlOut.CreateElement("medrep"));

            if (FlagsHelper.IsSet(availableRoles, Role.roles.Doctor))
                roles.AppendChild(xmlOut.CreateElement("doctor"));

            if (FlagsHelper.IsSet(availableRoles, Role.roles.Nurse))
                roles.AppendChild(xmlOut.CreateElement("nurse"));

            if (FlagsHelper.IsSet(availableRoles, Role.roles.Patient))
                roles.AppendChild(xmlOut.CreateElement("patient"));

            if (FlagsHelper.IsSet(availableRoles, Role.roles.Spectator))
                roles.AppendChild(xmlOut.CreateElement("spectator"));

            if (FlagsHelper.IsSet(availableRoles, Role.roles.None))
                roles.AppendChild(xmlOut.CreateElement("none"));

            dialogOption.AppendChild(roles);

            XmlNode dependency = this.dependency.ToXml(xmlOut);
            dialogOption.AppendChild(dependency);

            XmlNode text = xmlOut.CreateSimpleNode("text", this.text);
            dialogOption.AppendChild(text);

            XmlNode score = this.score.ToXml(xmlOut);
            dialogOption.AppendChild(score);

            foreach (Response response in responses)
            {
                XmlNode r = response.ToXml(xmlOut);
                dialogOption.AppendChild(r);
            }

            return dialogOption;
        }


    }
}
