/*
 * Fills two text children of this object with a pharmacy patient's name as "last, given" and their
 * notes prefixed with "Notes: ".
 */
using UnityEngine;
using EvleNor;
using I2.Loc;

namespace SydaNex
{
    public class PatientHistoryPopulator : MenuPopulator
    {
        public void PopulatePatientHistory(PharmacyPatientNPC patient)
        {
            SetChildText(gameObject, "Patient name/Patient Name", patient.lastName + ", " + patient.givenNames);
            SetChildText(gameObject, "Notes Right side", "Notes: " + patient.notes);
        }
    }
}
