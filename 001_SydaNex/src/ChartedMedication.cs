/*
 * Base record for one charted medication: its class name, index, medication text, ceased flag and
 * an optional visibility condition. Subclasses extend LoadFromXml, ToXml and CloneFrom by calling
 * these first and then handling their own fields.
 */
using System.Xml;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;

namespace SydaNex
{
    public class ChartedMedication : ScriptableObject
    {
        public enum ClassTypes {plain_text, regular_charted_medication, au_pbs_regular};
        /// <summary>
        /// Kept in the same order as ClassTypes, so an enum value cast to int indexes its XML class
        /// name.
        /// </summary>
        public static string[] classTypes = {"plain_text", "regular_charted_medication", "au_pbs_regular"};

        public string classType = "plain_text";

        public int index;

        public Expression dependency;

        public string medication;

        public bool ceased;

        /// <summary>
        /// With no dependency the medication is always shown; otherwise visibility follows the
        /// expression's result.
        /// </summary>
        public virtual bool IsVisible()
        {
            if(dependency == null)
            {
                return true;
            }

            return dependency.isSatisfied();
        }

        public static string ReadClass(XmlNode node)
        {
            return XmlHelper.CheckAndSetString(node, "@class", true);
        }

        public virtual void LoadFromXml(XmlNode node)
        {
            classType = ReadClass(node);

            string s = XmlHelper.CheckAndSetString(node, "dependencies", false);
            // An expression is always created, even for an empty or missing dependencies string,
            // so dependency is not null after loading.
            dependency = ScriptableObject.CreateInstance<Expression>();
            dependency.CreateExpression(s);

            medication = XmlHelper.CheckAndSetString(node, "medication", true);

            ceased = XmlHelper.CheckAndSetBool(node, "@ceased", true);
        }

        public virtual XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode global = xmlOut.CreateElement("chartedMedication");

            XmlNode tmpK;

            xmlOut.AddAttribute(global, "class", classType);
            // "F0" on an int writes it with no decimals, so 3 becomes "3".
            xmlOut.AddAttribute(global, "index", index.ToString("F0"));
            xmlOut.AddAttribute(global, "ceased", ceased.ToString());

            tmpK = xmlOut.CreateSimpleNode("medication", medication);
            global.AppendChild(tmpK);

            // Ensures a dependency element is always written, even when nothing was loaded.
            if (dependency == null)
            {
                dependency = ScriptableObject.CreateInstance<Expression>();
            }

            tmpK = dependency.ToXml(xmlOut);
            global.AppendChild(tmpK);

            return global;
        }

        public virtual void CloneFrom(ChartedMedication item)
        {
            medication = item.medication;
            index = item.index;
            classType = item.classType;
            ceased = item.ceased;
            // The expression reference is shared with the source item, not rebuilt.
            dependency = item.dependency;
        }
    }
}
