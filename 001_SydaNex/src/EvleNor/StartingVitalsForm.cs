/*
 * Edits an npc's starting vitals and, for pharmacy patients, which attachments are on. SetupForm
 * first strips every listener from the form's controls so it can be rebound to another npc. It
 * then writes formatted values into the fields and sets toggle states from the attachments. Only
 * after that does it register listeners, so populating the form does not write back into the npc.
 * Text listeners use onValueChanged, so every keystroke that yields a valid float is stored at
 * once. Toggle listeners set the attachment's isAttached and call Apply on the patient.
 */
using I2.Loc;
using SydaNex;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
	public class StartingVitalsForm : MonoBehaviour
	{
		//editor set
		public InputField heightInput;
		public InputField weightInput;
		public InputField temperatureInput;
		public InputField heartRateInput;
		public InputField respiratoryRateInput;
		public InputField spo2Input;
		public InputField bpSystolicInput;
		public InputField bpDiastolicInput;
		public InputField breathlessnessInput;
		public InputField painInput;
		public InputField deliriumInput;
		public InputField coughingInput;
		public InputField coughFreqInput;
		public Toggle coughIsWetToggle;

		public Toggle pulseOximeterToggle;
		public Toggle bloodPressureCuffToggle;
		public Toggle intubationMouthPieceToggle;
		public Toggle oxygenMaskToggle;
		public Toggle surgicalMaskToggle;
		public Toggle faceShieldToggle;
		public Toggle IVCannulaToggle;
		public Toggle ECGProbe1Toggle;

		private void Start()
		{
			// Only logs when a reference is unset; a missing control still throws later in
			// SetupForm.
			if (!heightInput ||
			    !weightInput ||
			    !temperatureInput ||
			    !heartRateInput ||
			    !respiratoryRateInput ||
			    !spo2Input ||
			    !bpSystolicInput ||
			    !bpDiastolicInput ||
			    !breathlessnessInput ||
			    !painInput ||
			    !deliriumInput ||
			    !coughingInput ||
			    !pulseOximeterToggle ||
			    !bloodPressureCuffToggle ||
			    !intubationMouthPieceToggle ||
			    !oxygenMaskToggle ||
			    !surgicalMaskToggle ||
			    !faceShieldToggle ||
			    !IVCannulaToggle ||
			    !ECGProbe1Toggle)
			{
				Debug.LogError("StartingVitalsForm::Missing an input field that must be set in the inspector!");
			}
		}

		public void SetupForm(Conversationalist npc)
		{
			// Returning here leaves the controls bound to whichever npc was set up before.
			if (npc == null || npc.vitals == null)
			{
				Debug.LogError("StartingVitalsForm::SetupForm::Null npc or npc vitals given!?");
				return;
			}

			//clear all events
			heightInput.onValueChanged.RemoveAllListeners();
			weightInput.onValueChanged.RemoveAllListeners();
			temperatureInput.onValueChanged.RemoveAllListeners();
			heartRateInput.onValueChanged.RemoveAllListeners();
			respiratoryRateInput.onValueChanged.RemoveAllListeners();
			spo2Input.onValueChanged.RemoveAllListeners();
			bpSystolicInput.onValueChanged.RemoveAllListeners();
			bpDiastolicInput.onValueChanged.RemoveAllListeners();
			breathlessnessInput.onValueChanged.RemoveAllListeners();
			painInput.onValueChanged.RemoveAllListeners();
			deliriumInput.onValueChanged.RemoveAllListeners();
			coughingInput.onValueChanged.RemoveAllListeners();
			coughFreqInput.onValueChanged.RemoveAllListeners();
			coughIsWetToggle.onValueChanged.RemoveAllListeners();

			pulseOximeterToggle.onValueChanged.RemoveAllListeners();
			bloodPressureCuffToggle.onValueChanged.RemoveAllListeners();
			intubationMouthPieceToggle.onValueChanged.RemoveAllListeners();
			oxygenMaskToggle.onValueChanged.RemoveAllListeners();
			surgicalMaskToggle.onValueChanged.RemoveAllListeners();
			faceShieldToggle.onValueChanged.RemoveAllListeners();
			IVCannulaToggle.onValueChanged.RemoveAllListeners();
			ECGProbe1Toggle.onValueChanged.RemoveAllListeners();

			// Values are shown rounded to the given decimals. For example, a height of 172.6
			// displays "173", but the stored 172.6 is only replaced if the user then edits the
			// field.
			heightInput.text = npc.startingVitals.height.ToString("f0");
			weightInput.text = npc.startingVitals.weight.ToString("f0");
			temperatureInput.text = npc.startingVitals.temperature.ToString("F1");
			heartRateInput.text = npc.startingVitals.heartRate.ToString("F1");
			respiratoryRateInput.text = npc.startingVitals.respiratoryRate.ToString("F0");
			spo2Input.text = npc.startingVitals.SpO2.ToString("F2");
			bpSystolicInput.text = npc.startingVitals.BPsystolic.ToString("F0");
			bpDiastolicInput.text = npc.startingVitals.BPdiastolic.ToString("F0");
			breathlessnessInput.text = npc.startingVitals.breathlessness.ToString("F2");
			painInput.text = npc.startingVitals.pain.ToString("F2");
			breathlessnessInput.text = npc.startingVitals.breathlessness.ToString("F2");
			coughingInput.text = npc.startingVitals.cough.ToString("F2");
			coughFreqInput.text = npc.startingVitals.coughFreq.ToString("F2");
			// Set before its listener is added, so this does not call SetCoughIsWet.
			coughIsWetToggle.isOn = npc.startingVitals.coughIsWet;
			deliriumInput.text = npc.startingVitals.delirium.ToString("F2");

			// For any other Conversationalist, the attachment toggles keep their previous isOn
			// state and have no listeners, since those were removed above.
			PharmacyPatientNPC patientNPC = npc as PharmacyPatientNPC;
			if (patientNPC != null)
			{
				// Each lambda captures this iteration's attachment; a C# 5 or later foreach
				// variable is fresh per iteration, so each toggle drives its own attachment. If
				// two attachments share a type, both listeners go on the same toggle and its isOn
				// reflects the last one.
				foreach (Attachment attachment in patientNPC.attachments)
				{
					switch (attachment.type)
					{
						case Attachment.Types.PulseOximeter:
							// isOn is set before AddListener, so loading the state does not call
							// Apply.
							pulseOximeterToggle.isOn = attachment.isAttached;
							pulseOximeterToggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						case Attachment.Types.BloodPressureCuff:
							bloodPressureCuffToggle.isOn = attachment.isAttached;
							bloodPressureCuffToggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						case Attachment.Types.OxygenMask:
							oxygenMaskToggle.isOn = attachment.isAttached;
							oxygenMaskToggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						case Attachment.Types.IntubationMouthpiece:
							intubationMouthPieceToggle.isOn = attachment.isAttached;
							intubationMouthPieceToggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						case Attachment.Types.SurgicalMask:
							surgicalMaskToggle.isOn = attachment.isAttached;
							surgicalMaskToggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						case Attachment.Types.FaceShield:
							faceShieldToggle.isOn = attachment.isAttached;
							faceShieldToggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						case Attachment.Types.IVCannula:
							IVCannulaToggle.isOn = attachment.isAttached;
							IVCannulaToggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						case Attachment.Types.ECGProbe1:
							ECGProbe1Toggle.isOn = attachment.isAttached;
							ECGProbe1Toggle.onValueChanged.AddListener(delegate(bool b)
							{
								attachment.isAttached = b;
								attachment.Apply(patientNPC);
							});
							break;
						default:
							// An attachment of an unlisted type gets no toggle and stays as it is.
							Debug.LogError("StartingVitalsForm::Undefined attachment " + attachment.type);
							break;
					}
				}
			}


			// When ValidateAsFloat reports failure, the stored value keeps its last valid value
			// and the field text is left as typed. Partial input therefore does not reset
			// anything.
			heightInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.height = value;
				}
			});
			weightInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.weight = value;
				}
			});
			temperatureInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.temperature = value;
				}
			});
			heartRateInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.heartRate = value;
				}
			});
			respiratoryRateInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.respiratoryRate = value;
				}
			});
			spo2Input.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.SpO2 = value;
				}
			});
			bpSystolicInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.BPsystolic = value;
				}
			});
			bpDiastolicInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.BPdiastolic = value;
				}
			});
			breathlessnessInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.breathlessness = value;
				}
			});
			painInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.pain = value;
				}
			});
			deliriumInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.delirium = value;
				}
			});
			coughingInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.cough = value;
				}
			});
			coughFreqInput.onValueChanged.AddListener(delegate(string s)
			{
				float value;
				if (FormValidation.ValidateAsFloat(s, out value))
				{
					npc.startingVitals.coughFreq = value;
				}
			});
			// Goes through SetCoughIsWet rather than assigning the field, unlike the text inputs.
			coughIsWetToggle.onValueChanged.AddListener(delegate(bool b)
			{
				npc.startingVitals.SetCoughIsWet(b);
			});
		}
	}
}
