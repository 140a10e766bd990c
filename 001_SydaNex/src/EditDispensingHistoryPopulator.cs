/*
 * Rebuilds the dispensing-history editor for a pharmacy or hospital patient. It shows a patient
 * details form followed by one DispensingHistoryForm per history item. The existing last child is
 * kept at the bottom as a button panel. AddNewDispensingHistoryItem appends a blank item to the
 * stored patient and then calls Populate again, so the whole list is rebuilt rather than patched.
 */
using System.Collections.Generic;
using UnityEngine;
using EvleNor;
using SydaNex;
using SydaNex.Helpers;

namespace SydaNex
{
    /// <summary>
    /// Handles populating the edit dispensing history menu.
    /// </summary>
    public class EditDispensingHistoryPopulator : MenuPopulator
    {
        protected Conversationalist conversationalist;
        public GameObject editDispensingHistoryPrefab;
        public GameObject dispensingHistoryPatientDetailsForm;
        public void Populate(Conversationalist c)
        {
            conversationalist = c;
            ClearTransform(null, 1);
            // The current last child is treated as the button panel and moved back to the end once
            // the new forms have been appended.
            Transform buttonPanel = transform.GetChild(transform.childCount - 1);

            if (((c.classType == "pharmacy-patient") || (c.classType == "hospital-patient")))
            {
                PharmacyPatientNPC npc = c as PharmacyPatientNPC;
                // A matching class type does not ensure the object casts to PharmacyPatientNPC.
                // When the cast fails, only the localized error is shown.
                if (npc == null)
                {
                    Menu.DisplayErrorMessage(I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Save and reload"), "Error", true);
                }
                else
                {
                    Instantiate(dispensingHistoryPatientDetailsForm, transform, false).GetComponent<DispensingPatientDetailsForm>().SetupForm(npc);
                    // The list is created here so that AddNewDispensingHistoryItem can add to it
                    // without a null check.
                    if (npc.dispensingHistory == null)
                        npc.dispensingHistory = new List<DispensingHistoryItem>();

                    foreach (DispensingHistoryItem learnable in npc.dispensingHistory)
                    {
                        Instantiate(editDispensingHistoryPrefab, transform, false).GetComponent<DispensingHistoryForm>().SetupForm(npc, learnable);
                    }
                }
            }
            buttonPanel.SetAsLastSibling();
        }
        public void AddNewDispensingHistoryItem()
        {
            //Hospital patient NPC dispensing history is stored in the chart
            //Pharmacy patients have a dedicated dispensing history (as the chart is filled when the patient arrives)
            PharmacyPatientNPC ppnpc = (conversationalist as PharmacyPatientNPC);
            // Any other conversationalist, or none at all, makes the add do nothing.
            if (ppnpc != null)
            {
                ppnpc.dispensingHistory.Add(ScriptableObject.CreateInstance<DispensingHistoryItem>());
                Populate(conversationalist);
            }
        }
    }
}
