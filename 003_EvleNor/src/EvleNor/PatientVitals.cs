/*
 * Holds one patient's vital signs and moves them toward new values over time. ApplyModifier turns
 * a VitalsModifier into a Set call (absolute target) or an Adjust call (relative change), each of
 * which installs a FloatInterpolaterer from the current value to the target. ApplyTimeToVitals
 * must then be called repeatedly to copy each interpolator's current value into its field, raise a
 * Globals.scenario event named npcid plus a suffix, and forward some values to the NPC's Animator
 * and InteractiveNPC. LoadFromXml and ToXml use the same attribute names, and Clone copies the
 * stored values.
 */
using UnityEngine;
using EvleNor.Helpers;
using EvleNor;
using System.Xml;
using System.Globalization;
using System.Dynamic;

namespace EvleNor
{
	public class PatientVitals {
		/// <summary>
		/// Prefix of every event name sent from here, so with the default the heart rate event is
		/// "IDX.heartrate".
		/// </summary>
		public string npcid = "IDX";
		public float temperature = 37.0f;
		/// <summary>
		/// Each interpolator is non-null only while its vital is changing; ApplyTimeToVitals clears
		/// it once the target is reached.
		/// </summary>
		public FloatInterpolaterer temperatureInterpolator;
		public float BPsystolic = 115.0f;
		public FloatInterpolaterer bpSystolicInterpolator;
		public float BPdiastolic = 75.0f;
		public FloatInterpolaterer bpDiastolicInterpolator;
		public float respiratoryRate = 14.0f;
		public FloatInterpolaterer respiratoryRateInterpolator;
		public float heartRate = 70.0f;
		public FloatInterpolaterer heartRateInterpolator;
		/// <summary>
		/// Kept as a fraction rather than a percentage: the SpO2 Set and Adjust methods clamp their
		/// targets to 0..1.
		/// </summary>
		public float SpO2 = 0.96f;
		public FloatInterpolaterer SpO2Interpolator;
		/// <summary>
		/// Height and weight have no interpolators; SetHeight and SetWeight change them at once.
		/// </summary>
		public float height = 170.0f;
		public float weight = 70.0f;
		public float pain = 0.0f;
		public FloatInterpolaterer painInterpolator;
		public float breathlessness = 0.0f;
		public FloatInterpolaterer breathlessnessInterpolator;
		public float delirium = 0.0f;
		public FloatInterpolaterer deliriumInterpolator;
		public float cough = 0.0f;
		public FloatInterpolaterer coughInterpolator;
		public float coughFreq = 0.0f;
		public FloatInterpolaterer coughFreqInterpolator;
		public bool coughIsWet;
		protected float targetAnger; // Amount of anger to express (Or happy, if happiness.)
		protected float targetHappiness = 0.0f; // Amount of happiness to encourage.

		// Track the npc's animator so we can set parameters.
		protected Animator animator;
		
		/// <summary>
		/// The animator may be null; every use below checks it first, and the cough values go to
		/// the InteractiveNPC on the animator's GameObject.
		/// </summary>
		public PatientVitals (Animator a)
		{
			animator = a;
		}


