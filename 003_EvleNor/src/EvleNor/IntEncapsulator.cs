/*
 * Holds an integer setting, its XML element name and an Expression that decides whether it
 * applies. It is read from an XML node with a value child and a dependencies string, and written
 * back as an element with the same name. IsVisible reports whether the dependency is satisfied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using EvleNor.Helpers;
using UnityEngine;

namespace EvleNor
{
    public class IntEncapsulator : ScriptableObject, IDependencyEncapsulator
    {
        public String type;
        public Expression dependency;
        public int i;

        /// <summary>
        /// Gives every new instance an empty Expression so dependency isn't null before loading.
        /// </summary>
        void OnEnable() {
            dependency = CreateInstance<Expression>();
        }

        /// <summary>
        /// The element name becomes type, and the "value" child is read as the integer. The
        /// dependencies string is parsed into a new Expression. A null node only logs an error and
        /// leaves the fields unchanged.
        /// </summary>
        public virtual void LoadFromXml(XmlNode node)
        {
            if (node != null)
            {
                type = node.Name;
                i = XmlHelper.CheckAndSetInt(node, "value");
                String dependencies = XmlHelper.CheckAndSetString(node, "dependencies");
                dependency = ScriptableObject.CreateInstance<Expression>();
                dependency.CreateExpression(dependencies);
            }
            else
            {
                Debug.LogError("IntEncapsulator::LoadFromXml::Tried to load a null node!?");
            }
        }

        /// <summary>
        /// Builds one instance per node in order; a null list logs an error and returns an empty
        /// list.
        /// </summary>
        public static List<IntEncapsulator> LoadFromXml(XmlNodeList readings)
        {
            List<IntEncapsulator> intEncapsulators = new List<IntEncapsulator>();
            if (readings != null)
            {
                foreach (XmlNode node in readings)
                {
                    var intEncapsulator = CreateInstance<IntEncapsulator>();
                    intEncapsulator.LoadFromXml(node);
                    intEncapsulators.Add(intEncapsulator);
                }
            }
            else
            {
                Debug.LogError("IntEncapsulator.LoadFromXml::No readings to be found.");
            }

            return intEncapsulators;
        }

        public virtual XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode n_intLayer = xmlOut.CreateElement(type);

            XmlNode n_intValue = xmlOut.CreateElement("value");
            // "f0" on an int gives plain digits with no decimals: 42 is written as "42" and -7 as
            // "-7".
            n_intValue.InnerText = i.ToString("f0", CultureInfo.InvariantCulture);
            n_intLayer.AppendChild(n_intValue);

            // An empty Expression is created when none is set, so the element always gets a
            // dependency child.
            if (dependency == null) {
                dependency = CreateInstance<Expression>();
            }

            XmlNode n_Dependency = dependency.ToXml(xmlOut);
            n_intLayer.AppendChild(n_Dependency);

            return n_intLayer;
        }

		/// <summary>
		/// True when there is no dependency; otherwise the Expression decides.
		/// </summary>
		public virtual bool IsVisible() {
            if (dependency == null) return true;
            return dependency.isSatisfied();
        }
    }
}
