using EvleNor;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SydaNex
{
    /// <summary>
    /// Each direct child must be a Toggle whose name ends in "[label]". That label is what gets
    /// reported when the toggle is on.
    /// </summary>
    public class ExtraCommentsReporter : MonoBehaviour
    {
        public InstructionsLabelForm instructionsLabelForm;
        // Start is called before the first frame update
        void Start()
        {
            // Find all the childen in this tranform
            // Add a ToggleChanged event to each of them that updates the listing of String 
            for(int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                Toggle t = child.gameObject.GetComponent<Toggle>();
                if(t == null)
                {
                    Debug.LogError(child.name + " doesn't have a toggle component!");
                    continue;
                }

                // Any toggle change rebuilds the whole label list instead of adding or removing
                // one label.
                t.onValueChanged.AddListener(delegate (bool b) {
                    ProcessCheckedLabels();
                });
            }
        }

        public void ProcessCheckedLabels()
        {
            /* Take all the toggles, and check if they are on or off
             * If it is on, add the [text] to the list, and feed that to the instructionsLabelForm
             */
            List<string> labelsToUse = new List<string>();

            for(int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                Toggle t = child.gameObject.GetComponent<Toggle>();
                if(t == null)
                {
                    Debug.LogError(child.name + " doesn't have a toggle component!");
                    continue;
                }

                if (t.isOn)
                {
                    // Takes the text between the first '[' and the final character. For example,
                    // "Opt[Fridge]" gives "Fridge".
                    string newLabel = t.name.Substring(t.name.IndexOf("[") + 1, t.name.Length - 2 - t.name.IndexOf("["));
                    labelsToUse.Add(newLabel);
                }
            }

            // Labels are passed in child order, ticked children only. The list is empty when none
            // are on.
            instructionsLabelForm.SetLabels(labelsToUse);
        }
    }
}
