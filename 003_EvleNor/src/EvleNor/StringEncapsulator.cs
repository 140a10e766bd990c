using System;
using System.Xml;

using UnityEngine;
using EvleNor.Helpers;

namespace EvleNor
{
	/// <summary>
	/// String encapsulates a string, no biggie. But they are scriptable objects now and support the IDependencyEncapsulator Interface
	/// which means they all can go into lists, be turned into XML, and have a showdependency value on them.
	/// </summary>
	public class StringEncapsulator : ScriptableObject, IDependencyEncapsulator {
		public string s = "";
		public string type;		// XML element type, in case fleshed out of base class
		public Expression dependency = null;

		void OnEnable()
		{
			// Starts with an empty expression so IsVisible has something to evaluate before any
			// XML is loaded.
			dependency = ScriptableObject.CreateInstance<Expression>();
		}
		
		public virtual void LoadFromXml(XmlNode node)
		{
			type = node.Name;
			// normal attribute case
			string sValue = XmlHelper.CheckAndSetString(node, "value", false);
			// element innerText case:
			if (string.IsNullOrEmpty(sValue))
				s = node.InnerText;
			else
				s = sValue;
			string dep = XmlHelper.CheckAndSetString(node, "dependencies", false);
			
			dependency = ScriptableObject.CreateInstance<Expression>();
			dependency.CreateExpression(dep);
		}
		
		public virtual XmlNode ToXml(XmlHelper xmlOut)
		{
			// Create a new node with the correct tag
			XmlNode OutElement = (XmlNode)xmlOut.CreateElement(type);
			// Always written as a "value" child element. LoadFromXml falls back to inner text,
			// which includes this child's text.
			XmlNode valueNode = xmlOut.CreateElement("value");
			valueNode.InnerText = s;
			OutElement.AppendChild(valueNode);

			if (dependency == null)
				dependency = ScriptableObject.CreateInstance<Expression>();
			XmlNode depNode = dependency.ToXml(xmlOut);
			OutElement.AppendChild(depNode);

			return OutElement;
		}

		public virtual bool IsVisible()
		{
			if (dependency == null)
				return true;
			return dependency.isSatisfied();
		}
	}
}
