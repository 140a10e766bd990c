/*
 * Declares a Scenario subclass that adds no members of its own.
 */
using EvleNor;

namespace HospitalSim
{

    public class HospitalScenario : Scenario
    {
    }
}
