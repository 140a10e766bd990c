/*
 * Builds one row for a charted observation, either editable or read-only. SetupForm fills each
 * input field from the observation, then attaches change listeners that parse the typed text and
 * write it straight back into the observation. The Set* helpers format a value into its field and
 * tint the field's background by threshold bands; both setup and the listeners call them. In
 * read-only mode, hidden readings are blanked. The delete button removes the observation from the
 * NPC's keyed collection and destroys the row, and Update moves selection between the first three
 * fields on Tab while the shared TabBehaviour is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaNex
{
    public class EditObservationForm : MonoBehaviour
    {
        public InputField dateInput;
        public InputField timeInput;
        public InputField respiratoryRate;
        public InputField O2Sat;
        public InputField O2Flow;
        public InputField BPSystolic;
        public InputField BPDiastolic;
        public InputField heartRate;
        public InputField temperature;
        public InputField consciousness;
        public Button deleteButton;

        public void SetupForm(ChartedObservation obs, HospitalPatientNPC npc, bool canEdit)
        {

            // Listeners are cleared before any text is assigned. Setting InputField.text fires
            // onValueChanged, so the initial fill does not write back. A repeated SetupForm on the
            // same form also does not leave old lambdas writing into a previous observation.
            dateInput.onValueChanged.RemoveAllListeners();
            timeInput.onValueChanged.RemoveAllListeners();
            respiratoryRate.onValueChanged.RemoveAllListeners();
            O2Sat.onValueChanged.RemoveAllListeners();
            O2Flow.onValueChanged.RemoveAllListeners();
            BPSystolic.onValueChanged.RemoveAllListeners();
            BPDiastolic.onValueChanged.RemoveAllListeners();
            heartRate.onValueChanged.RemoveAllListeners();
            temperature.onValueChanged.RemoveAllListeners();
            consciousness.onValueChanged.RemoveAllListeners();

            //NOTE: This was added so inputs can still be read but not written to
            if (!canEdit)
            {
                // Each placeholder graphic is hidden and then its reference dropped, so an empty
                // field shows nothing instead of hint text. Because the reference is gone, a later
                // SetupForm with canEdit true on the same form does not bring the placeholders
                // back.
                if (dateInput.placeholder != null) dateInput.placeholder.enabled = false;
                if (timeInput.placeholder != null) timeInput.placeholder.enabled = false;
                if (respiratoryRate.placeholder != null) respiratoryRate.placeholder.enabled = false;
                if (O2Sat.placeholder != null) O2Sat.placeholder.enabled = false;
                if (O2Flow.placeholder != null) O2Flow.placeholder.enabled = false;
                if (BPSystolic.placeholder != null) BPSystolic.placeholder.enabled = false;
                if (BPDiastolic.placeholder != null) BPDiastolic.placeholder.enabled = false;
                if (heartRate.placeholder != null) heartRate.placeholder.enabled = false;
                if (temperature.placeholder != null) temperature.placeholder.enabled = false;
                if (consciousness.placeholder != null) consciousness.placeholder.enabled = false;

                dateInput.placeholder = null;
                timeInput.placeholder = null;
                respiratoryRate.placeholder = null;
                O2Sat.placeholder = null;
                O2Flow.placeholder = null;
                BPSystolic.placeholder = null;
                BPDiastolic.placeholder = null;
                heartRate.placeholder = null;
                temperature.placeholder = null;
                consciousness.placeholder = null;
            }

            if (deleteButton is object)
                deleteButton.onClick.RemoveAllListeners();


            // Edit mode shows the integer daysSince so it can be typed over and parsed back
            // through SetDaysSince; read-only mode shows the observation's date string instead.
            if (canEdit)
                dateInput.text = obs.daysSince.ToString();
            else
                dateInput.text = obs.date;

            timeInput.text = obs.time;

            // Listeners are attached only after the initial text is set. Text that fails
            // ValidateAsInt leaves the stored value unchanged.
            dateInput.onValueChanged.AddListener((string s) =>
            {
                int val = 0;
                if (FormValidation.ValidateAsInt(s, out val))
                    obs.SetDaysSince(val);
            });
            timeInput.onValueChanged.AddListener((string s) =>
            {
                // Time is stored exactly as typed, with no validation.
                obs.time = s;
            });


            // In read-only mode a hidden reading is not written, and its field is cleared and
            // untinted.
            if (canEdit || obs.respiratoryRate.IsVisible())
                SetRespiratoryRate(obs.respiratoryRate.f);
            else
                ClearField(respiratoryRate);

            respiratoryRate.onValueChanged.AddListener((string s) =>
            {
                float val = 0;
                // Each accepted value is stored and the field is then retinted. While the user
                // types, the text stays as typed; it is formatted when set up again.
                if (FormValidation.ValidateAsFloat(s, out val))
                {
                    obs.respiratoryRate.f = val;
                    SetRespiratoryRate(val);
                }
            });

            if (canEdit || obs.O2Sat.IsVisible())
                SetO2Sat(obs.O2Sat.f);
            else
                ClearField(O2Sat);

            O2Sat.onValueChanged.AddListener((string s) =>
            {
                float val = 0;
                if (FormValidation.ValidateAsFloat(s, out val))
                {
                    obs.O2Sat.f = val;
                    SetO2Sat(val);
                }
            });

            if (canEdit || obs.O2Flow.IsVisible())
                SetO2Flow(obs.O2Flow.f);
            else
                ClearField(O2Flow);

            O2Flow.onValueChanged.AddListener((string s) =>
            {
                float val = 0;
                if (FormValidation.ValidateAsFloat(s, out val))
                {
                    obs.O2Flow.f = val;
                    SetO2Flow(val);
                }
            });

            // Both blood pressure fields share one visibility check on bloodPressure, so systolic
            // and diastolic are shown or blanked together.
            if (canEdit || obs.bloodPressure.IsVisible())
                SetBPSystolic(obs.bloodPressure.systolic);
            else
                ClearField(BPSystolic);

            BPSystolic.onValueChanged.AddListener((string s) =>
            {
                int val = 0;
                if (FormValidation.ValidateAsInt(s, out val))
                {
                    obs.bloodPressure.systolic = val;
                    SetBPSystolic(val);
                }
            });

            // Diastolic text is written directly and never tinted, unlike systolic; its listener
            // only stores the parsed int.
            if (canEdit || obs.bloodPressure.IsVisible())
                BPDiastolic.text = obs.bloodPressure.diastolic.ToString();
            else
                BPDiastolic.text = string.Empty;

            BPDiastolic.onValueChanged.AddListener((string s) =>
            {
                int val = 0;
                if (FormValidation.ValidateAsInt(s, out val))
                {
                    obs.bloodPressure.diastolic = val;
                }
            });

            if (canEdit || obs.heartRate.IsVisible())
                SetHeartRate(obs.heartRate.f);
            else
                ClearField(heartRate);

            heartRate.onValueChanged.AddListener((string s) =>
            {
                float val = 0;
                if (FormValidation.ValidateAsFloat(s, out val))
                {
                    obs.heartRate.f = val;
                    SetHeartRate(val);
                }
            });

            if (canEdit || obs.temperature.IsVisible())
                SetTemperature(obs.temperature.f);
            else
                ClearField(temperature);

            temperature.onValueChanged.AddListener((string s) =>
            {
                float val = 0;
                if (FormValidation.ValidateAsFloat(s, out val))
                {
                    obs.temperature.f = val;
                    SetTemperature(val);
                }
            });

            if (canEdit || obs.consciousness.IsVisible())
                SetConsciousness(obs.consciousness.i);
            else
                ClearField(consciousness);

            consciousness.onValueChanged.AddListener((string s) =>
            {
                int val = 0;
                // Only whole numbers from 1 to 4 pass, so a typed 0 or 5 is neither stored nor
                // re-tinted.
                if (FormValidation.ValidateAsInt(s, out val, min: 1, max: 4))
                {
                    obs.consciousness.i = val;
                    SetConsciousness(val);
                }
            });

            // The key is obs.GetHashCode(), the same key EditObservationsPopulator.AddNew uses
            // when it adds an observation. The row destroys its own GameObject and the list is not
            // rebuilt.
            deleteButton?.onClick.AddListener(() =>
            {
                npc.chartedObservations.Remove(obs.GetHashCode());
                Destroy(gameObject);
            });

            // In read-only mode every field becomes non-interactable but keeps its text readable,
            // and the delete button is both disabled and hidden.
            dateInput.interactable = canEdit;
            timeInput.interactable = canEdit;
            respiratoryRate.interactable = canEdit;
            O2Sat.interactable = canEdit;
            O2Flow.interactable = canEdit;
            BPDiastolic.interactable = canEdit;
            BPSystolic.interactable = canEdit;
            heartRate.interactable = canEdit;
            temperature.interactable = canEdit;
            consciousness.interactable = canEdit;

            if (deleteButton != null)
            {
                deleteButton.interactable = canEdit;
                deleteButton.gameObject.SetActive(canEdit);
            }
        }
        /// <summary>
        /// These four tints plus white are the only colours the Set* helpers apply to field
        /// backgrounds, graded emergency, high, moderate, low and normal.
        /// </summary>
        UnityEngine.Color emergencyColor = new Color(0.77f, 0.76f, 0.87f);
        UnityEngine.Color highRiskColor = new Color(0.93f, 0.79f, 0.68f);
        UnityEngine.Color moderateRiskColor = new Color(0.94f, 0.89f, 0.74f);
        UnityEngine.Color lowRiskColor = new Color(0.95f, 0.97f, 0.69f);
        UnityEngine.Color normalColor = UnityEngine.Color.white;

        /// <summary>
        /// Text is rewritten, rounded to a whole number, only while the field is unfocused. The
        /// bands are tested from the top down and then the low ones, so the first match wins. For
        /// example, 36 gives emergency, 22 low risk, 6 high risk and 4 emergency, while anything
        /// from 9 up to just under 20 stays white.
        /// </summary>
        private void SetRespiratoryRate(float f)
        {
            if (!respiratoryRate.isFocused) respiratoryRate.text = f.ToString("f0");
            //Scoring for Respiratory Rate per the MEWS
            if (f >= 35f) SetFieldColor(respiratoryRate, emergencyColor);

            else if (f >= 30f) SetFieldColor(respiratoryRate, highRiskColor);
            else if (f >= 25f) SetFieldColor(respiratoryRate, moderateRiskColor);
            else if (f >= 20f) SetFieldColor(respiratoryRate, lowRiskColor);

            else if (f <= 4f) SetFieldColor(respiratoryRate, emergencyColor);
            else if (f < 9f) SetFieldColor(respiratoryRate, highRiskColor);

            else SetFieldColor(respiratoryRate, normalColor);
        }
        /// <summary>
        /// Only low saturation is graded, and the value is shown with one decimal. For example, 84
        /// gives emergency, 88 high, 91 moderate and 94 low, while anything above 94 stays white.
        /// </summary>
        private void SetO2Sat(float f)
        {
            if (!O2Sat.isFocused) O2Sat.text = f.ToString("f1");
            if (f <= 84f) SetFieldColor(O2Sat, emergencyColor);

            else if (f <= 89f) SetFieldColor(O2Sat, highRiskColor);
            else if (f <= 92f) SetFieldColor(O2Sat, moderateRiskColor);
            else if (f <= 94f) SetFieldColor(O2Sat, lowRiskColor);

            else SetFieldColor(O2Sat, normalColor);
        }
        /// <summary>
        /// Only high flow is graded, and it tops out at high risk. For example, 13 or more gives
        /// high, 10 to under 13 moderate and 7 to under 10 low, while anything below 7 stays white.
        /// </summary>
        private void SetO2Flow(float f)
        {
            if (!O2Flow.isFocused) O2Flow.text = f.ToString("f0");
            if (f >= 13f) SetFieldColor(O2Flow, highRiskColor);
            else if (f >= 10f) SetFieldColor(O2Flow, moderateRiskColor);
            else if (f >= 7f) SetFieldColor(O2Flow, lowRiskColor);
            else SetFieldColor(O2Flow, normalColor);
        }
        /// <summary>
        /// This helper rewrites the text without checking focus, so it also runs while the field is
        /// focused, and it takes a float although callers pass ints. High readings top out at high
        /// risk (200 or more). Low readings go further: 85 gives emergency, 95 high and 105
        /// moderate, while 110 up to under 160 stays white.
        /// </summary>
        private void SetBPSystolic(float f)
        {
            BPSystolic.text = f.ToString("f0");
            //Scoring for Blood Pressure per the MEWS
            if (f >= 200f) SetFieldColor(BPSystolic, highRiskColor);

            else if (f >= 170f) SetFieldColor(BPSystolic, moderateRiskColor);
            else if (f >= 160f) SetFieldColor(BPSystolic, lowRiskColor);

            else if (f < 90f) SetFieldColor(BPSystolic, emergencyColor);
            else if (f < 100f) SetFieldColor(BPSystolic, highRiskColor);
            else if (f < 110f) SetFieldColor(BPSystolic, moderateRiskColor);

            else SetFieldColor(BPSystolic, normalColor);
        }

        /// <summary>
        /// For example, 145 gives emergency, 120 moderate, 35 low risk and 25 emergency. Values
        /// above 40 and under 100 stay white, and 31 to 40 get only the low-risk tint.
        /// </summary>
        private void SetHeartRate(float f)
        {
            if (!heartRate.isFocused) heartRate.text = f.ToString("f0");
            //Scoring for Heart Rate per the MEWS
            if (f >= 140f) SetFieldColor(heartRate, emergencyColor);
            else if (f >= 130f) SetFieldColor(heartRate, highRiskColor);
            else if (f >= 110f) SetFieldColor(heartRate, moderateRiskColor);
            else if (f >= 100f) SetFieldColor(heartRate, lowRiskColor);

            else if (f <= 30f) SetFieldColor(heartRate, emergencyColor);
            else if (f <= 40f) SetFieldColor(heartRate, lowRiskColor);
            else SetFieldColor(heartRate, normalColor);
        }
        /// <summary>
        /// The value is shown with two decimals. Above 38.5 is moderate, above 38.0 up to 38.5 is
        /// low, and 35.4 or below is high. So 38.2 gives low risk and 36.8 stays white.
        /// </summary>
        private void SetTemperature(float f)
        {
            if (!temperature.isFocused) temperature.text = f.ToString("f2");

            //Scoring for Temperature per the MEWS
            if (f > 38.5f) SetFieldColor(temperature, moderateRiskColor);
            else if (f > 38.0f) SetFieldColor(temperature, lowRiskColor);

            else if (f <= 35.4f) SetFieldColor(temperature, highRiskColor);
            else SetFieldColor(temperature, normalColor);
        }
        /// <summary>
        /// The text is always rewritten. A value outside 1 to 4 leaves whatever tint the field
        /// already had.
        /// </summary>
        protected void SetConsciousness(int i)
        {
            consciousness.text = i.ToString();
            if (i == 4) SetFieldColor(consciousness, emergencyColor);
            else if (i == 3) SetFieldColor(consciousness, highRiskColor);
            else if (i == 2) SetFieldColor(consciousness, moderateRiskColor);
            else if (i == 1) SetFieldColor(consciousness, normalColor);
        }
        /// <summary>
        /// Tints the field's background Image, not its text.
        /// </summary>
        protected void SetFieldColor(InputField field, Color c)
        {
            field.image.color = c;
        }
        /// <summary>
        /// Used for hidden readings in read-only mode. It empties the text and resets the tint to
        /// white, so no colour from an earlier setup remains.
        /// </summary>
        private void ClearField(InputField field)
        {
            field.text = string.Empty;
            SetFieldColor(field, normalColor);
        }
        /// <summary>
        /// The shared TabBehaviour is disabled while this form is enabled and re-enabled when it is
        /// disabled.
        /// </summary>
        private void OnEnable()
        {
            TabBehaviour.instance.enabled = false;
        }
        private void OnDisable()
        {
            TabBehaviour.instance.enabled = true;
        }

        /// <summary>
        /// Tab cycles through date, time, respiratory rate and back to date; Tab from any other
        /// field is not handled here. Each branch disables TabBehaviour again, since another form's
        /// OnDisable may have re-enabled it.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (EventSystem.current.currentSelectedGameObject == dateInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(timeInput.gameObject);
                }
                else if (EventSystem.current.currentSelectedGameObject == timeInput.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(respiratoryRate.gameObject);
                }
                else if (EventSystem.current.currentSelectedGameObject == respiratoryRate.gameObject)
                {
                    TabBehaviour.instance.enabled = false;
                    EventSystem.current.SetSelectedGameObject(dateInput.gameObject);
                    // After wrapping back to the date field, control is handed to
                    // TabBehaviour.DoSelection, deferred to the end of the frame by the coroutine
                    // below.
                    StartCoroutine(TabBehaviourSelection());
                }
            }
        }

        /// <summary>
        /// WaitForEndOfFrame makes DoSelection run after this frame's selection change has been
        /// made.
        /// </summary>
        private IEnumerator TabBehaviourSelection()
        {
            yield return new WaitForEndOfFrame();
            TabBehaviour.instance.DoSelection();
        }
    }
}
