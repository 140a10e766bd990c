/*
 * A hospital bed that points its bedside chart and its nurses' station chart at a patient when
 * that patient lies down or spawns assigned to it.
 */
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Events;

namespace SydaNex
{
    public class InteractiveHospitalBed : InteractiveBed
    {
        public InteractivePatientChart interactivePatientChart;
        public InteractivePatientChart nursesStationPatientChart;

        public override string lieDown(InteractiveObject target = null)
        {
            // An occupied bed returns the localized refusal text, or the raw term key when no
            // translation exists.
            if (occupied == true)
            {
                return I2.Loc.LocalizationManager.TermExists("ErrorMessage/Already taken") ?
                            I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Already taken") :
                            "ErrorMessage/Already taken";

            }
            avatarSitter = interactingEntity.GetComponent<Sitter>();
            avatarAnimator = interactingEntity.GetComponent<Animator>();
            avatar = interactingEntity;

            // Only an entity with a Sitter can lie down; if that entity is a HospitalPatientNPC,
            // it is also linked to both charts.
            if (avatarSitter != null)
            {
                avatarSitter.LieDown(lieMountPoint.transform, exitMountPoint.transform, this);
                HospitalPatientNPC o = interactingEntity.GetComponent<HospitalPatientNPC>();
                if(o != null)
                {
                    AssignPatient(o);
                }
                return "";
            }
            else
            {
                return I2.Loc.LocalizationManager.TermExists("ErrorMessage/I cant") ?
                             I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/I cant") :
                            "ErrorMessage/I cant";

            }
        }

        // Link bed and patient information through both
        public void AssignPatient(HospitalPatientNPC npc)
        {
            // The bedside chart is required here; the nurses' station chart is optional, and a
            // missing one only logs an error.
            interactivePatientChart.SetHospitalPatient(npc);
            if (nursesStationPatientChart != null)
            {
                nursesStationPatientChart.SetHospitalPatient(npc);
            }
            else
            {
                Debug.LogError($"InteractiveHospitalBed::lieDown:: {displayName} does not have a nurses station patient chart defined.", this.gameObject);
            }
        }
    }
}
