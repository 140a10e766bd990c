/*
 * Once the first frame has ended, copies the graphics menu's maximum number of non-critical cars
 * into both the total and the current amount of the main traffic spawner.
 */
using EvleNor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public class GetMaxCarsSetting : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(DelayedInit());
        }

        IEnumerator DelayedInit()
        {
            yield return new WaitForEndOfFrame();

            TSTrafficSpawner.mainInstance.totalAmountOfCars = GraphicsSettingsMenu.maxNonCriticalCars;
            TSTrafficSpawner.mainInstance.amount = GraphicsSettingsMenu.maxNonCriticalCars;
        }
    }
}
