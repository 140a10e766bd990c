using UnityEngine;
using System;
using System.Collections.Generic;

namespace SydaNex {
    /// <summary>
    /// Loads the ATC code definitions from a CSV into static tables that are shared by all
    /// instances.
    /// </summary>
    public class ATCCode : MonoBehaviour
    {
        /// <summary>
        /// Maps each code to its definition text. A second ATCCode instance clears and reloads it.
        /// </summary>
        public static Dictionary<string, string> allATCCodes = new Dictionary<string, string>();
        public static Dictionary<string, string> generics = new Dictionary<string, string>();
        public TextAsset ATCCodeCSV;
    
        public static bool IsATCCode(string s)
        {
            if (allATCCodes.ContainsKey(s))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The static tables are empty until some ATCCode has run Awake.
        /// </summary>
        void Awake()
        {
            ReadATCCodes();
        }

        private void ReadATCCodes()
        {
            allATCCodes.Clear();
            generics.Clear();
            if (ATCCodeCSV != null)
            {
                string[] lines = ATCCodeCSV.text.Split('\n');

                foreach (string line in lines)
                {
                    //We're using regex here because the definitions have valid ats, which would cause issues when you tried to read them as CSV
                    //for example, 4C%,40%, GLUCOSE ALCOHOLIC BEVERAGE,
                    //This would cause issues when attempting to read columns because split(',), would turn it into 4 features when it is only 2. 
                    //so we use regex to use a string as a delimiter rather than just ','.
                    string pattern = "\"?\\s*,\\s*\"?";
                    string[] splitL = System.Text.RegularExpressions.Regex.Split(line, pattern);
                    if (splitL.Length > 2)
                    {
                        // Column 0 is skipped, and the code is taken from column 1 and the
                        // definition from column 2.
                        string key = (splitL[1]);
                        string value = (splitL[2]);
                        //Don't need to add the CSV Header
                        if (key != "atcd_code")
                        {
                            // A repeated code makes Add throw and stops reading the rest of the
                            // file.
                            allATCCodes.Add(key, value);
                        }

                        // The header row is not excluded here, so "atcd_code" (9 characters) also
                        // ends up in generics.
                        if (key.Length >= 7)
                        {
                            // Codes of 7 or more characters are the ones listed as generics.
                            generics.Add(key, value);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("ATCCode::ReadATCCodes::No ATC codes CSV found. Needs to be set in inspector!");
            }
        }

        public static string GetDefinition(string s)
        {
            if (IsATCCode(s))
            {
                return allATCCodes[s];
            }
            return "No ATC code found.";
        }

        /// <summary>
        /// Parses an ATC code into a more readable format for trainees.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetDescription(string s)
        {
            if (IsATCCode(s))
            {
                string one = "";
                string three = "";
                string four = "";
                string five = "";
                if (s.Length >= 1)
                {
                    one = s.Substring(0, 1);
                }
                if (s.Length >= 3)
                {
                    three = s.Substring(0, 3);
                }
                // Example: "N02BE01" gives the lines for N, N02, N02B and N02BE.
                if (s.Length >= 4)
                {
                    four = s.Substring(0, 4);
                }
                if (s.Length >= 5)
                {
                    five = s.Substring(0, 5);
                }

                string returnMe = "";
                //Only adds it if there's something in all ATC Codes.
                if (one != "" && allATCCodes.ContainsKey(one))
                {
                    returnMe += one + ":" + allATCCodes[one] + "\n";
                }
                if (three != "" && allATCCodes.ContainsKey(three))
                {
                    returnMe += three + ":" + allATCCodes[three] + "\n";
                }
                if (four != "" && allATCCodes.ContainsKey(four))
                {
                    returnMe += four + ":" + allATCCodes[four] + "\n";
                }
                if (five != "" && allATCCodes.ContainsKey(five))
                {
                    returnMe += five + ":" + allATCCodes[five] + "\n";
                }
                return returnMe;
            }
            else
            {
                return "No ATC code matches " + s;
            }
        }

    }
}
