/*
 * A component holding a response dictionary, with two methods whose bodies are empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using EvleNor;

public class ScenarioEvent : MonoBehaviour
{
    Dictionary<string,Response> responses;

    public void SetParameters()
    {
    }

    public void LoadFromXml(System.Xml.XmlNode node)
    {
    }
}
