/*
 * Empty subclass of EvleNor.LoadScenarioMenu; all its behaviour comes from the base class.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;
using EvleNor;

namespace SydaNex
{
    public class LoadScenarioMenu : EvleNor.LoadScenarioMenu
    {
    }
}
