using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using EvleNor.Helpers;
using System.Linq;

namespace EvleNor
{
  //Class containing a blood pressure reading
  public class BPEncapsulator : ScriptableObject, IDependencyEncapsulator
  {
    //The type of reading this is (i.e., as in: evlenor.xml - DesiredBP, OxygenResults BP, ObservedBP, NextReading)
    public string type;
    //The blood pressure readings
    public int systolic = 110;
    /// <summary>
    /// Defaults stand only until LoadFromXml overwrites both values from the node.
    /// </summary>
    public int diastolic = 70;
    //Optional: dependency for showing this reading
    public Expression dependency;

    private void OnEnable()
    {
      // Every instance starts with an expression, so IsVisible and ToXml have a dependency to work
      // with before any load.
      dependency = ScriptableObject.CreateInstance<Expression>();
    }

    /// <summary>
    /// Load this object from xml.
    /// </summary>
    virtual public void LoadFromXml(XmlNode node)
    {
      if (node != null)
      {
        // The element name itself becomes the reading type, and ToXml writes it back as the
        // element name.
        type = node.Name;

        systolic = XmlHelper.CheckAndSetInt(node, "systolic");
        diastolic = XmlHelper.CheckAndSetInt(node, "diastolic");

        string doQs = XmlHelper.CheckAndSetString(node, "dependencies");
        // A fresh expression replaces the one made in OnEnable, so a reload never keeps an older
        // dependency.
        dependency = ScriptableObject.CreateInstance<Expression>();
        dependency.CreateExpression(doQs);
      }
      else
      {
        // On a null node the object keeps its previous values; nothing is thrown.
        Debug.LogError("BPEncapsulator::LoadFromXml::Tried to load a null node!?");
      }
    }

    /// <summary>
    /// Load blood pressure readings from xml.
    /// </summary>
    /// <param name="readings">An XmlNodeList containing a bunch of blood pressure readings.</param>
    /// <returns>A list of blood pressure readings.</returns>
    static public List<BPEncapsulator> LoadFromXml(XmlNodeList readings)
    {
      List<BPEncapsulator> answer = new List<BPEncapsulator>();

      if (readings == null)
      {
        Debug.LogError("BPEncapsulator.LoadFromXml::No readings to be found.");
      }
      else
      {
        foreach (XmlNode reading in readings)
        {
          BPEncapsulator bpEncap = ScriptableObject.CreateInstance<BPEncapsulator>();
          bpEncap.LoadFromXml(reading);

          answer.Add(bpEncap);
        }
      }

      return answer;
    }

    /// <summary>
    /// Serialize this BPEncapsulator to xml.
    /// </summary>
    /// <param name="xmlOut">The XmlHelper object we are serializing this information to. We need it to create new nodes.</param>
    /// <returns>A new xml node containing our information.</returns>
    virtual public XmlNode ToXml(XmlHelper xmlOut)
    {
      XmlNode readingNode = xmlOut.CreateElement(type);

      XmlNode systolicNode = xmlOut.CreateElement("systolic");
      // Invariant culture with "f0" keeps the integers free of locale formatting, so 110 is
      // written as "110".
      systolicNode.InnerText = systolic.ToString("f0", CultureInfo.InvariantCulture);
      XmlNode diastolicNode = xmlOut.CreateElement("diastolic");
      diastolicNode.InnerText = diastolic.ToString("f0", CultureInfo.InvariantCulture);

      readingNode.AppendChild(systolicNode);
      readingNode.AppendChild(diastolicNode);

      // Guards against a dependency cleared after OnEnable, so a dependencies node is always
      // written.
      if (dependency == null)
      {
        dependency = ScriptableObject.CreateInstance<Expression>();
      }

      XmlNode depsNode = dependency.ToXml(xmlOut);
      readingNode.AppendChild(depsNode);

      return readingNode;
    }

    /// <summary>
    /// Is this reading visible?
    /// </summary>
    virtual public bool IsVisible()
    {
      //If no dependency, then must be visible.
      if (dependency == null)
      {
        return true;
      }

      return dependency.isSatisfied ();
    }
  }
}
