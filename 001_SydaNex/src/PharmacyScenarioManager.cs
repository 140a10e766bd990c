/*
 * Points the scenario folders under Unity's persistent data path at SydaNexulator subfolders. The
 * local manifest file lives in the downloaded Scenarios folder, not in LocalScenarios.
 */
using UnityEngine;
using I2.Loc;
using I2.Loc.SimpleJSON;
using EvleNor;
using System.Collections.Generic;
using System.Xml.Xsl;

namespace SydaNex
{
	public class PharmacyScenarioManager : ScenarioManager
	{
		public List<Scenario> validScenarios = new List<Scenario>();
		
		protected override void Awake()
		{			
			scenarioFolder = Application.persistentDataPath + "/SydaNexulator/Scenarios/";
			localScenarioFolder = Application.persistentDataPath + "/SydaNexulator/LocalScenarios/";
			localFilename = scenarioFolder + "scenario_manifest.xml";
		}
	}
}
