/*
 * Edit or view row for one laboratory result of a hospital patient. SetupForm fills the inputs
 * from the result and wires each input to write its changes straight back into that result, or
 * locks the inputs when editing is not allowed. While the form is enabled, it turns the shared tab
 * handler off and moves focus through its own fields in a fixed loop. MoveTo reorders the
 * patient's result list, and the form's place among its siblings, when one form is dropped onto
 * another.
 */
using System.Collections;
using System.Collections.Generic;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaNex
{
    public class EditLabResultForm : MonoBehaviour, IDraggableFormItem
    {
        public InputField dateInput;
        public InputField resultNameInput;
        public InputField resultValueInput;
        public Text resultText;
        public InputField resultUnitInput;
        public InputField resultRangeInput;
        public Button deleteButton;
        private HospitalPatientNPC currentNPC;
        private LaboratoryResult currentResult;

        public void SetupForm(LaboratoryResult result, HospitalPatientNPC npc, bool canEdit)
        {
            LaboratoryResult lr = result;

            currentNPC = npc;
            currentResult = result;

            // Old listeners are removed before the text is set and new ones are added only
            // afterwards. This way, filling the fields does not write back into a result, and
            // reusing the form does not stack handlers.
            dateInput.onValueChanged.RemoveAllListeners();
            resultNameInput.onValueChanged.RemoveAllListeners();
            resultValueInput.onValueChanged.RemoveAllListeners();
            resultUnitInput.onValueChanged.RemoveAllListeners();
            resultRangeInput.onValueChanged.RemoveAllListeners();
            deleteButton?.onClick.RemoveAllListeners();
            // Editable forms show the raw day count so it can be typed; read-only forms show the
            // formatted date.
            if(canEdit)
            {
                dateInput.text = lr.daysSinceTest.ToString();
            }
            else
            {
                dateInput.text = lr.date;
            }
            
            resultNameInput.text = lr.test;
            // Uses three decimals with invariant culture, so 4.5 shows as "4.500" with a dot in
            // any locale.
            resultValueInput.text = lr.result.ToString("f3", System.Globalization.CultureInfo.InvariantCulture);

            if (lr.isOutsideNormalRange() && resultText != null)
            {
                // Only turns the text red; no other color is set here.
                resultText.color = Color.red;
            }
            
            resultUnitInput.text = lr.unit;
            
            // Read-only ranges are wrapped in brackets, so "3.5-5.0" becomes "(3.5-5.0)". An empty
            // read-only range becomes a single space instead.
            if (!canEdit && lr.normalRange != "")
            {
                resultRangeInput.text = "(" + lr.normalRange + ")";
            } else {
                resultRangeInput.text = lr.normalRange;
            }

            if (!canEdit && lr.normalRange == "")
            {
                resultRangeInput.text = " ";
            }

            dateInput.onValueChanged.AddListener((string s) =>{
                
                int daysSince = 0;

                // Text that does not parse leaves the stored value as it was, so a half-typed
                // entry does not reset it.
                if (FormValidation.ValidateAsInt(s, out daysSince))
                {
                    lr.SetDaysSinceTest(daysSince);
                }
            });

            resultNameInput.onValueChanged.AddListener((string s) =>{
                lr.test = s;
            });

            resultValueInput.onValueChanged.AddListener((string s) =>{

                float n;

                if (FormValidation.ValidateAsFloat(s, out n))
                {
                    lr.result = n;
                }
            });

            resultUnitInput.onValueChanged.AddListener((string s) =>{
                lr.unit = s;
            });

            resultRangeInput.onValueChanged.AddListener((string s) =>{
                lr.SetNormalRange(s);
            });

            deleteButton?.onClick.AddListener(() =>
            {
                // The patient's results are keyed by the result's hash code, the same key MoveTo
                // uses when reinserting.
                npc.laboratoryResults.Remove(result.GetHashCode());
                GameObject.Destroy(gameObject);
            });

            resultNameInput.interactable = canEdit;
            resultValueInput.interactable = canEdit;
            resultUnitInput.interactable = canEdit;
            resultRangeInput.interactable = canEdit;
            dateInput.interactable = canEdit;

            if (deleteButton != null)
            {
                deleteButton.interactable = canEdit;
                deleteButton.gameObject.SetActive(canEdit);
            }
        }

        void OnEnable()
        {
            // TabBehaviour is a shared instance. It stays off while this form is enabled and is
            // turned back on when the form is disabled.
            TabBehaviour.instance.enabled = false;
        }

        void OnDisable()
        {
            TabBehaviour.instance.enabled = true;
        }

        void Update()
        {
            // Tab moves focus through date, name, value, unit, range and back to date. If any
            // other object is selected, nothing happens.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (EventSystem.current.currentSelectedGameObject == dateInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(resultNameInput.gameObject);
                }
                else if (EventSystem.current.currentSelectedGameObject == resultNameInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(resultValueInput.gameObject);

                }
                else if (EventSystem.current.currentSelectedGameObject == resultValueInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(resultUnitInput.gameObject);

                }
                else if (EventSystem.current.currentSelectedGameObject == resultUnitInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(resultRangeInput.gameObject);

                }
                else if (EventSystem.current.currentSelectedGameObject == resultRangeInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(dateInput.gameObject);
                    // On wrapping back to the date field, the shared tab handler is asked to run
                    // its selection after the frame ends.
                    StartCoroutine(TabBehaviourSelection());
                }
            }
        }

        IEnumerator TabBehaviourSelection()
        {
            yield return new WaitForEndOfFrame();
            TabBehaviour.instance.DoSelection();
        }

        public void MoveTo(IDraggableFormItem f)
        {
            Debug.Log("moving to ");
            int index = -1;
            int newIndex = -1;
            EditLabResultForm newParent = f as EditLabResultForm;
            
            // Both positions are found by reference in one pass over the list.
            for (int i = 0; i < currentNPC.laboratoryResults.Count; i++)
            {
                if (currentNPC.laboratoryResults[i] == currentResult)
                {
                    index = i;
                }

                if (currentNPC.laboratoryResults[i] == newParent.currentResult)
                {
                    newIndex = i;
                }
            }

            // The remove happens before the insert, using positions from the original list. With
            // results A, B, C, moving C onto A gives index 2 and newIndex 0, so the list becomes
            // C, A, B; moving A onto C gives B, C, A. The form's sibling index is then set to
            // newIndex.
            if (newIndex > -1)
            {
                currentNPC.laboratoryResults.RemoveAt(index);
                currentNPC.laboratoryResults.Insert(newIndex, currentResult.GetHashCode(), currentResult);
                transform.SetSiblingIndex(newIndex);
            }
        }
    }
}
