/*
 * Carries no fields or behaviour; only an empty parameterless constructor is declared.
 */
using UnityEngine;

namespace SydaNex
{
    public class ScenarioScore 
    {

        
        public ScenarioScore()
        {
        }


    }
}
