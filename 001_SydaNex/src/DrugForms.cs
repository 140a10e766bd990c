/*
 * Holds two shared lookups. The dose units are read line by line from a CSV asset on Awake. The
 * verb for each drug form is read from a forms XML file in the product database folder.
 * LoadFromXml downloads that file when it is missing or when webserverVersion is higher than the
 * file's version, and the download calls LoadFromXml again once the file is saved. GetVerb and
 * GetNoun turn a form name into localization keys.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace SydaNex
{
    public class DrugForms : MonoBehaviour
    {
        public TextAsset unitCSV;

        protected static string folder;
        protected static string localFilename = "";
        public static int webserverVersion = 0;
        public static int version = 0;
        public static Dictionary<string, string> verbs = new Dictionary<string, string>();
        public static List<string> units = new List<string>();
        protected XmlHelper xmlDoc;

        /// <summary>
        /// Limits GetVerb to one download request while the verbs are empty. Nothing here resets
        /// it.
        /// </summary>
        protected static bool triedEmergencyDownload = false;
        protected virtual void Awake()
        {
            LoadUnits();
            global::SPDebug.Log(this, " Completed");
        }

        /// <summary>
        /// Maps a form name to its verb, then localizes the key "Instructions/Verb/" followed by
        /// that verb. While the verbs are empty, it asks for a single download and returns the
        /// placeholder.
        /// </summary>
        public static string GetVerb(string s)
        {
            if (verbs == null || verbs.Count == 0)
            {
                //emergency re-download if the verbs weren't downloaded. This may have some complications though depending on scene loading and currently loading corountines.
                if (!triedEmergencyDownload)
                {
                    PharmacyGlobals.drugForms.Download();
                    triedEmergencyDownload = true;
                    Debug.LogError("DrugForms::GetVerb::" + s + ":: The verbs was null or empty. Sending an emergency request to download the drug terms.");
                }
                return "[Take]";
            }

            string returnMe = "";
            verbs.TryGetValue(s, out returnMe);
            returnMe = SafeLocalize.Localize("Instructions/Verb/" + returnMe);
            return returnMe;
        }

        /// <summary>
        /// With form "tablet" and isPlural true, the key looked up is
        /// "Instructions/Noun/plural/tablet".
        /// </summary>
        public static string GetNoun(string s, bool isPlural = false)
        {
            string pluralOrNo = "singular/";
            if (isPlural)
            {
                pluralOrNo = "plural/";
            }

            string returnMe = SafeLocalize.Localize("Instructions/Noun/" + pluralOrNo + s);

            return returnMe;
        }

        /// <summary>
        /// Downloads the drug form definitions.
        /// </summary>
        public void Download()
        {
            GetDrugFormsRequest gdfr = PharmacyGlobals.pharmacyWebserverManager.GetDrugForms();
            // The file is saved to localFilename, which LoadFromXml sets. LoadFromXml is also the
            // callback that runs once the download completes.
            StartCoroutine(DownloadHelper.DownloadFileViaSessionedRequest(gdfr, localFilename, LoadFromXml));
            return;
        }

        /// <summary>
        /// Loads the drug instructions from the XML instruction file.
        /// </summary>
        public void LoadFromXml()
        {
            folder = ProductDatabaseManager.folder;
            localFilename = folder + "forms_definition.xml";
            //First check if the file exists.
            if (!File.Exists(localFilename))
            {
                Debug.Log("DrugForms::LoadFromXml::Attempted to load from [" + localFilename + "] but it didn't exist. Downloading now.");
                //call the download coroutine
                Download();
                return;
            }        
            //continue as usual.
            XmlHelper formsDoc = new XmlHelper();
            formsDoc.Load(localFilename);

            //Check the version of the xml file. If it's the same as or less than our version, see if we have one online.
            version = XmlHelper.CheckAndSetInt(formsDoc.SelectSingleNode("forms"), "@version");
            // The verbs are cleared only after this check, so the old entries stay in use while a
            // newer file downloads.
            if (webserverVersion > version)
            {
                Download();
                return;
            }
            //Otherwise, continue as usual.
            verbs.Clear();
            XmlNodeList drugForms = formsDoc.SelectNodes("forms/form");
            foreach (XmlNode nd in drugForms)
            {
                string name = XmlHelper.CheckAndSetString(nd, "@name");
                string verb = XmlHelper.CheckAndSetString(nd, "@verb");
                // Dictionary.Add throws on a repeated key, so each form name must appear only once
                // in the file.
                verbs.Add(name, verb);
            }
        }

        public static Dropdown CreateDrugFormsDropdown(Dropdown given)
        {
            // Options are appended without clearing first, so the caller must pass an empty
            // dropdown to avoid duplicates.
            foreach (KeyValuePair<string, string> kvp in verbs)
            {
                given.options.Add(new Dropdown.OptionData(kvp.Key));
            }
            return given;
        }

        public void LoadUnits()
        {
            units.Clear();
            if(unitCSV.text == null)
            {
                Debug.LogError("DrugForms::LoadUnits::unitCSV.text was null!?");
            }
            string[] lines = unitCSV.text.Split('\n');
            foreach (string line in lines)
            {
                // Trim strips the carriage return left by Windows line endings. A trailing newline
                // still yields an empty unit at the end of the list.
                units.Add(line.Trim());
            }
        }
    }
}
