/*
 * Stores one past dispensing of a drug and reads or writes it as XML. The dispensing date itself
 * is never stored. The XML keeps only the number of days since dispensing, and LoadFromXml turns
 * that back into a date counted from today. A record therefore always reads as that many days old,
 * whenever it is loaded.
 */
using System;
using UnityEngine;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using EvleNor;
using EvleNor.Helpers;

namespace SydaNex.Helpers
{
    public class DispensingHistoryItem : ScriptableObject
    {
        public string date = ""; // DD/MM/YY format
        public int daysSinceDispensed;
        public string drugName = ""; // brand or generic name of drug dispensed + strength and form

        public int quantity;
        public int repeats;
        public int dispensed;
        public string pharmacist = ""; // initials of pharmacist
        public string instructions = "";

        public void LoadFromXml(XmlNode node)
        {
            this.daysSinceDispensed = XmlHelper.CheckAndSetInt(node, "days_since_dispensed");
            // For example, days_since_dispensed 7 gives the date seven days before today, as
            // day/month/two-digit year.
            this.date = DateTime.Today.AddDays(-this.daysSinceDispensed).ToString("dd/MM/yy");
            this.drugName = XmlHelper.CheckAndSetString(node, "drug_name");

            this.quantity = XmlHelper.CheckAndSetInt(node, "quantity");
            this.repeats = XmlHelper.CheckAndSetInt(node, "repeats");
            this.dispensed = XmlHelper.CheckAndSetInt(node, "dispensed");
            this.pharmacist = XmlHelper.CheckAndSetString(node, "pharmacist_initials");
            this.instructions = XmlHelper.CheckAndSetString(node, "instructions");
        }

        public XmlNode ToXml(XmlHelper xmlOut)
        {
            // date is left out because LoadFromXml rebuilds it from days_since_dispensed.
            XmlElement el = xmlOut.CreateElement("dispensing_history");
            // Integers are written with format f0 and the invariant culture, which gives plain
            // digits with no separators; for example, 1200 becomes "1200".
            el.AppendChild(xmlOut.CreateSimpleNode("days_since_dispensed", this.daysSinceDispensed.ToString("f0", CultureInfo.InvariantCulture)));
            el.AppendChild(xmlOut.CreateSimpleNode("drug_name", this.drugName));

            el.AppendChild(xmlOut.CreateSimpleNode("quantity", this.quantity.ToString("f0", CultureInfo.InvariantCulture)));
            el.AppendChild(xmlOut.CreateSimpleNode("repeats", this.repeats.ToString("f0", CultureInfo.InvariantCulture)));
            el.AppendChild(xmlOut.CreateSimpleNode("dispensed", this.dispensed.ToString("f0", CultureInfo.InvariantCulture)));
            el.AppendChild(xmlOut.CreateSimpleNode("instructions", this.instructions.ToString()));
            el.AppendChild(xmlOut.CreateSimpleNode("pharmacist_initials", this.pharmacist));
            return el;
        }
    }
}
