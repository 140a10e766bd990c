/*
 * Holds the descriptive fields of one session together with the metadata of its scenarios, filled
 * through the constructor or key by key through SetValue. Its static comparison methods fit the
 * Comparison delegate used by List.Sort, and the flag comparisons break ties by name. ToString
 * renders most of the fields on one line.
 */
using System;
using System.Collections.Generic;

namespace SydaNex
{
    public class SessionMetadata
    {
        public string filename;
        public string name;
        public string description;
        /// <summary>
        /// Set by the constructor or SetValue separately from scenarioMetadata, so nothing here
        /// keeps it equal to that list's Count.
        /// </summary>
        public int numScenarios;
        public bool containsPrescriptionScenarios;
        public DateTime timeModified;
        public bool randomOrder;
        public bool randomTiming;
        /// <summary>
        /// Neither constructor nor SetValue sets it, so it stays false unless assigned directly.
        /// </summary>
        public bool missingFiles;

        /// <summary>
        /// Starts as an empty list, so it is never null on a new instance; entries are only added
        /// through direct access.
        /// </summary>
        public List<ScenarioMetadata> scenarioMetadata = new List<ScenarioMetadata>();

        public bool isSelected = false;

        /// <summary>
        /// -1 by default; nothing in this class assigns it.
        /// </summary>
        public int sessionID = -1;

        public SessionMetadata() { }

        public SessionMetadata(
            string filename,
            string name,
            string description,
            int numScenarios,
            bool containsPrescriptionScenarios,
            bool randomOrder,
            bool randomTiming,
            DateTime timeModified)
        {
            this.filename = filename;
            this.name = name;
            this.description = description;
            this.numScenarios = numScenarios;
            this.containsPrescriptionScenarios = containsPrescriptionScenarios;
            this.randomOrder = randomOrder;
            this.randomTiming = randomTiming;
            this.timeModified = timeModified;
        }

        public static int CompareSessionsByPrescription(
            SessionMetadata a,
            SessionMetadata b)
        {
            // false sorts before true, so sessions without prescription scenarios come first, and
            // equal flags are ordered by name.
            if (a.containsPrescriptionScenarios.CompareTo(b.containsPrescriptionScenarios) == 0)
                return a.name.CompareTo(b.name);
            return a.containsPrescriptionScenarios.CompareTo(b.containsPrescriptionScenarios);
        }

        public static int CompareSessionsByName(
            SessionMetadata a,
            SessionMetadata b)
        {
            return a.name.CompareTo(b.name);
        }

        public static int CompareSessionsByNumScenarios(
            SessionMetadata a,
            SessionMetadata b)
        {
            // Sessions with the same count get no further ordering, and List.Sort is unstable, so
            // their relative order may change between sorts.
            return a.numScenarios.CompareTo(b.numScenarios);
        }

        public static int CompareSessionsByTimeModified(
            SessionMetadata a,
            SessionMetadata b)
        {
            // Earlier times sort first.
            return a.timeModified.CompareTo(b.timeModified);
        }

        public static int CompareSessionsByRandomOrder(
            SessionMetadata a,
            SessionMetadata b)
        {
            // Same pattern as the prescription comparison: false sorts first, and ties are ordered
            // by name.
            if (a.randomOrder.CompareTo(b.randomOrder) == 0)
                return a.name.CompareTo(b.name);
            return a.randomOrder.CompareTo(b.randomOrder);
        }

        public static int CompareSessionsByRandomTiming(
            SessionMetadata a,
            SessionMetadata b)
        {   
            if (a.randomTiming.CompareTo(b.randomTiming) == 0)
                return a.name.CompareTo(b.name);
            return a.randomTiming.CompareTo(b.randomTiming);
        }

        public int GetSessionID()
        {
            return sessionID;
        }

        public void SetValue(string name, string val)
        {
            // Keys match regardless of case, and unknown keys, including missingFiles, are
            // ignored.
            switch (name.ToLower())
            {
                case "filename":
                    this.filename = val;
                    break;
                case "name":
                    this.name = val;
                    break;
                case "description":
                    this.description = val;
                    break;
                case "numscenarios":
                    // Int32.Parse throws on empty, non-numeric or out-of-range text, for example
                    // "3.5" or "3000000000".
                    this.numScenarios = Int32.Parse(val);
                    break;
                case "containsprescriptionscenarios":
                    // All three flag cases share this rule: "true" or "false" in any case, or "1"
                    // or "0"; any other text, such as "yes", keeps the current value.
                    if (val.ToLower().Equals("false") || val.Equals("0"))
                    {
                        this.containsPrescriptionScenarios = false;
                    }
                    else if (val.ToLower().Equals("true") || val.Equals("1"))
                    {
                        this.containsPrescriptionScenarios = true;
                    }

                    break;
                case "randomorder":
                    if (val.ToLower().Equals("false") || val.Equals("0"))
                    {
                        this.randomOrder = false;
                    }
                    else if (val.ToLower().Equals("true") || val.Equals("1"))
                    {
                        this.randomOrder = true;
                    }

                    break;
                case "randomtiming":
                    if (val.ToLower().Equals("false") || val.Equals("0"))
                    {
                        this.randomTiming = false;
                    }
                    else if (val.ToLower().Equals("true") || val.Equals("1"))
                    {
                        this.randomTiming = true;
                    }

                    break;
                case "timemodified":
                    // Parses with the current culture and throws FormatException on text it cannot
                    // read.
                    this.timeModified = DateTime.Parse(val);
                    break;
            }
        }

        public override string ToString()
        {
            // Leaves out missingFiles and the scenario list; string concatenation shows a null
            // field as empty text.
            return "filename: " + filename + "; name: " + name + "; description: " + description + "; numScenarios: " +
                numScenarios + "; containsPrescriptionScenarios: " + containsPrescriptionScenarios + "; timeModified: " +
                timeModified + "; randomOrder: " + randomOrder + "; randomTiming: " + randomTiming + "; sessionID: " + 
                sessionID + "; isSelected: " + isSelected;
        }


    }


}
