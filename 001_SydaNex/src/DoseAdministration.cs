/*
 * Describes one accepted way to give a product: an inclusive dose range on one route, with a score
 * and a list of responses. LoadFromXml fills it from a node, and ToXml writes the same attributes
 * and children back, so the two must stay in step. Matches and FindResponse both test the range
 * and the route. FindResponse then also picks a response whose dependency holds.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{
    public class DoseAdministration : ScriptableObject
    {
        public float minDose;
        public float maxDose;
        public int route;
        public Score score;
        //used for DFK characters:
        public List<Response> responses = new List<Response>();

        public TakeableProduct product;

        /// <summary>
        /// Both bounds are inclusive. With minDose 5 and maxDose 10 on route 2, doses of 5 and 10
        /// on route 2 match, but 10.01 does not.
        /// </summary>
        public bool Matches(float doseAdministered, float doseRoute)
        {
            if (doseRoute == route && doseAdministered >= minDose && doseAdministered <= maxDose)
                return true;
            return false;
        }

        public override string ToString()
        {
            return "minDose:" + minDose + ". maxDose:" + maxDose + ". Route:" + route;
        }

        public virtual void LoadFromXml(XmlNode node)
        {
            minDose = XmlHelper.CheckAndSetFloat(node, "@minDose");
            maxDose = XmlHelper.CheckAndSetFloat(node, "@maxDose");
            route = XmlHelper.CheckAndSetInt(node, "@route");

            // A new Score instance is made on each load, so the "score" child node is read into
            // its own object.
            score = ScriptableObject.CreateInstance<Score>();
            score.LoadFromXml(node.SelectSingleNode("score"));

            //load responses for DFKs.
            responses = Response.LoadFromXml(null, node.SelectNodes("response"));
        }

        /// <summary>
        /// Doses are written with four decimals in the invariant culture, so 2.5 becomes "2.5000"
        /// with a dot on any locale. The route is written as a whole number.
        /// </summary>
        public virtual XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode xmlDoseAdministration = xmlOut.CreateElement("doseAdministration");
            xmlOut.AddAttribute(xmlDoseAdministration, "minDose", minDose.ToString("F4", CultureInfo.InvariantCulture));
            xmlOut.AddAttribute(xmlDoseAdministration, "maxDose", maxDose.ToString("F4", CultureInfo.InvariantCulture));
            xmlOut.AddAttribute(xmlDoseAdministration, "route", route.ToString("F0", CultureInfo.InvariantCulture));
            xmlDoseAdministration.AppendChild(score.ToXml(xmlOut));
            foreach (Response r in responses) {
                XmlNode responseNode = r.ToXml(xmlOut);
                xmlDoseAdministration.AppendChild(responseNode);
            }
            return xmlDoseAdministration;
        }

        public virtual Response FindResponse(float dose, int routeAdmin)
        {
            if (minDose <= dose && maxDose >= dose && route == routeAdmin)
            {
                // Responses are checked in list order, and the first one whose dependency is
                // satisfied wins. Null comes back when none holds, or when the dose or route falls
                // outside this range.
                foreach (Response r in responses)
                {
                    if (r.dependency.isSatisfied())
                    {
                        return r;
                    }
                }
            }
            return null;
        }
    }
}
