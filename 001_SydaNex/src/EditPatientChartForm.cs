/*
 * Fills every editing section of a hospital patient's chart from one HospitalPatientNPC. SetupForm
 * hands the same npc to each populator assigned in the inspector. Seven fields share the
 * EditStringEncapsulatedHistoryPopulator type, and each is also given the chart section it edits:
 * present illness, social, family, physical exam, initial diagnosis, initial plan or medical
 * history. The remaining populators read what they need from the npc alone, except the image
 * attachments populator, which also takes the attachment list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using EvleNor;
using SydaNex;

namespace SydaNex
{
    public class EditPatientChartForm : MonoBehaviour
    {
        public EditStringEncapsulatedHistoryPopulator historyOfPresentIllnessPopulator;
        public EditStringEncapsulatedHistoryPopulator socialHistoryPopulator;
        public EditStringEncapsulatedHistoryPopulator familyHistoryPopulator;
        public EditStringEncapsulatedHistoryPopulator physicalExamPopulator;
        public EditStringEncapsulatedHistoryPopulator initialDiagnosisPopulator;
        public EditStringEncapsulatedHistoryPopulator initialPlanPopulator;


        public EditLabResultsPopulator labResultsPopulator;
        public EditAllergiesPopulator allergiesPopulator;
        /// <summary>
        /// FormerlySerializedAs lets serialized data that names this field medicinesPopulator still
        /// load into it. The same applies to stringEncapsulatedHistoryPopulator below.
        /// </summary>
        [FormerlySerializedAs("medicinesPopulator")]
        public EditHomeMedicinesPopulator homeMedicinesPopulator;
        [FormerlySerializedAs("stringEncapsulatedHistoryPopulator")]
        public EditStringEncapsulatedHistoryPopulator medicalHistoryPopulator;
        public EditImageAttachmentsPopulator imageAttachmentsPopulator;
        public EditChartedMedicinesPopulator chartedMedicinesPopulator;
        public EditNotesPopulator editNotesPopulator;
        public EditObservationsPopulator editObservationsPopulator;
        HospitalPatientNPC currentNPC;
        public void SetupForm(HospitalPatientNPC npc)
        {
            // A null npc is logged, and every section and currentNPC are left unchanged.
            if (npc == null)
            {
                Debug.LogError("EditPatientChartForm::SetupForm:: Called with an NPC that isn't a HospitalPatientNPC");
                return;
            }
            currentNPC = npc;
            historyOfPresentIllnessPopulator.Populate(npc, npc.historyOfPresentIllness);
            socialHistoryPopulator.Populate(npc, npc.socialHistory);
            familyHistoryPopulator.Populate(npc, npc.familyHistory);
            physicalExamPopulator.Populate(npc, npc.physicalExam);
            initialDiagnosisPopulator.Populate(npc, npc.initialDiagnosis);
            initialPlanPopulator.Populate(npc, npc.initialPlan);

            labResultsPopulator.Populate(npc);
            allergiesPopulator.Populate(npc);
            homeMedicinesPopulator.Populate(npc);
            chartedMedicinesPopulator.Populate(npc);
            medicalHistoryPopulator.Populate(npc, npc.medicalHistory);
            editNotesPopulator.Populate(npc);
            editObservationsPopulator.Populate(npc);
            // The attachments populator takes the list first and the npc second, unlike the other
            // populators.
            imageAttachmentsPopulator.Populate(npc.imageAttachments, npc);
        }

        
    }
}
