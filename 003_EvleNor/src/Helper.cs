/*
 * Declares interfaces for clickable objects and for XML-serialisable dependencies that report
 * visibility.
 */
using UnityEngine;
using EvleNor.Helpers;
using UnityEngine.UI;
using System.Xml;

public interface Clickable{
    void Click();
}

public interface IDependencyEncapsulator{
    void LoadFromXml(XmlNode node);
    XmlNode ToXml(XmlHelper xmlOut);
    bool IsVisible();
}
