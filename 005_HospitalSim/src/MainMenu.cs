/*
 * Extends EvleNor's main menu with one public spawn point GameObject field.
 */
using UnityEngine;

namespace HospitalSim
{
    public class MainMenu : EvleNor.MainMenu
    {
        public GameObject spawnPoint;
    }
}
