using UnityEngine;
using EvleNor;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Serialization;
using System.Collections;

namespace SydaNex
{
    /* Responsible for populating the patient chart. Populates the patient name and then the set of
     * MonoBehaviours on prefabs (attached to the Charting Transform set) to provide a summary
     * of their medical information.
     */
    public class PatientChartForm : MonoBehaviour
    {
        // History 

        /*
         * Patient Admission Page
         */
        public Text patientNameText;
        public Text historyOfPresentIllnessText;
        public Text socialHistoryText;
        public Text familyHistoryText;
        public Text physicalExamText;
        public Text initialDiagnosisText;
        public Text initialPlanText;

        /*
         * Patient Results Page
         */
        public EditLabResultsPopulator labResultsPopulator;
        public EditAllergiesPopulator allergiesPopulator;

        /*
         * Patient Medicine (Home Medicines)
         */
        [FormerlySerializedAs("medicinesPopulator")]
        public EditHomeMedicinesPopulator homeMedicinesPopulator; // Home medicines

        /*
         * Patient Conditions Page
         */
        [FormerlySerializedAs("medicalHistoryPopulator")]
        public EditStringEncapsulatedHistoryPopulator stringEncapsulatedHistoryPopulator;

        /*
         * Patient Medicine (for edit research scenarios)
         */
        public EditChartedMedicinesPopulator editChartedMedicinesPopulator;

        /*
         * Photos 
         */
        public ViewImageAttachmentsPopulator viewImageAttachmentsPopulator;

        /*
         * Notes
         */
        public EditNotesPopulator editNotesPopulator;

        /*
         * Observations
         */
        public EditObservationsPopulator editObservationsPopulator;

        // The Menu Tabs to include/exclude based on type of edit being used;
        [FormerlySerializedAs("historyTab")]
        public GameObject admissionTab; // formerly known as History
        public GameObject notesTab;
        public GameObject conditionsTab;
        public GameObject medicinesTab;
        public GameObject resultsTab;
        public GameObject attachmentsTab;
        public GameObject observationsTab;

        // The patient currently being viewed
        public HospitalPatientNPC currentNPC;

        /// <summary>
        /// Null is rejected, which also covers a caller passing a non-hospital patient.
        /// </summary>
        public void SetupForm(HospitalPatientNPC npc)
        {
            if (npc == null)
            {
                Debug.LogError("PatientChartForm::SetupForm:: Tried to setup form with a non hospital patient!");
                return;
            }

            currentNPC = npc;

            // The name is shown as "Last, Given".
            patientNameText.text = npc.lastName + ", " + npc.givenNames;
            historyOfPresentIllnessText.text = PresentList(npc.historyOfPresentIllness, ';');
            socialHistoryText.text = PresentList(npc.socialHistory, ';');
            familyHistoryText.text = PresentList(npc.familyHistory, ';');
            physicalExamText.text = PresentList(npc.physicalExam, ';');
            initialDiagnosisText.text = PresentList(npc.initialDiagnosis, ';');
            initialPlanText.text = PresentList(npc.initialPlan, ';');

            // results
            labResultsPopulator.Populate(npc);
            allergiesPopulator.Populate(npc);

            // medicines
            homeMedicinesPopulator.Populate(npc);

            // conditions
            stringEncapsulatedHistoryPopulator.Populate(npc, npc.medicalHistory);

            // notes
            editNotesPopulator.Populate(npc);

            viewImageAttachmentsPopulator.Populate(npc.imageAttachments);

            // medRec
            editChartedMedicinesPopulator.Populate(npc);

            // observations
            editObservationsPopulator.Populate(npc);
        }

        /// <summary>
        /// Waits two frames before toggling tabs. Each bool maps to exactly one tab; includeHistory
        /// drives the admission tab.
        /// </summary>
        public IEnumerator DelayedSetTabs(bool includeHistory, bool includeMedicines, bool includeResults, bool includeAttachments, bool includeNotes, bool includeConditions, bool includeObservations)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            admissionTab.SetActive(includeHistory);
            notesTab.SetActive(includeNotes);
            conditionsTab.SetActive(includeConditions);
            medicinesTab.SetActive(includeMedicines);
            resultsTab.SetActive(includeResults);
            attachmentsTab.SetActive(includeAttachments);
            observationsTab.SetActive(includeObservations);
        }

        // take a list of string encapsulators and return their values if their dependency is SATISFIED
        // otherwise don't add them
        public string PresentList(List<StringEncapsulator> list, char separator)
        {
            // Returns an empty string for an empty list or when no dependency is satisfied.
            string temp = "";

            bool added = false;
            foreach (StringEncapsulator se in list)
            {
                // Every item must have a dependency, because this is called on each item with no
                // null check.
                if (se.dependency.isSatisfied())
                {
                    temp += se.s;
                    temp = temp + separator + " ";
                    added = true;
                }
            }

            if (added) {
                // Trims the last separator and its space. For example, "a; b; " becomes "a; b".
                temp = temp.Substring(0, temp.LastIndexOf(separator));
            }

            return temp;
        }
    }
}
