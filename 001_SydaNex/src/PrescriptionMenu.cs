using UnityEngine;
using UnityEngine.UI;
using EvleNor;

namespace SydaNex
{
    public class PrescriptionMenu : RegionBasedCanvasMenu
    {
        /// <summary>
        /// This is an index into PharmacyScenario.allPrescriptions, not a count of unlocked items.
        /// </summary>
        public int currentIndex;

        // This function is going to be called via a UI Event,
        // and how this should function is to just take the next index
        // in from the list and populate on that! PharmacyScenario.allPrescriptions
        public void NextPrescription()
        {
            // Do a check if any prescription not unlocked, if so
            // nothing can be displayed. Return early
            if (!UnlockedExists())
            {
                // The guard stops the wrap-around recursion from looping forever when nothing is
                // unlocked.
                return;
            }

            // Increment up a value
            this.currentIndex += 1;
            // wrap back to 0 if it goes past the limit
            if (currentIndex >= PharmacyScenario.allPrescriptions.Count)
            {
                currentIndex = 0;
            }

            // Skips locked entries by recursing. At most one full cycle happens, because an
            // unlocked entry exists.
            if (!PharmacyScenario.allPrescriptions[currentIndex].unlocked)
            {
                NextPrescription();
                return;
            }

            // Fetch the prescription at the new index and populate
            Fetch();
        }

        // Similar for below, but take the previous index, but make sure to wrap around if
        // you get prior to 0
        public void PrevPrescription()
        {
            if (!UnlockedExists())
            {
                return;
            }

            // Decrement down a value
            this.currentIndex -= 1;
            // wrap back to the back of the list if the value went before
            if (currentIndex < 0)
            {
                // Going below zero wraps to the last index. For example, with 5 items it wraps to
                // 4.
                currentIndex = (PharmacyScenario.allPrescriptions.Count - 1);
            }

            if(!PharmacyScenario.allPrescriptions[currentIndex].unlocked)
            {
                PrevPrescription();
                return;
            }

            // Fetch the prescription at the new index and
            Fetch();
        }

        //  Special for viewing NPC prescriptions. Just populate the whole detail map and set the
        //  current index to this object
        public void PopulateWith(Prescription p)
        {
            // Gives -1 if p is not in the list, and Fetch would then index out of range.
            this.currentIndex = PharmacyScenario.allPrescriptions.IndexOf(p);
            Fetch();
        }

        // This portion of the prescription menu fetches the prescription at
        // the current index of the full set of prescriptions and use its
        // set of options to send to the PopulatePrescription populator
        protected void Fetch()
        {
            // Use the current index to fetch the prescription
            Prescription temp = PharmacyScenario.allPrescriptions[currentIndex];
            // In its own region's form, as the first open shows it.
            UpdateRegionData(temp.prescription_class);

            // downcast the populator to a PopulatePrescription and use that level
            // downcast form to populate with the prescription object
            PopulatePrescription downCast = populator as PopulatePrescription;

            // populate, but only if the prescription has been unlocked
            if (temp.unlocked)
            {
                // Needs the populator to be a PopulatePrescription, because the cast result is
                // used without a check.
                downCast.Populate(temp);
            }
        }

        protected bool UnlockedExists()
        {
            foreach (Prescription p in PharmacyScenario.allPrescriptions)
            {
                if (p.unlocked)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
