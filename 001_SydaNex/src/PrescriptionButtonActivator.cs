/*
 * Shows this object when at least one prescription in PharmacyScenario.allPrescriptions is
 * unlocked, and hides it otherwise, including when the list is empty.
 */
using UnityEngine;
using EvleNor;

namespace SydaNex
{
    public class PrescriptionButtonActivator : MenuActivatorNode
    {
        public override void Activated()
        {
            // Reveal only if there is at least one prescription to read
            bool gotAtLeastOne = false;
            // Locked prescriptions are skipped, and the scan stops at the first unlocked one.
            foreach (Prescription p in PharmacyScenario.allPrescriptions)
            {
                if (!p.unlocked)
                    continue;
                gotAtLeastOne = true;
                break;
            }
            if (!gotAtLeastOne)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
        }
    }
}
