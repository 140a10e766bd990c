/*
 * Holds the descriptive fields of one scenario, filled either through the constructor or key by
 * key through SetValue. Its static comparison methods fit the Comparison delegate used by
 * List.Sort to order scenario lists.
 */
using System;

namespace SydaNex
{
    public class ScenarioMetadata
    {
        public string filename;
        public string name;
        public string description;
        public string difficulty;
        public DateTime timeModified;
        public bool isPrescription;
        public string hash;

        public bool isSelected = false;

        /// <summary>
        /// Stays -1 unless assigned directly; neither constructor nor SetValue sets it.
        /// </summary>
        public int scenarioID = -1;

        public ScenarioMetadata() { }

        public ScenarioMetadata(
            string filename,
            string name,
            string description,
            string difficulty,
            bool isPrescription,
            DateTime timeModified)
        {
            this.filename = filename;
            this.name = name;
            this.description = description;
            this.difficulty = difficulty;
            this.isPrescription = isPrescription;
            this.timeModified = timeModified;
        }

        public static int CompareScenariosByDifficulty(
            ScenarioMetadata a,
            ScenarioMetadata b)
        {
            // Difficulty is compared as text rather than as a number, so "hard" sorts before
            // "medium", and ties fall back to name; a null difficulty or name on the first
            // argument throws.
            if (a.difficulty.CompareTo(b.difficulty) == 0)
                return a.name.CompareTo(b.name);
            return a.difficulty.CompareTo(b.difficulty);
        }

        public static int CompareScenariosByPrescription(
            ScenarioMetadata a,
            ScenarioMetadata b)
        {
            // bool.CompareTo puts false before true, so non-prescription scenarios come first,
            // with each group ordered by name.
            if (a.isPrescription.CompareTo(b.isPrescription) == 0)
                return a.name.CompareTo(b.name);
            return a.isPrescription.CompareTo(b.isPrescription);
        }

        public static int CompareScenariosByName(
            ScenarioMetadata a,
            ScenarioMetadata b)
        {
            return a.name.CompareTo(b.name);
        }

        public static int CompareScenariosByTimeModified(
            ScenarioMetadata a,
            ScenarioMetadata b)
        {
            return a.timeModified.CompareTo(b.timeModified);
        }

        public int GetScenarioID()
        {
            return scenarioID;
        }

        public void SetValue(string name, string val)
        {
            // Keys match regardless of case, and unknown keys are ignored; hash, isSelected and
            // scenarioID cannot be set here.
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
                case "isprescription":
                    // Only "true" or "false" in any case, or "1" or "0", are accepted; any other
                    // text leaves the flag unchanged.
                    if (val.ToLower().Equals("false") || val.Equals("0"))
                    {
                        this.isPrescription = false;
                    }
                    else if (val.ToLower().Equals("true") || val.Equals("1"))
                    {
                        this.isPrescription = true;
                    }

                    break;
                case "timemodified":
                    // Parses with the current culture and throws FormatException on text it cannot
                    // read.
                    this.timeModified = DateTime.Parse(val);
                    break;
                case "difficulty":
                    this.difficulty = val;
                    break;
            }
        }

    }
}
