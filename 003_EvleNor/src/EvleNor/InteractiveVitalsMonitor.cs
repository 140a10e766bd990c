/*
 * A monitor the player carries to a patient to read one vital sign at a time. Each check option
 * records the chosen mode and puts the monitor into contextMenu.carrying, so the next use on a
 * target goes through UseOn. UseOn reads the vitals of that Conversationalist for the mode, shows
 * them in the game text, adds hand germs when the player used it, notifies the scenario, then
 * clears carrying. It also remembers the patient, and FixedUpdate refreshes the five on-screen
 * Text fields from that patient's vitals on each physics step, showing dashes until a patient has
 * been measured.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Audio;
using EvleNor.Helpers;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Vitals monitor script for NPC interactions to gather patient data
    /// 
    /// Dependencies:
    ///   Globals.playerManager
    ///   Conversationalist
    /// </summary>
    public class InteractiveVitalsMonitor : InteractiveObject
    {
        /// <summary>
        /// Temperature is the first member, so it is the mode until a check option changes it.
        /// </summary>
        public enum Mode { Temperature, HeartRate, SpO2, RespiratoryRate, BloodPressure }
        public Mode selectedMode;
        public Text bpText;
        public Text spo2Text;
        public Text HRText;
        public Text RRText;
        public Text tempText;
        protected Conversationalist currentPatient;

        /// <summary>
        /// Adds the vitals checking options to the menu
        /// </summary>
        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            // The base options are kept and these five keys are added after them.
            var options = base.getMenuOptions(fetchAll);

            options.Add("check temperature", this.temperature);
            options.Add("check heart rate", this.heartRate);
            options.Add("check oxygen saturation", this.spo2);
            options.Add("check respiratory rate", this.respiratoryRate);
            options.Add("check blood pressure", this.bloodPressure);

            return options;
        }

        /// <summary>
        /// Select Temperature mode 
        /// </summary>
        public virtual string temperature(InteractiveObject target = null)
        {
            // Setting carrying is what turns the next click on a target into UseOn with this mode.
            // The other mode methods below work the same way.
            Globals.contextMenu.carrying = this;
            selectedMode = Mode.Temperature;
            return "";
        }

        /// <summary>
        /// Select Heart rate mode
        /// </summary>
        public virtual string heartRate(InteractiveObject target = null)
        {
            Globals.contextMenu.carrying = this;
            selectedMode = Mode.HeartRate;
            return "";
        }

        /// <summary>
        /// Select respitory rate mode
        /// </summary>
        public virtual string respiratoryRate(InteractiveObject target = null)
        {
            Globals.contextMenu.carrying = this;
            selectedMode = Mode.RespiratoryRate;
            return "";
        }

        /// <summary>
        /// Select blood pressure mode
        /// </summary>
        public virtual string bloodPressure(InteractiveObject target = null)
        {
            Globals.contextMenu.carrying = this;
            selectedMode = Mode.BloodPressure;
            return "";
        }

        /// <summary>
        /// Select blood SPO2 mode
        /// </summary>
        public virtual string spo2(InteractiveObject target = null)
        {
            Globals.contextMenu.carrying = this;
            selectedMode = Mode.SpO2;
            return "";
        }

        /// <summary>
        /// Uses the selected mode on the target conversationalist
        /// </summary>
        /// <param name="target">Conversationalist</param>
        public override string UseOn(InteractiveObject target)
        {
            if (target != null)
            {
                // Only Conversationalists carry vitals. Any other target, or one whose vitals are
                // null, falls through to the log below.
                Conversationalist npc = target as Conversationalist;
                if (npc != null && npc.vitals != null)
                {
                    SetCurrentPatient(npc);
                    switch (selectedMode)
                    {
                        case Mode.Temperature:
                            Debug.Log("Temperature: " + npc.vitals.temperature.ToString());
                            // "F1" gives one decimal place, so 37.46 shows as 37.5.
                            Globals.gameText.SetText("Temperature: " + npc.vitals.temperature.ToString("F1"));
                            break;
                        case Mode.BloodPressure:
                            Debug.Log("BP: " + npc.vitals.BPsystolic.ToString() + " / " + npc.vitals.BPdiastolic.ToString());
                            // "F0" rounds to a whole number, so 120.4 / 79.6 shows as 120 / 80.
                            Globals.gameText.SetText("BP: " + npc.vitals.BPsystolic.ToString("F0") + " / " + npc.vitals.BPdiastolic.ToString("F0"));                            
                            break;
                        case Mode.HeartRate:
                            Debug.Log("HR: " + npc.vitals.heartRate.ToString());
                            Globals.gameText.SetText("HR: " + npc.vitals.heartRate.ToString("F0"));
                            break;
                        case Mode.RespiratoryRate:
                            Debug.Log("RR: " + npc.vitals.respiratoryRate.ToString());
                            Globals.gameText.SetText("RR: " + npc.vitals.respiratoryRate.ToString("F0"));
                            break;
                        case Mode.SpO2:
                            Debug.Log("SpO2: " + npc.vitals.SpO2.ToString());
                            // The "P1" percent format multiplies by 100, so a stored fraction such
                            // as 0.97 shows as 97.0 with a percent sign.
                            Globals.gameText.SetText("SpO2: " + npc.vitals.SpO2.ToString("P1"));
                            break;
                        default:
                            Debug.LogError("InteractiveVitalsMonitor::Fire::No mode selected?");
                            break;
                    }
                    // Germs are added only when the monitor's interacting entity is the player's
                    // avatar. The scenario's hand-hygiene flag is passed along with the score
                    // label.
                    if (Globals.playerManager != null && interactingEntity == Globals.playerManager.avatar)
                    {
                        Globals.playerManager.AddHandGerms(0.5f, Globals.scenario.scenarioManifestItem.enforceHandHygiene, "ScoreCard/Checked vitals");
                    }
                    // Enum names go into the event unchanged, so HeartRate on an NPC with id
                    // "bed3" raises "player.HeartRate.bed3".
                    Globals.scenario.NotifyEvents("player." + selectedMode.ToString() + "." + npc.npcID);
                }
                else
                {
                    // For such a target no patient is stored and no event is raised, but the steps
                    // below still run.
                    Debug.Log("InteractiveVitalsMonitor::Fire::Could not get vitals for " + target.objectName, target);
                }
            }
            // Runs for every outcome, including a null target, so the monitor is not left as the
            // carried item after a use.
            Globals.contextMenu.PauseInteraction();
            Globals.contextMenu.carrying = null;
            return "";
        }

        public void SetCurrentPatient(Conversationalist npc)
        {
            currentPatient = npc;
        }

        protected virtual void FixedUpdate()
        {
            if (currentPatient != null)
            {
                // Uses the same formats as UseOn, so the screen and the game text agree.
                bpText.text = "BP: " + currentPatient.vitals.BPsystolic.ToString("F0") + " / " + currentPatient.vitals.BPdiastolic.ToString("F0");
                HRText.text = "HR: " + currentPatient.vitals.heartRate.ToString("F0");
                RRText.text = "RR: " + currentPatient.vitals.respiratoryRate.ToString("F0");
                spo2Text.text = "SpO2: " + currentPatient.vitals.SpO2.ToString("P1");
                tempText.text = "Temp: " + currentPatient.vitals.temperature.ToString("F1") + "°C";
            }
            else
            {
                // Placeholder text shown until UseOn has stored a patient.
                bpText.text = "BP: --/--";
                HRText.text = "HR: --";
                RRText.text = "RR: --";
                spo2Text.text = "SpO2: --%";
                tempText.text = "Temp: --°C";
            }
        }
    }
}
