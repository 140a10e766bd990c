/*
 * Binds one charted-medication row to a ChartedMedication model. SetupForm removes old listeners,
 * copies the item's values into the controls and sets their interactability from canEdit. It then
 * hides every optional field and shows again only the fields the item's classType uses. When
 * editing, listeners write each change straight into the model. The exception is the class
 * dropdown, which replaces the patient's entry with a new object of the chosen subclass and asks
 * the owning populator to rebuild all rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EvleNor;
using EvleNor.Helpers;

namespace SydaNex { 
    public class EditChartedMedicationForm : MonoBehaviour
    {
        public InputField medicineInput;
        public InputField dependencyInput;
        public Dropdown classDropdown;
        public Button deleteButton;
        public InputField daysSinceStartedInput;
        public InputField dosageInput;
        public InputField routeInput;
        public InputField freqInput;
        public InputField indicationInput;
        public InputField prescriberInput;
        public Toggle ceasedToggle;
        public InputField ceasedReasonInput;
        public Toggle sustainedReleaseToggle;
        
        /// <summary>
        /// The populator that built this row. It is read only inside the class-change listener, so
        /// being assigned just after SetupForm is early enough.
        /// </summary>
        public EditChartedMedicinesPopulator requesting;
        /// <summary>
        /// Shown and filled only for the classTypes[2] kind, and hidden or cleared otherwise.
        /// </summary>
        public DoseTablePopulator doseTablePopulator;

        public void SetupForm(ChartedMedication item, HospitalPatientNPC npc, bool canEdit)
        {
            deleteButton?.gameObject.SetActive(canEdit);

            // Every listener is removed before any value is written, so the text and toggle
            // assignments below fire nothing, and a repeated SetupForm call leaves no handlers
            // pointing at an earlier item.
            deleteButton?.onClick.RemoveAllListeners();
            medicineInput.onValueChanged.RemoveAllListeners();
            dependencyInput?.onValueChanged.RemoveAllListeners();
            classDropdown?.onValueChanged.RemoveAllListeners();
            ceasedToggle.onValueChanged.RemoveAllListeners();
            daysSinceStartedInput.onValueChanged.RemoveAllListeners();
            dosageInput.onValueChanged.RemoveAllListeners();
            routeInput.onValueChanged.RemoveAllListeners();
            freqInput.onValueChanged.RemoveAllListeners();
            indicationInput.onValueChanged.RemoveAllListeners();
            prescriberInput.onValueChanged.RemoveAllListeners();
            sustainedReleaseToggle.onValueChanged.RemoveAllListeners();
            ceasedReasonInput.onValueChanged.RemoveAllListeners();

            ceasedToggle.isOn = item.ceased;
            // Unlike the other fields, this listener is added even when canEdit is false; in that
            // case the toggle is simply made non-interactable below.
            ceasedToggle.onValueChanged.AddListener((bool b) =>
            {
                item.ceased = b;
            });

            if (classDropdown != null)
            {
                // FindIndex gives -1 when no option text equals classType.
                classDropdown.value = classDropdown.options.FindIndex(x => x.text == item.classType);
            }

            medicineInput.text = item.medication;

            if (dependencyInput != null)
            {
                if (item.dependency == null)
                {
                    dependencyInput.text = "";
                }
                else
                {
                    dependencyInput.text = item.dependency.original;
                }
            }

            medicineInput.interactable = canEdit;
            if (dependencyInput != null)
            {
                dependencyInput.interactable = canEdit;
            }

            if (classDropdown != null)
            {
                classDropdown.interactable = canEdit;
            }

            ceasedToggle.interactable = canEdit;

            daysSinceStartedInput.interactable = canEdit;
            dosageInput.interactable = canEdit;
            routeInput.interactable = canEdit;
            freqInput.interactable = canEdit;
            indicationInput.interactable = canEdit;
            prescriberInput.interactable = canEdit;
            sustainedReleaseToggle.interactable = canEdit;
            ceasedReasonInput.interactable = canEdit;

            // Everything optional is hidden first and the branches below show again only what the
            // class needs, so the layout depends on this item alone.
            DisableOptionalFields();

            // Both classTypes[1] and classTypes[2] get the regular fields, and [2] also gets the
            // dose table, the slow-release toggle and the ceased reason. Any other type keeps only
            // the medicine, dependency, class and ceased controls.
            if (item.classType == ChartedMedication.classTypes[1] || item.classType == ChartedMedication.classTypes[2])
            {
                EnableRegularChartedMedicationFields();

                // The as-cast gives null when the object isn't really of this subclass even though
                // classType names it; that case only logs, and the shown fields are left unfilled.
                Regular_ChartedMedication rcmItem = item as Regular_ChartedMedication;
                if (rcmItem != null)
                {
                    if (canEdit)
                    {

                        // While editing, the field shows a day count from GetDaysSinceStarted and
                        // writes back through SetDaysSinceStarted. Read-only mode shows the stored
                        // startDate string as it is.
                        daysSinceStartedInput.text = rcmItem.GetDaysSinceStarted().ToString();
                    }
                    else
                    {
                        daysSinceStartedInput.text = rcmItem.startDate;
                    }
                    dosageInput.text = rcmItem.dosage;
                    routeInput.text = rcmItem.route;
                    freqInput.text = rcmItem.frequency;
                    indicationInput.text = rcmItem.indication;
                    prescriberInput.text = rcmItem.prescriber;

                    if (canEdit)
                    {
                        daysSinceStartedInput.onValueChanged.AddListener((string s) =>
                        {
                            int i = 0;
                            // Only text that ValidateAsInt accepts over the whole int range is
                            // applied; anything else leaves the stored value unchanged.
                            if (FormValidation.ValidateAsInt(s, out i, int.MinValue, int.MaxValue))
                            {
                                rcmItem.SetDaysSinceStarted(i);
                            }
                        });
                        dosageInput.onValueChanged.AddListener((string s) =>
                        {
                            rcmItem.dosage = s;
                        });
                        routeInput.onValueChanged.AddListener((string s) =>
                        {
                            rcmItem.route = s;
                        });
                        freqInput.onValueChanged.AddListener((string s) =>
                        {
                            rcmItem.frequency = s;
                        });
                        indicationInput.onValueChanged.AddListener((string s) =>
                        {
                            rcmItem.indication = s;
                        });
                        prescriberInput.onValueChanged.AddListener((string s) =>
                        {
                            rcmItem.prescriber = s;
                        });
                        
                    }

                    if (item.classType == ChartedMedication.classTypes[2])
                    {
                        AU_PBS_Regular_ChartedMedication auPbsRegularItem = rcmItem as AU_PBS_Regular_ChartedMedication;

                        if (auPbsRegularItem != null)
                        {
                            doseTablePopulator.gameObject.SetActive(true);
                            // DisableOptionalFields hid the toggle's parent, so the parent is what
                            // has to be shown again.
                            sustainedReleaseToggle.transform.parent.gameObject.SetActive(true);
                            sustainedReleaseToggle.isOn = auPbsRegularItem.slowRelease;
                            if (canEdit)
                            {
                                sustainedReleaseToggle.onValueChanged.AddListener((bool b) =>
                                {
                                    auPbsRegularItem.slowRelease = b;
                                });
                            }

                            // The dose table is filled from this same item, with canEdit passed
                            // on.
                            doseTablePopulator.Populate(auPbsRegularItem, canEdit);

                            // Only the input itself is toggled here, matching the way
                            // DisableOptionalFields hides it.
                            ceasedReasonInput.gameObject.SetActive(true);
                            ceasedReasonInput.text = auPbsRegularItem.ceasedReason;
                            if (canEdit)
                            {
                                ceasedReasonInput.onValueChanged.AddListener((string s) =>
                                {
                                    auPbsRegularItem.ceasedReason = s;
                                });
                            }
                        }
                        else
                        {
                            Debug.LogError("EditChartedMedicationForm::SetupForm::Attempting to treat a ChartedMedication as an au_pbs_regular, but could not typecast.");
                        }
                    }
                }
                else
                {
                    Debug.LogError("EditChartedMedicationForm::SetupForm::Attempting to treat a ChartedMedication as a regular_charted_medication, but could not typecast.");
                }
            } else if(item.classType != ChartedMedication.classTypes[2])
            {
                // For any other type the dose table's contents are cleared as well as staying
                // hidden.
                doseTablePopulator.Clear();
            }

            // Delete removes the patient's entry keyed by this item's hash code, which is the key
            // EditChartedMedicinesPopulator.AddNew uses, and destroys only this row.
            deleteButton?.onClick.AddListener(() =>
            {
                npc.chartedMedications.Remove(item.GetHashCode());
                Destroy(gameObject);
            });
            deleteButton?.gameObject.SetActive(canEdit);

            if (canEdit)
            {
                medicineInput.onValueChanged.AddListener((string s) =>
                {
                    item.medication = s;
                });

                if (dependencyInput != null)
                {
                    dependencyInput.onValueChanged.AddListener((string s) =>
                    {
                        // The Expression is created only on the first dependency edit.
                        if (item.dependency == null) item.dependency = ScriptableObject.CreateInstance<Expression>();
                        item.dependency.original = dependencyInput.text;
                    });
                }

                classDropdown.onValueChanged.AddListener((int i) =>
                {
                    // The new type is written into the old item first, so the item handed to
                    // CloneFrom already carries it.
                    item.classType = classDropdown.options[i].text;

                    // The old object is dropped under item.index and a fresh instance of the
                    // matching subclass goes in under the same key. An option text that matches
                    // none of the three names leaves that key empty.
                    npc.chartedMedications.Remove(item.index);
                    if(item.classType == "au_pbs_regular")
                    {
                        AU_PBS_Regular_ChartedMedication newItem = ScriptableObject.CreateInstance<AU_PBS_Regular_ChartedMedication>();
                        newItem.CloneFrom(item);
                        npc.chartedMedications.Add(item.index, newItem);
                    }
                    if (item.classType == "regular_charted_medication")
                    {
                        Regular_ChartedMedication newItem = ScriptableObject.CreateInstance<Regular_ChartedMedication>();
                        newItem.CloneFrom(item);
                        npc.chartedMedications.Add(item.index, newItem);
                    }
                    if (item.classType == "plain_text")
                    {
                        ChartedMedication newItem = ScriptableObject.CreateInstance<ChartedMedication>();
                        newItem.CloneFrom(item);
                        npc.chartedMedications.Add(item.index, newItem);
                    }

                    // Rebuilding through the populator creates a fresh form for the replacement
                    // object, so requesting must already be set when this listener fires.
                    requesting.Populate(npc);
                });
            }

        }

        /// <summary>
        /// Shows the six fields shared by both regular types. Each field's parent is toggled so
        /// anything else under it appears with it.
        /// </summary>
        protected void EnableRegularChartedMedicationFields()
        {
            daysSinceStartedInput.transform.parent.gameObject.SetActive(true);
            dosageInput.transform.parent.gameObject.SetActive(true);
            routeInput.transform.parent.gameObject.SetActive(true);
            freqInput.transform.parent.gameObject.SetActive(true);
            indicationInput.transform.parent.gameObject.SetActive(true);
            prescriberInput.transform.parent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides all optional controls at once. The dose table object is hidden here but its
        /// contents are not cleared.
        /// </summary>
        protected void DisableOptionalFields()
        {
            daysSinceStartedInput.transform.parent.gameObject.SetActive(false);
            dosageInput.transform.parent.gameObject.SetActive(false);
            routeInput.transform.parent.gameObject.SetActive(false);
            freqInput.transform.parent.gameObject.SetActive(false);
            indicationInput.transform.parent.gameObject.SetActive(false);
            prescriberInput.transform.parent.gameObject.SetActive(false);
            sustainedReleaseToggle.transform.parent.gameObject.SetActive(false);
            ceasedReasonInput.transform.gameObject.SetActive(false);
            doseTablePopulator.gameObject.SetActive(false);
        }
    }
}