		/// <summary>
		/// Each block reads its interpolator's value at the current time, stores it and raises an
		/// event on every call while the interpolator exists, so listeners see intermediate values
		/// as well as the final one. The interpolator is dropped only when the returned value
		/// equals endValue exactly; after that the vital stays put and raises no events until a new
		/// Set or Adjust call.
		/// </summary>
		public void ApplyTimeToVitals() {
			if (temperatureInterpolator != null) {
				temperature = temperatureInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".temperature", temperature);
				if (temperature == temperatureInterpolator.endValue) {
					temperatureInterpolator = null;
				}
			}
			if (bpSystolicInterpolator != null) {
				BPsystolic = bpSystolicInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".bpsystolic", BPsystolic);
				if (BPsystolic == bpSystolicInterpolator.endValue) {
					bpSystolicInterpolator = null;
				}
			}
			if (bpDiastolicInterpolator != null) {
				BPdiastolic = bpDiastolicInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".bpdiastolic", BPdiastolic);
				if (BPdiastolic == bpDiastolicInterpolator.endValue) {
					bpDiastolicInterpolator = null;
				}
			}
			if (respiratoryRateInterpolator != null) {
				respiratoryRate = respiratoryRateInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".respiratoryrate", respiratoryRate);
				if (respiratoryRate == respiratoryRateInterpolator.endValue) {
					respiratoryRateInterpolator = null;
				}
			}
			if (heartRateInterpolator != null) {
				heartRate = heartRateInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".heartrate", heartRate);
				if (heartRate == heartRateInterpolator.endValue) {
					heartRateInterpolator = null;
				}
			}
			if (SpO2Interpolator != null) {
				SpO2 = SpO2Interpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".spo2", SpO2);
				if (SpO2 == SpO2Interpolator.endValue) {
					SpO2Interpolator = null;
				}
			}
			if (painInterpolator != null) {
				pain = painInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".pain", pain);
				if (pain == painInterpolator.endValue) {
					painInterpolator = null;
                }
                // Pain, delirium and breathlessness also drive Animator float parameters of the
                // same names, updated only while they are changing.
                if (animator != null)
                {
                    animator.SetFloat("pain", pain);
                }
			}
			if (deliriumInterpolator != null) {
				delirium = deliriumInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".delirium", delirium);
				if (delirium == deliriumInterpolator.endValue) {
					deliriumInterpolator = null;
                }
                if (animator != null)
                {
                    animator.SetFloat("delirium", delirium);
                }
			}
			if (breathlessnessInterpolator != null) {
				breathlessness = breathlessnessInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".breathlessness", breathlessness);
				if (breathlessness == breathlessnessInterpolator.endValue) {
					breathlessnessInterpolator = null;
                }
                if (animator != null)
                {
                    animator.SetFloat("breathlessness", breathlessness);
                }
			}
			if (coughInterpolator != null) {
				cough = coughInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".cough", cough);
				if (cough == coughInterpolator.endValue) {
					coughInterpolator = null;
				}
                if (animator != null)
                {
                    // Cough severity goes to the InteractiveNPC component instead of an Animator
                    // parameter.
                    animator.gameObject.GetComponent<InteractiveNPC>().coughSeverity = cough;
                }
			}
			if (coughFreqInterpolator != null) {
				coughFreq = coughFreqInterpolator.CurrentValue ();
				Globals.scenario.NotifyEvents (npcid + ".cough_freq", coughFreq);
				if (coughFreq == coughFreqInterpolator.endValue) {
					coughFreqInterpolator = null;
                }
                if (animator != null)
                {
                    InteractiveNPC npc = animator.gameObject.GetComponent<InteractiveNPC>();
                    // An NPC not yet coughing is started with the current frequency, wetness and
                    // severity; one already coughing has those three values overwritten in place.
                    if (!npc.IsCoughing())
                    {
                        npc.SetCoughing(coughFreq, coughIsWet, cough);
                    } else {
                        npc.coughFreq = coughFreq;
                        npc.coughSeverity = cough;
                        npc.coughIsWet = coughIsWet;
                }
				}
			}
		}
		
		/// <summary>
		/// overrideValues decides whether modifierAmount is the new absolute value (Set) or a delta
		/// from the current value (Adjust); modifierTime is the transition length handed to the
		/// interpolator. A null modifier is ignored.
		/// </summary>
		public void ApplyModifier(VitalsModifier modifier)
		{
			if (modifier != null)
			{
				switch (modifier.vitalSign)
				{
				case VitalsModifier.Vitals.O2:
					if (modifier.overrideValues)
						SetSpO2(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustSpO2(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.Temperature:
					if (modifier.overrideValues)
						SetTemperature(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustTemperature(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.HeartRate:
					if (modifier.overrideValues)
						SetHeartRate(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustHeartRate(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.RespiratoryRate:
					if (modifier.overrideValues)
						SetRespiratoryRate(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustRespiratoryRate(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.BPDiastolic:
					if (modifier.overrideValues)
						SetBPdiastolic(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustBPdiastolic(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.BPSystolic:
					if (modifier.overrideValues)
						SetBPsystolic(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustBPsystolic(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.Height:
					// Height and weight ignore overrideValues and modifierTime and always take
					// modifierAmount as the new value.
					SetHeight(modifier.modifierAmount); // No height modifiers ever.
					break;
				case VitalsModifier.Vitals.Weight:
					SetWeight(modifier.modifierAmount);
					break;
				case VitalsModifier.Vitals.Pain:
					if (modifier.overrideValues)
						SetPain(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustPain(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.Cough:
					if (modifier.overrideValues)
						SetCough(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustCough(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.CoughFreq:
					if (modifier.overrideValues)
						SetCoughFreq(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustCoughFreq(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.CoughIsWet:
					// The flag is carried in the float amount: 1.0 gives wet, while 0.5 or less
					// gives dry.
					SetCoughIsWet(modifier.modifierAmount > 0.5 ? true : false);
					break;
				case VitalsModifier.Vitals.Breathlessness:
					if (modifier.overrideValues)
						SetBreathlessness(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustBreathlessness(modifier.modifierAmount, modifier.modifierTime);
					break;
				case VitalsModifier.Vitals.Delirium:
					if (modifier.overrideValues)
						SetDelirium(modifier.modifierAmount, modifier.modifierTime);
					else
						AdjustDelirium(modifier.modifierAmount, modifier.modifierTime);
					break;
				default:
					Debug.LogError("PatientVitals::ApplyModifier::vitalSign default breakthrough? This shouldn't happen.");
					break;
				}
			}
		}

		/// <summary>
		/// Every Set and Adjust call replaces any interpolator already running for that vital and
		/// starts from the stored field, which holds the value last written by ApplyTimeToVitals.
		/// For example, heartRate 70 adjusted by 20 with time 10 gives an interpolator from 70 to
		/// 90 starting at Time.time.
		/// </summary>
		protected void AdjustTemperature(float amount, float time = 0.0f)
		{
			temperatureInterpolator = new FloatInterpolaterer(Time.time, time, temperature, temperature + amount);
		}
		
		/// <summary>
		/// Set uses amount itself as the end value; the start is still the current field.
		/// </summary>
		protected void SetTemperature(float amount, float time = 0.0f)
		{
			temperatureInterpolator = new FloatInterpolaterer(Time.time, time, temperature, amount);
		}
		
		protected void AdjustBPsystolic(float amount, float time = 0.0f)
		{
			bpSystolicInterpolator = new FloatInterpolaterer(Time.time, time, BPsystolic, BPsystolic + amount);
		}
		
		protected void SetBPsystolic(float amount, float time = 0.0f)
		{
			bpSystolicInterpolator = new FloatInterpolaterer(Time.time, time, BPsystolic, amount);
		}
		
		protected void AdjustBPdiastolic(float amount, float time = 0.0f)
		{
			bpDiastolicInterpolator = new FloatInterpolaterer(Time.time, time, BPdiastolic, BPdiastolic + amount);
		}
		
		protected void SetBPdiastolic(float amount, float time = 0.0f)
		{
			bpDiastolicInterpolator = new FloatInterpolaterer(Time.time, time, BPdiastolic, amount);
		}
		
		protected void AdjustRespiratoryRate(float amount, float time = 0.0f)
		{
			respiratoryRateInterpolator = new FloatInterpolaterer(Time.time, time, respiratoryRate, respiratoryRate + amount);
		}
		
		protected void SetRespiratoryRate(float amount, float time = 0.0f)
		{
			respiratoryRateInterpolator = new FloatInterpolaterer(Time.time, time, respiratoryRate, amount);
		}
		
		protected void AdjustHeartRate(float amount, float time = 0.0f)
		{
			heartRateInterpolator = new FloatInterpolaterer(Time.time, time, heartRate, heartRate + amount);
		}
		
		protected void SetHeartRate(float amount, float time = 0.0f)
		{
			heartRateInterpolator = new FloatInterpolaterer(Time.time, time, heartRate, amount);
		}
		
		/// <summary>
		/// Only the target is clamped: SpO2 0.96 adjusted by +0.1 targets 1.0, not 1.06.
		/// </summary>
		protected void AdjustSpO2(float amount, float time = 0.0f)
		{
			SpO2Interpolator = new FloatInterpolaterer(Time.time, time, SpO2, Mathf.Clamp(SpO2 + amount, 0.0f, 1.0f));
		}
		
		protected void SetSpO2(float amount, float time = 0.0f)
		{
			SpO2Interpolator = new FloatInterpolaterer(Time.time, time, SpO2, Mathf.Clamp(amount, 0.0f, 1.0f));
		}
		
		protected void SetHeight(float amount)
		{
			// Applied and announced immediately, with no interpolator.
			height = amount;
			Globals.scenario.NotifyEvents (npcid + ".height", amount);
		}
		
		protected void SetWeight(float amount)
		{
			weight = amount;
			Globals.scenario.NotifyEvents (npcid + ".weight", amount);
		}
		
		/// <summary>
		/// These vitals have no default time, so every caller passes the transition length.
		/// </summary>
		protected void AdjustPain(float amount, float time)
		{
			painInterpolator = new FloatInterpolaterer(Time.time, time, pain, pain + amount);
		}
		
		protected void SetPain(float amount, float time)
		{
			painInterpolator = new FloatInterpolaterer(Time.time, time, pain, amount);
		}
		
		protected void AdjustBreathlessness(float amount, float time)
		{
			breathlessnessInterpolator = new FloatInterpolaterer(Time.time, time, breathlessness, breathlessness + amount);
		}
		
		protected void SetBreathlessness(float amount, float time)
		{
			breathlessnessInterpolator = new FloatInterpolaterer(Time.time, time, breathlessness, amount);
		}
		
		protected void AdjustDelirium(float amount, float time)
		{
			deliriumInterpolator = new FloatInterpolaterer(Time.time, time, delirium, delirium + amount);
		}
		
		protected void SetDelirium(float amount, float time)
		{
			deliriumInterpolator = new FloatInterpolaterer(Time.time, time, delirium, amount);
		}
		
		protected void AdjustCough(float amount, float time)
		{
			coughInterpolator = new FloatInterpolaterer(Time.time, time, cough, cough + amount);
		}
		
		protected void SetCough(float amount, float time)
		{
			coughInterpolator = new FloatInterpolaterer(Time.time, time, cough, amount);
		}
		
		protected void AdjustCoughFreq(float amount, float time)
		{
			coughFreqInterpolator = new FloatInterpolaterer(Time.time, time, coughFreq, coughFreq + amount);
		}
		
		protected void SetCoughFreq(float amount, float time)
		{
			coughFreqInterpolator = new FloatInterpolaterer(Time.time, time, coughFreq, amount);
        }
        /// <summary>
        /// Stored and copied to the InteractiveNPC straight away rather than interpolated.
        /// </summary>
        public void SetCoughIsWet(bool val)
        {
            coughIsWet = val;
            if (animator != null)
            {
                animator.gameObject.GetComponent<InteractiveNPC>().coughIsWet = coughIsWet;
            }
        }

		// This could be made faster by saving the result and just updating values when we ApplyModifier, but it's more readable this way...
		public override string ToString()
		{
			// Builds a multi-line summary; most numbers use invariant formatting with one or two
			// decimals, so BP 115/75 prints as "BP: 115.0/75.0". Temperature and pain are
			// formatted with the current culture.
			return	"Temperature:" + temperature.ToString("f2") + ".\n. " + 
				"BP: " + BPsystolic.ToString("f1", CultureInfo.InvariantCulture) + "/" + BPdiastolic.ToString("f1", CultureInfo.InvariantCulture) + ".\n " +
				"RespiratoryRate: " + respiratoryRate.ToString("f1", CultureInfo.InvariantCulture) + ".\n. " +
				"HeartRate: " + heartRate.ToString("f1", CultureInfo.InvariantCulture) + ".\n " +
				"SpO2: " + SpO2.ToString("f2", CultureInfo.InvariantCulture) + ".\n " +
				"Height: " + height.ToString() + "cm" + ".\n " +
				"Weight: " + weight.ToString() + "kg" + ".\n " +
				"Pain: " + pain.ToString("f2") + ".\n " +
				"Breathlessness: " + breathlessness.ToString("f2", CultureInfo.InvariantCulture) + ".\n " +
				"Delirium: " + delirium.ToString("f2", CultureInfo.InvariantCulture) + ".\n " +
				"Cough: " + cough.ToString("f2", CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// Fields are first overwritten from the node's attributes, then each value is handed to
		/// its Set method as the target. Because the field already holds that target, each
		/// interpolator runs from the value to itself with time 0, so the next ApplyTimeToVitals
		/// call raises an event for each and pushes pain, delirium, breathlessness and cough to the
		/// NPC; height and weight are announced at once.
		/// </summary>
		public void LoadFromXml(XmlNode node)
		{
			temperature = XmlHelper.CheckAndSetFloat(node, "@temperature", true);
			heartRate = XmlHelper.CheckAndSetFloat(node, "@heartRate", true);
			SpO2 = XmlHelper.CheckAndSetFloat(node, "@spo2", true);
			respiratoryRate = XmlHelper.CheckAndSetFloat(node, "@respiratoryRate", true);
			BPsystolic = XmlHelper.CheckAndSetFloat(node, "@bpSystolic", true);
			BPdiastolic = XmlHelper.CheckAndSetFloat(node, "@bpDiastolic", true);
			height = XmlHelper.CheckAndSetFloat(node, "@height", true);
			weight = XmlHelper.CheckAndSetFloat(node, "@weight", true);
			pain =  XmlHelper.CheckAndSetFloat(node, "@pain", true);
			breathlessness = XmlHelper.CheckAndSetFloat(node, "@breathlessness", true);
			delirium = XmlHelper.CheckAndSetFloat(node, "@delirium", true);
			cough = XmlHelper.CheckAndSetFloat(node, "@cough", true);
			coughFreq = XmlHelper.CheckAndSetFloat(node, "@coughFreq", true);
			coughIsWet = XmlHelper.CheckAndSetBool(node, "@coughIsWet", true, false);
			SetTemperature(temperature);
			SetHeartRate(heartRate);
			SetSpO2(SpO2);
			SetRespiratoryRate(respiratoryRate);
			SetBPsystolic(BPsystolic);
			SetBPdiastolic(BPdiastolic);
			SetHeight(height);
			SetWeight(weight);
			SetPain(pain, 0.0f);
			SetBreathlessness(breathlessness, 0.0f);
			SetDelirium(delirium, 0.0f);
			SetCough(cough, 0.0f);
			SetCoughFreq(coughFreq, 0.0f);
			SetCoughIsWet(coughIsWet);
		}
		
		public XmlNode ToXml(XmlHelper xmlOut)
		{
			// Writes a "startVitals" element with the attribute names LoadFromXml reads, so the
			// output can be loaded back. Values are rounded on the way out: heartRate 72.46 is
			// written as "72.5".
			XmlNode vitalsToReturn = xmlOut.CreateElement("startVitals");
			xmlOut.AddAttribute(vitalsToReturn, "temperature", temperature.ToString("f2", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "heartRate", heartRate.ToString("f1", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "spo2", SpO2.ToString("f2", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "respiratoryRate", respiratoryRate.ToString("f1", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "bpSystolic", BPsystolic.ToString("f1", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "bpDiastolic", BPdiastolic.ToString("f1", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "height", height.ToString("f1", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "weight", weight.ToString("f1", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "pain", pain.ToString("f2", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "delirium", delirium.ToString("f2", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "breathlessness", breathlessness.ToString("f2", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "cough", cough.ToString("f2", CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(vitalsToReturn, "coughFreq", coughFreq.ToString("f2", CultureInfo.InvariantCulture));
			// bool.ToString writes "True" or "False".
			xmlOut.AddAttribute(vitalsToReturn, "coughIsWet", coughIsWet.ToString());
			return vitalsToReturn;
		}

		/// <summary>
		/// Copies the stored values, npcid and the same Animator reference. Running interpolators
		/// and the anger and happiness targets are not copied, so the clone starts with no pending
		/// transitions.
		/// </summary>
		public PatientVitals Clone() {
		    var vitals = new PatientVitals(this.animator);
		    vitals.breathlessness = this.breathlessness;
		    vitals.cough = this.cough;
		    vitals.delirium = this.delirium;
		    vitals.height = this.height;
		    vitals.weight = this.weight;
		    vitals.npcid = this.npcid;
		    vitals.pain = this.pain;
		    vitals.temperature = this.temperature;
            vitals.coughFreq = this.coughFreq;
            vitals.heartRate = this.heartRate;
            vitals.coughIsWet = this.coughIsWet;
            vitals.SpO2 = this.SpO2;
            vitals.BPsystolic = this.BPsystolic;
            vitals.BPdiastolic = this.BPdiastolic;
            vitals.respiratoryRate = this.respiratoryRate;

		    return vitals;
		}
	}
}
