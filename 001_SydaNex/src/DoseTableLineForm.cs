/*
 * Shows one row of a medication's administration table as a set of input fields and writes each
 * edit straight back into that row of the table.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EvleNor.Helpers;

namespace SydaNex
{
    public class DoseTableLineForm : MonoBehaviour
    {

        public InputField[] daysInputFields;

        public void SetupForm(AU_PBS_Regular_ChartedMedication med, int row, bool canEdit = false)
        {
            // daysInputFields must hold at least ADMIN_TAB_COLS entries.
            for (int i = 0; i < AU_PBS_Regular_ChartedMedication.ADMIN_TAB_COLS; i++)
            {
                this.daysInputFields[i].text = med.administrationTable[i, row];
                // Old listeners are removed first, so reusing this line for another row or
                // medication does not also write edits into the previous one.
                this.daysInputFields[i].onValueChanged.RemoveAllListeners();
                int newI = i; // due to lambda issue with passed variable
                // Each listener captures its own column copy; capturing i directly would give
                // every listener the loop's final value, ADMIN_TAB_COLS.
                this.daysInputFields[i].onValueChanged.AddListener((string s) => { UpdateCell(med, newI, row, s); });
                daysInputFields[i].interactable = canEdit;
            }
        }

        protected void UpdateCell(AU_PBS_Regular_ChartedMedication med, int i, int row, string s)
        {
            med.administrationTable[i, row] = s;
        }

    }
}
