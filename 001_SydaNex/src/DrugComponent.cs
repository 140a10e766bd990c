/*
 * Holds one ingredient of a drug, its generic name, strength and unit, read from an XML node.
 */
using UnityEngine;
using SydaNex;
using System.Xml;
using SydaNex.Helpers;
using EvleNor.Helpers;

namespace SydaNex
{
    public class DrugComponent : ScriptableObject
    {
        public string generic;
        public string strength;
        public string unit;

        /// <summary>
        /// Returns this, so a new instance can be loaded and kept in one expression. A null node
        /// only logs an error and leaves the fields unchanged. The unit is read from the "units"
        /// element.
        /// </summary>
        public DrugComponent LoadFromXml(XmlNode node)
        {
            if (node != null)
            {
                this.generic = XmlHelper.CheckAndSetString(node, "generic", true);
                this.strength = XmlHelper.CheckAndSetString(node, "strength", true);
                this.unit = XmlHelper.CheckAndSetString(node, "units", true);
            } else
            {
                Debug.LogError("DrugComponent::LoadFromXml::Could not load component. Passed XmlNode was null.");
            }
            return this;
        }

    }
}
