/*
 * Extends ChartedMedication with dosage, route, frequency, indication and prescriber strings plus
 * a start date. Only the number of days since starting is stored. The display date is derived from
 * today's date, so it moves with the day the data is loaded. LoadFromXml, ToXml and CloneFrom each
 * run the base version first and then handle these extra fields.
 */
using System.Xml;
using System;
using System.Globalization;
using EvleNor;


namespace SydaNex
{
	public class Regular_ChartedMedication : ChartedMedication 
	{	

		public string startDate;
		protected int daysSinceStarted; // StartDate is set by this
		public string dosage;
		public string route;
		public string frequency;
		public string indication;
		public string prescriber;

		public override void LoadFromXml(XmlNode node)
		{	
			base.LoadFromXml(node);
			SetDaysSinceStarted(EvleNor.Helpers.XmlHelper.CheckAndSetInt(node, "daysSinceStarted", true));
			dosage = EvleNor.Helpers.XmlHelper.CheckAndSetString(node, "dosage", true);
			route = EvleNor.Helpers.XmlHelper.CheckAndSetString(node, "route", true);
			frequency = EvleNor.Helpers.XmlHelper.CheckAndSetString(node, "frequency", true);
			indication = EvleNor.Helpers.XmlHelper.CheckAndSetString(node, "indication", true);
			prescriber = EvleNor.Helpers.XmlHelper.CheckAndSetString(node, "prescriber", true);
		}
		
		public override XmlNode ToXml(EvleNor.Helpers.XmlHelper xmlOut)
		{
			XmlNode itemNode = base.ToXml(xmlOut);
			// Only the day count is written, never startDate, so reloading recomputes the date
			// from the load day. F0 with the invariant culture gives plain digits such as 14.
			itemNode.AppendChild(xmlOut.CreateSimpleNode("daysSinceStarted", daysSinceStarted.ToString("F0", CultureInfo.InvariantCulture)));
			itemNode.AppendChild(xmlOut.CreateSimpleNode("dosage", dosage));
			itemNode.AppendChild(xmlOut.CreateSimpleNode("route", route));
			itemNode.AppendChild(xmlOut.CreateSimpleNode("frequency", frequency));
			itemNode.AppendChild(xmlOut.CreateSimpleNode("indication", indication));
			itemNode.AppendChild(xmlOut.CreateSimpleNode("prescriber", prescriber));
			return itemNode;
		}
		
		public void SetDaysSinceStarted(int i)
		{
			daysSinceStarted = i;
			// US scenarios get month-first dates and every other region day-first. In a .NET
			// custom format the slash becomes the current culture's date separator. This reads
			// Globals.scenario, so a scenario must be loaded before any call.
			if(Globals.scenario.scenarioManifestItem.region == "us")
				startDate = System.DateTime.Today.AddDays(-daysSinceStarted).ToString("MM/dd/yy");
			else
				startDate = System.DateTime.Today.AddDays(-daysSinceStarted).ToString("dd/MM/yy");
		}
		
		public int GetDaysSinceStarted()
		{
			return daysSinceStarted;
		}
		
		public override void CloneFrom(ChartedMedication item)
		{	
			base.CloneFrom(item);
			
			// When the source is some other ChartedMedication type, only the base fields are
			// copied. The start date is recomputed from the day count rather than copied.
			Regular_ChartedMedication cm = item as Regular_ChartedMedication;
			if (cm != null)
			{
				SetDaysSinceStarted(cm.GetDaysSinceStarted());
				dosage = cm.dosage;
				frequency = cm.frequency;
				route = cm.route;
				indication = cm.indication;
				prescriber = cm.prescriber;
			}
		}
	}
}
