/*
 * Extends dialog handling so that a response whose image name contains "prescription" opens the
 * prescription menu after the response's delay, filled with the requesting pharmacy patient's
 * prescription. All other handling stays with the base class, which runs in every case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;
using I2.Loc;

namespace SydaNex
{
    public class PharmacyDialogMenu : DialogMenu
    {
        public override void DoSpecificActions(DialogOption currentQ, Response r)
        {
            // attempt to open up prescription section of dialog menu
            if (r.imageResponse != null && !string.IsNullOrEmpty(r.imageResponse.imageName))
            {
                ImageResponse userData = r.imageResponse;
                string newRegionState = r.imageResponse.imageName;
                if (newRegionState.ToLower().Contains("prescription"))
                {
                    int prescriptionID;
                    try
                    {
                        // The ID is the text after the first '.', so "prescription.2" gives 2.
                        // With no '.', IndexOf returns -1, the whole name is parsed, parsing fails
                        // and the ID falls back to 1.
                        prescriptionID = int.Parse(newRegionState.Substring(newRegionState.IndexOf('.') + 1));
                    }
                    catch (Exception)
                    {
                        prescriptionID = 1;
                        Debug.Log("PharmacyImageResponse::Fire:: Could not parse the prescription ID, must be in form 'prescription.ID'. Assumed 1. [" + newRegionState + "]");
                    }

                    StartCoroutine(DelayedPrescriptionMenu(userData.delay, prescriptionID));
                }
            }
            base.DoSpecificActions(currentQ, r);
        }

        protected IEnumerator DelayedPrescriptionMenu(float time, int prescriptionID)
        {
            RegionBasedCanvasMenu pmUnk = null;
            Globals.regionBasedCanvasMenus.TryGetValue("Prescription", out pmUnk);
            PrescriptionMenu pm = pmUnk as PrescriptionMenu;
            PharmacyPatientNPC currentPharmacyDialogRequestingNPC = requesting as PharmacyPatientNPC;
            // IDs are 1-based, so ID 1 is prescriptions[0]; this lookup happens at once, before
            // the wait.
            Prescription currentPharmacyDialogPrescription = currentPharmacyDialogRequestingNPC.prescriptions[prescriptionID-1];
            yield return new WaitForSeconds(time);
            // After the delay nothing opens if the menu is missing. Otherwise the prescription is
            // marked unlocked, and it is filled in only when the region canvas UI exists.
            if (pm != null)
            {
                openSubMenu(pm);
                pm.UpdateRegionData(currentPharmacyDialogPrescription.prescription_class);
                currentPharmacyDialogPrescription.unlocked = true;
                if (pm.currentRegionCanvasUI != null)
                {
                    pm.PopulateWith(currentPharmacyDialogPrescription);
                }
            }
        }
    }
}
