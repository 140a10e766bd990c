/*
 * Lists image attachments from a list supplied by the caller, giving every entry a row whatever
 * its visibility. AddNew adds a blank ImageResponse to that same list object, so the caller's list
 * grows, and then rebuilds with the stored patient.
 */
using System.Collections.Generic;
using UnityEngine;
using EvleNor;

namespace SydaNex {
    public class EditImageAttachmentsPopulator : MenuPopulator
    {
        public GameObject itemPrefab;

        protected List<ImageResponse> currentImageResponses;
        protected HospitalPatientNPC currentNPC;
        public int saveAmount;

        public bool canEdit;

        public void Populate(List<ImageResponse> imageResponses, HospitalPatientNPC npc)
        {
            currentNPC = npc;
            currentImageResponses = imageResponses;
            Transform addButton = null;
            if (canEdit)
            {
                // Edit mode takes the last child as the add button, so one must exist.
                addButton = transform.GetChild(transform.childCount - 1);
            }
            ClearTransform(null, saveAmount);
            foreach (ImageResponse item in imageResponses)
            {
                 GameObject go = Instantiate(itemPrefab, transform, false);
                 PatientImageForm gp = go.GetComponent<PatientImageForm>();
                 gp.SetupForm(item, npc, canEdit);
                    if (addButton != null)
                    {
                        addButton.SetAsLastSibling();
                    }
            }
        }

        public void AddNew()
        {
            // The guard checks only the list, so currentNPC may still be null and is passed
            // through as it is.
            if (currentImageResponses != null)
            {
                ImageResponse e = ScriptableObject.CreateInstance<ImageResponse>();
                currentImageResponses.Add(e);

                Populate(currentImageResponses, currentNPC);
            }
        }
    }
}
