using System;
using System.Xml;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;

namespace SydaNex
{
    /// <summary>
    /// 
    /// SydaNex - LaboratoryResult
    /// 
    /// A model for a patient's lab result. Used in history taking.
    /// 
    /// Stores time information, result and result normal range information.
    /// 
    /// </summary>
    public class LaboratoryResult : ScriptableObject
    {
        public string id;
        public string date = "";
        public int daysSinceTest;
        public string test = "";
        public float result;
        public string unit = "";
        public string normalRange = "";
        /// <summary>
        /// The defaults mean no limit, so a result is never out of range until a range is parsed.
        /// </summary>
        public float bottomNormalRange = float.MinValue;
        public float topNormalRange = float.MaxValue;
        /// <summary>
        /// Shared across every instance, so generated ids count up for the whole session.
        /// </summary>
        private static int idCounter = 0;
        /// <summary>
        /// Populates the state of this LaboratoryResult from the Xml Node.
        /// </summary>
        /// <param name="node"></param>
        public void LoadFromXml(XmlNode node)
        {
            test = XmlHelper.CheckAndSetString(node, "@test", true);
            SetDaysSinceTest(XmlHelper.CheckAndSetInt(node, "@daysSinceTest", true));
            result = XmlHelper.CheckAndSetFloat(node, "@result", true);
            unit = XmlHelper.CheckAndSetString(node, "@unit", true);
            SetNormalRange(XmlHelper.CheckAndSetString(node, "@normalRange", true));
            id = XmlHelper.CheckAndSetString(node, "@id", false);
            // Results without an id get sequential numbers; these are not checked against ids
            // given in the XML.
            if (id == "")
            {
                id = idCounter.ToString();
                idCounter++;
            }
            
        }

        /// <summary>
        /// Converts this LaboratoryResult to an Xml node, adds it to the passed XmlHelper and returns the Xml node.
        /// </summary>
        /// <param name="xmlOut">The XmlHelper to add the node too. Necessary for construction of the node regardless.</param>
        /// <returns>The node containing all of this LaboratoryResult's data as an Xml model.</returns>
		public XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode n = xmlOut.CreateElement("labResult");
            xmlOut.AddAttribute(n, "id", id);
            xmlOut.AddAttribute(n, "test", test);
            xmlOut.AddAttribute(n, "daysSinceTest", daysSinceTest.ToString());
            // Invariant culture keeps a period decimal separator, so "3.500" reads back the same
            // anywhere.
            xmlOut.AddAttribute(n, "result", result.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)); // make sure they have period as decimal separator not comma
            xmlOut.AddAttribute(n, "unit", unit);
            xmlOut.AddAttribute(n, "normalRange", normalRange);

            return n;
        }

        /// <summary>
        /// Sets the date on which the test was conducted, relative to today's date.
        /// </summary>
        /// <param name="i">The number of days ago the test was conducted.</param>
        public void SetDaysSinceTest(int i)
        {
            daysSinceTest = i;
            // Only the "us" region uses month-first dates; all others use day-first, both with
            // two-digit years.
            if (Globals.scenario.scenarioManifestItem.region == "us")
            {
                date = DateTime.Today.AddDays(-daysSinceTest).ToString("MM/dd/yy");
            }
            else
            {
                date = DateTime.Today.AddDays(-daysSinceTest).ToString("dd/MM/yy");
            }
        }

        /// <summary>
        /// Sets the normal range for this test.
        /// </summary>
        /// <param name="s">A string value of form X-Y where X and Y are both values that can be parsed into floats. X should be lower than normal, Y should be higher than normal.</param>
        public void SetNormalRange(string s)
        {
            normalRange = s;
            // Splitting on '-' means a negative bound such as "-1-5" gives an empty first part,
            // which does not parse, so that bound keeps its previous value.
            string[] subs = s.Split('-');
            if (subs.Length < 2)
            {
                // no range given: every value counts as normal
                bottomNormalRange = float.MinValue;
                topNormalRange = float.MaxValue;
            }
            else
            {
                string bottom = subs[0];
                string top = subs[1];
                float fbottom;
                // An unparseable bound is left as before, the open default on a first load.
                if (float.TryParse(bottom, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out fbottom))
                {
                    bottomNormalRange = fbottom;
                }

                float ftop;
                if (float.TryParse(top, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out ftop))
                {
                    topNormalRange = ftop;
                }
            }
        }

        /// <summary>
        /// Useful test -- determines whether this test's value is higher or lower than the reference normal range.
        /// </summary>
        /// <returns>True if the test is outside normal range.</returns>
        public bool isOutsideNormalRange()
        {
            // The bounds themselves count as normal; only values strictly beyond them are flagged.
            if(result > topNormalRange || result < bottomNormalRange)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    } // LaboratoryResult
} // namespace
