/*
 * A takeable chart object that shows one HospitalPatientNPC's data in the shared PatientChartMenu.
 * A bed or dispensing computer sets the patient through SetHospitalPatient, and the include flags
 * are passed to that menu's form each time the chart is reviewed.
 */
using EvleNor;
using EvleNor.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SydaNex
{ public class InteractivePatientChart : TakeableObject
    {
        public HospitalPatientNPC npc;
        public bool includeHistory = true;
        public bool includeMedicines = true;
        public bool includeResults = true;
        public bool includeAttachments = true;
        public bool includeNotes = true;
        public bool includeConditions = true;
        public bool includeObservations = true;

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, Func<InteractiveObject, string>> tempDict = base.getMenuOptions(fetchAll);
            tempDict.Add("review chart", reviewchart);
            // Return is offered only while the chart is held.
            if (isTaken == true)
            {
                tempDict.Add("return chart", returnchart);
            }
            return tempDict;
        }

        public string reviewchart(InteractiveObject target = null)
        {
            if(npc != null)
            {
                PatientChartMenu m = Globals.MenuGameObject.GetComponent<PatientChartMenu>();
                if(m != null)
                {
                    m.npc = npc;
                    // The coroutine runs on this chart object rather than on the menu, and it is
                    // started before the menu opens.
                    StartCoroutine(m.form.DelayedSetTabs(includeHistory, includeMedicines, 
                                    includeResults, includeAttachments,
                                    includeNotes, includeConditions, includeObservations));
                    m.open();
                    // Reviewing adds 0.5 hand germs only when the player avatar is the one using
                    // the chart; use by an NPC adds none.
                    if (Globals.playerManager != null && interactingEntity == Globals.playerManager.avatar)
                    {
                        Globals.playerManager.AddHandGerms(0.5f);
                    }
                    // The event name ends with the patient's npcID: for example, npcID "p1" gives
                    // "player.chart.review chart.p1".
                    Globals.scenario.NotifyEvents("player.chart.review chart." + npc.npcID);
                }
                else
                {
                    Debug.LogError("InteractivePatientChart::reviewchart::PatientChartMenu not found.");
                }
                
                return "";
            }
            else
            {
                return SafeLocalize.Localize("Messages/No patient in that bed");
            }

        }

        public string returnchart(InteractiveObject target = null)
        {
            ResetState();
            return SafeLocalize.Localize("Messages/Returned to shelf");
        }

        public void SetHospitalPatient(HospitalPatientNPC npc)
        {   
            this.npc = npc;
            // npc must not be null. The name becomes the patient's display name followed by the
            // localized name for this object.
            displayName = npc.displayName + " " + SafeLocalize.Localize("Objects/" + objectName);
        }
    }
}
