/*
 * Drives one patient-note row. SetupForm fills the date, time and note fields, then attaches
 * listeners that write edits straight back into the PatientNote. The delete button removes the
 * note from the NPC's list by reference and destroys the row. Read-only mode shows the date string
 * and locks every field, and Tab cycles date, time and note while the shared TabBehaviour is
 * disabled.
 */
using System.Collections;
using System.Collections.Generic;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using static UnityEngine.EventSystems.EventSystem;

namespace SydaNex
{
    public class EditPatientNoteForm : MonoBehaviour
    {
        public InputField dateInput;
        public InputField timeInput;
        public InputField noteInput;
        public Button deleteButton;

        public void SetupForm(PatientNote note, HospitalPatientNPC npc, bool canEdit)
        {
            // Clearing listeners before the text is assigned stops the initial fill from writing
            // back. It also stops listeners from an earlier setup writing into another note.
            dateInput.onValueChanged.RemoveAllListeners();
            timeInput.onValueChanged.RemoveAllListeners();
            noteInput.onValueChanged.RemoveAllListeners();

            if (deleteButton is object)
                deleteButton.onClick.RemoveAllListeners();



            // Edit mode shows the integer daysSince for re-entry through SetDaysSince; read-only
            // mode shows the date string.
            if (canEdit)
                dateInput.text = note.daysSince.ToString();
            else
                dateInput.text = note.date;
            timeInput.text = note.time;
            noteInput.text = note.note;

            dateInput.onValueChanged.AddListener((string s) => 
            { 
                int val = 0;
                if(FormValidation.ValidateAsInt(s, out val))
                    note.SetDaysSince(val);
            });
            // Time and note text are stored exactly as typed, with no validation.
            timeInput.onValueChanged.AddListener((string s) => { note.time = s; });
            noteInput.onValueChanged.AddListener((string s) => { note.note = s; });

            deleteButton?.onClick.AddListener(() => 
            {
                npc.patientNotes.Remove(note);
                Destroy(gameObject);
            });

            dateInput.interactable = canEdit;
            timeInput.interactable = canEdit;
            noteInput.interactable = canEdit;
            if(deleteButton != null)
            {
                deleteButton.interactable = canEdit;
                deleteButton.gameObject.SetActive(canEdit);
            }
        }
        private void OnEnable()
        {
            TabBehaviour.instance.enabled = false;
        }
        private void OnDisable()
        {
            TabBehaviour.instance.enabled = true;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (current.currentSelectedGameObject == dateInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    current.SetSelectedGameObject(timeInput.gameObject);
                }
                else if (current.currentSelectedGameObject == timeInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    current.SetSelectedGameObject(noteInput.gameObject);
                }
                else if (current.currentSelectedGameObject == noteInput.gameObject)
                {
                    // Wrapping from the note back to the date field hands control to
                    // TabBehaviour.DoSelection at the end of the frame.
                    TabBehaviour.instance.enabled = false;
                    current.SetSelectedGameObject(dateInput.gameObject);
                    StartCoroutine(TabBehaviourSelection());
                }
            }
        }

        private IEnumerator TabBehaviourSelection()
        {
            yield return new WaitForEndOfFrame();
            TabBehaviour.instance.DoSelection();
        }

    }
}
