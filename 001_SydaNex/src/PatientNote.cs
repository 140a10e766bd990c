/*
 * Holds one patient note and round-trips it through XML: LoadFromXml reads the note, time and day
 * offset from attributes, and ToXml writes those three attributes on a patientNote element. The
 * shown date is not stored; SetDaysSince derives it from today minus the offset, month-first for
 * the "us" region and day-first otherwise.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{
    public class PatientNote : ScriptableObject
    {
	    public int daysSince;
	    public string date;
	    public string time;
	    public string note;
        
        public void LoadFromXml(XmlNode node)
	    {
            note = XmlHelper.CheckAndSetString(node, "@note");
		    time = XmlHelper.CheckAndSetString(node, "@time");
            int dsi = XmlHelper.CheckAndSetInt(node, "@daysSince");
		    SetDaysSince(dsi);
	    }
        
        public XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode nodeOut = xmlOut.CreateElement("patientNote");
            xmlOut.AddAttribute(nodeOut, "note", note);
            xmlOut.AddAttribute(nodeOut, "time", time);
            xmlOut.AddAttribute(nodeOut, "daysSince", daysSince.ToString("f0", CultureInfo.InvariantCulture));
            
            return nodeOut;
        }

        public void SetDaysSince(int i)
        {
            daysSince = i;
            if(Globals.scenario.scenarioManifestItem.region == "us")
            {
                // daysSince 2 gives the date two days before today.
                date = DateTime.Today.AddDays(-daysSince).ToString("MM/dd/yy");
            } else
            {
                date = DateTime.Today.AddDays(-daysSince).ToString("dd/MM/yy");
            }
        }

    }
}
