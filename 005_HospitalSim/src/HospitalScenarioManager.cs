using EvleNor;
using UnityEngine;

namespace HospitalSim
{
    public class HospitalScenarioManager : ScenarioManager
    {
        /// <summary>
        /// Ensure the scenarios are saved in 'Personal' location rather than application location
        /// </summary>
        protected override void Awake()
        {
            if (scenarioFolder == null)
            {
#if UNITY_STANDALONE
                scenarioFolder = Application.persistentDataPath + "/HospitalSimulator/Scenarios/";
                localScenarioFolder = Application.persistentDataPath + "/HospitalSimulator/LocalScenarios/";
                localFilename = scenarioFolder + "scenario_manifest.xml";

#endif
#if UNITY_WEBGL
                scenarioFolder = "Scenarios/";

#endif
            }
        }
    }
}
