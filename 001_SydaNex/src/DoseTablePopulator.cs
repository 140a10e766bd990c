/*
 * Builds the editable or read-only dose table for one charted medication. The header dates sit in
 * dateFields and are bound to row 0 of med.administrationTable, which is indexed by column first
 * and row second. Each later row becomes a DoseTableLineForm that gets the same medication and its
 * row number. Edits in any field are written straight back into the medication's table.
 */
using System;
using UnityEngine;
using EvleNor;
using UnityEngine.UI;
using SydaNex;

namespace SydaNex
{
    public class DoseTablePopulator : MenuPopulator
    {
        public InputField[] dateFields;

        public GameObject doseTableLinePrefab;

        public void Clear()
        {
            ClearTransformFrontloaded(null);
        }
        public void Populate(AU_PBS_Regular_ChartedMedication med, bool canEdit = false)
        {
            ClearTransformFrontloaded(null, 1);
            // There is one date field per table column except the last, so dateFields needs at
            // least ADMIN_TAB_COLS - 1 entries.
            for (int i = 0; i < AU_PBS_Regular_ChartedMedication.ADMIN_TAB_COLS - 1; i++)
            {
                // The old listeners are removed first, so setting the text below cannot write into
                // a previously shown medication.
                dateFields[i].onValueChanged.RemoveAllListeners();
                dateFields[i].interactable = canEdit;
                if (canEdit)
                {
                    dateFields[i].text = med.administrationTable[i, 0];
                }
                else
                {
                    //Convert the day offset into an actual date;
                    int offset = -1;
                    // In read-only mode a whole-number entry is a day offset from today. For
                    // example, "2" shows the date two days ahead, month first for the "us" region
                    // and day first for any other region. Any other text is shown as stored.
                    if (Int32.TryParse(med.administrationTable[i, 0], out offset))
                    {
                        string text;
                        if (Globals.scenario.scenarioManifestItem.region == "us")
                            text = DateTime.Today.AddDays(offset).ToString("MM/dd");
                        else
                            text = DateTime.Today.AddDays(offset).ToString("dd/MM");
                        dateFields[i].text = text;
                    }
                    else
                    {
                        dateFields[i].text = med.administrationTable[i, 0];
                    }
                }

                // This is a copy made on each pass. If the lambda captured i itself, every
                // listener would write to the index the loop ends on.
                int newI = i;
                dateFields[i].onValueChanged.AddListener((string s) =>
                {
                    med.administrationTable[newI, 0] = s;
                });
            }

            // Row 0 is the date header handled above, so the line forms start at row 1.
            for (int i = 1; i < AU_PBS_Regular_ChartedMedication.ADMIN_TAB_ROWS; i++)
            {
                if (doseTableLinePrefab == null)
                {
                    Debug.LogError("No doseTableLinePrefab set", this.transform);
                }
                var comp = Instantiate(doseTableLinePrefab, transform, false).GetComponent<DoseTableLineForm>();
                comp.SetupForm(med, i, canEdit);
            }
        }
    }
}
