/*
 * Holds one charted set of vital signs, each value wrapped in an encapsulator object that reads
 * and writes its own XML element. Init must run before the wrappers are used, and LoadFromXml
 * calls it first, so loading always starts from fresh wrappers. The date is not stored:
 * SetDaysSince derives it from daysSince, and only daysSince and time are written out.
 */
using System;
using System.Xml;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;

namespace SydaNex
{
    public class ChartedObservation : ScriptableObject
    {
        public int daysSince;
        public string date = "";
        public string time = "";

        public FloatEncapsulator respiratoryRate;
        public FloatEncapsulator O2Sat;
        public FloatEncapsulator O2Flow;
        public BPEncapsulator bloodPressure;
        public FloatEncapsulator heartRate;
        public FloatEncapsulator temperature;
        public IntEncapsulator consciousness;

        public void Init()
        {
            // Each call replaces every wrapper with a new instance, discarding earlier values.
            daysSince = 0;
            date = "";
            time = "";

            respiratoryRate = CreateInstance<FloatEncapsulator>();
            respiratoryRate.type = "respiratoryRate";

            O2Sat = CreateInstance<FloatEncapsulator>();
            O2Sat.type = "O2Sat";

            O2Flow = CreateInstance<FloatEncapsulator>();
            O2Flow.type = "O2Flow";

            heartRate = CreateInstance<FloatEncapsulator>();
            heartRate.type = "heartRate";

            temperature = CreateInstance<FloatEncapsulator>();
            temperature.type = "temperature";

            bloodPressure = CreateInstance<BPEncapsulator>();
            bloodPressure.type = "bloodPressure";

            consciousness = CreateInstance<IntEncapsulator>();
            consciousness.type = "consciousness";
            // Consciousness starts at 1 when no other value is loaded.
            consciousness.i = 1;
        }

        public void LoadFromXml(XmlNode node)
        {
            if (node != null){
                Init();

                // Going through SetDaysSince fills in the display date as well; setting daysSince
                // directly would leave date unchanged.
                SetDaysSince(XmlHelper.CheckAndSetInt(node, "daysSince", false));
                time = XmlHelper.CheckAndSetString(node, "time", false);

                respiratoryRate.LoadFromXml(node.SelectSingleNode("respiratoryRate"));
                O2Sat.LoadFromXml(node.SelectSingleNode("O2Sat"));
                O2Flow.LoadFromXml(node.SelectSingleNode("O2Flow"));
                bloodPressure.LoadFromXml(node.SelectSingleNode("bloodPressure"));
                heartRate.LoadFromXml(node.SelectSingleNode("heartRate"));
                temperature.LoadFromXml(node.SelectSingleNode("temperature"));
                consciousness.LoadFromXml(node.SelectSingleNode("consciousness"));
            }
            else
            {
                Debug.LogError("ChartedObservation::LoadFromXml::No observation node to load.");
            }
        }

        /// <summary>
        /// Writes daysSince rather than date, so the date shown after loading is recomputed against
        /// the day the data is loaded.
        /// </summary>
        public XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlElement global = xmlOut.CreateElement("observation");

            XmlNode tmpK;

            tmpK = xmlOut.CreateSimpleNode("daysSince", daysSince.ToString());
            global.AppendChild(tmpK);

            tmpK = xmlOut.CreateSimpleNode("time", time);
            global.AppendChild(tmpK);

            tmpK = respiratoryRate.ToXml(xmlOut);
            global.AppendChild(tmpK);

            tmpK = O2Sat.ToXml(xmlOut);
            global.AppendChild(tmpK);

            tmpK = O2Flow.ToXml(xmlOut);
            global.AppendChild(tmpK);

            tmpK = bloodPressure.ToXml(xmlOut);
            global.AppendChild(tmpK);

            tmpK = heartRate.ToXml(xmlOut);
            global.AppendChild(tmpK);

            tmpK = temperature.ToXml(xmlOut);
            global.AppendChild(tmpK);

            tmpK = consciousness.ToXml(xmlOut);
            global.AppendChild(tmpK);

            return global;
        }

        /// <summary>
        /// Needs Globals.scenario and its manifest item to be set. The date is today minus
        /// daysSince, so with daysSince 2 it is two days before today. It is written month first
        /// for region "us" and day first for any other region. The "/" in the pattern is replaced
        /// by the current culture's date separator.
        /// </summary>
        public void SetDaysSince(int i)
        {
            daysSince = i;

            if(Globals.scenario.scenarioManifestItem.region == "us")
            {
                date = DateTime.Today.AddDays(-daysSince).ToString("MM/dd/yy");
            }
            else
            {
                date = DateTime.Today.AddDays(-daysSince).ToString("dd/MM/yy");
            }
        }
    }
}
