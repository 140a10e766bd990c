/*
 * Shows one patient image attachment with a delete button that removes the image from the patient
 * and destroys this form.
 */
using EvleNor;
using UnityEngine;
using UnityEngine.UI;

namespace SydaNex
{
    public class PatientImageForm : ImageForm
    {
        public Button deleteButton;

        public void SetupForm(ImageResponse imageResponse, HospitalPatientNPC npc, bool canEdit)
        {
            base.SetupForm(imageResponse);
            // Clearing first keeps repeated setups from stacking several delete handlers.
            deleteButton.onClick.RemoveAllListeners();
            deleteButton.onClick.AddListener(() =>
            {
                npc.imageAttachments.Remove(imageResponse);
                Destroy(gameObject);
            });
            deleteButton.gameObject.SetActive(canEdit);
        }
    }
}
