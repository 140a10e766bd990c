/*
 * Wraps one float read from an XML element together with an Expression that decides whether the
 * value is shown. LoadFromXml takes the element name, the float in its "value" child and the
 * "dependencies" string, which is parsed into a new Expression. The static overload builds one
 * instance per node, and ToXml writes the name, the value and the dependency back out.
 */
using System.Collections.Generic;
using System.Xml;
using EvleNor.Helpers;
using UnityEngine;

namespace EvleNor
{
    public class FloatEncapsulator : ScriptableObject, IDependencyEncapsulator
    {
        public string type;
        public Expression dependency;
        public float f;

        private void OnEnable()
        {
            // Every new instance starts with an empty Expression, so IsVisible has one to ask even
            // if LoadFromXml never runs.
            dependency = CreateInstance<Expression>();
        }

        public virtual void LoadFromXml(XmlNode node)
        {
            if (node != null)
            {
                type = node.Name;
                f = XmlHelper.CheckAndSetFloat(node, "value");

                var dep_str = XmlHelper.CheckAndSetString(node, "dependencies");
                // A new Expression replaces the one from OnEnable, so each load starts only from
                // the parsed string.
                dependency = CreateInstance<Expression>();
                dependency.CreateExpression(dep_str);
            }
            else
            {
                Debug.LogError("FloatEncapsulator::LoadFromXml::Tried to load a null node!?");
            }
        }

        /// <summary>
        /// A null node list logs an error and returns an empty list; an empty node list also gives
        /// an empty list, but without the error.
        /// </summary>
        public static List<FloatEncapsulator> LoadFromXml(XmlNodeList readings)
        {
            var ret = new List<FloatEncapsulator>();

            if (readings != null)
            {
                foreach (XmlNode reading in readings)
                {
                    FloatEncapsulator r = CreateInstance<FloatEncapsulator>();
                    r.LoadFromXml(reading);
                    ret.Add(r);
                }
            } else { Debug.LogError("FloatEncapsulator.LoadFromXml::No readings to be found."); }

            return ret;



        }

        public virtual XmlNode ToXml(XmlHelper xmlOut)
        {

            XmlNode doc = xmlOut.CreateElement(type);
            XmlNode value = xmlOut.CreateElement("value");

            // Written with three decimals in the invariant culture, so 2.5 becomes 2.500 with a
            // dot on any locale; any further digits are lost on a round trip.
            value.InnerText = f.ToString("f3", System.Globalization.CultureInfo.InvariantCulture);
            doc.AppendChild(value);

            

            /// set default dependency.
            if (dependency == null)
            {
                dependency = CreateInstance<Expression>();
            }

            XmlNode dep_doc = dependency.ToXml(xmlOut);
            doc.AppendChild(dep_doc);

            return doc;
        }

        public virtual bool IsVisible()
        {
            // With no dependency the value always counts as visible.
            if (dependency == null) { return true; }
            return dependency.isSatisfied();
        }
    }
}
