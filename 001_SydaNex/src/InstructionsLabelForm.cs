/*
 * Binds dropdowns, an input field and a toggle to an InstructionsLabel, so each edit is written
 * straight into the label and refreshes a live preview. SetupForm must run before the other
 * methods: it picks or creates the label, fills both dose lists from the values built in Awake,
 * copies the label's values into the controls and wires their listeners. Every change ends in
 * UpdateLabelText, which also asks the requesting DirectionsForm to refresh its heading.
 */
using System.Collections.Generic;
using SydaNex;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace SydaNex;

/// <summary>
/// Handles the general form used for creating instructions label.
/// </summary>
public class InstructionsLabelForm : MonoBehaviour
{
	public InstructionsLabel instructionsLabel;
	public Dropdown doseDropdown;
	public Dropdown freqDropdown;
	public InputField durationInput;
	public Toggle thenToggle;
	public Dropdown thenDoseDropdown;
	public Dropdown thenFreqDropdown;
	public Text verbText;
	public Text formText;
	public Text thenVerbText;
	public Text thenFormText;

	/// <summary>
	/// Dose option texts shared by both dose dropdowns, built once in Awake.
	/// </summary>
	protected List<string> doses = new List<string>();

	protected DirectionsForm requestingDirectionsForm;

	public Text labelText;

	public virtual void Awake()
	{
		doses.Clear();
		// Fixed fractions and ranges come first, then 4 to 19 one by one, then 20 to 100 in steps
		// of 5, 43 options in all.
		string[] doseCodes = { "1", "0.25", "0.5", "0.75", "1-2", "2", "2-3", "2.5", "3", "3-4" };
		foreach (string doseCode in doseCodes)
		{
			doses.Add(doseCode);
		}

		for (int i = 4; i < 20; i++)
		{
			doses.Add(i.ToString());
		}

		for (int i = 20; i <= 100; i += 5)
		{
			doses.Add(i.ToString());
		}
	}

	public void SetupForm(InstructionsLabel il = null, DirectionsForm requesting = null)
	{
		requestingDirectionsForm = requesting;
		if (il == null)
		{
			instructionsLabel = ScriptableObject.CreateInstance<InstructionsLabel>();
		}
		else
		{
			instructionsLabel = il;
		}

		doseDropdown.ClearOptions();
		doseDropdown.AddOptions(doses);

		thenDoseDropdown.ClearOptions();
		thenDoseDropdown.AddOptions(doses);

		// Each control is matched to the label's stored value by option text.
		doseDropdown.value = doseDropdown.options.FindIndex(x => x.text == instructionsLabel.dose);
		freqDropdown.value = freqDropdown.options.FindIndex(x => x.text == instructionsLabel.freq);

		durationInput.text = instructionsLabel.duration.ToString();

		thenToggle.isOn = instructionsLabel.thenToggle;

		thenDoseDropdown.value = thenDoseDropdown.options.FindIndex(x => x.text == instructionsLabel.thenDose);
		thenFreqDropdown.value = thenFreqDropdown.options.FindIndex(x => x.text == instructionsLabel.thenFreq);

		// Listeners are added on each SetupForm call rather than replaced.
		doseDropdown.onValueChanged.AddListener(delegate(int i)
		{
			instructionsLabel.dose = doseDropdown.options[i].text;
			UpdateLabelText();
		});

		freqDropdown.onValueChanged.AddListener(delegate(int i)
		{
			LocalizeDropdown locdrop = freqDropdown.GetComponent<LocalizeDropdown>();
			if (locdrop == null)
			{
				Debug.LogError("InstructionsLabelForm::FreqDropdown::Wasn't localized??");
			}

			// The frequency comes from the localization term, not the shown text, so the stored
			// value does not depend on language; the term "Instructions/Abbreviations/bd" is
			// stored as "bd".
			instructionsLabel.freq = locdrop._Terms[i].Replace("Instructions/Abbreviations/", "");
			UpdateLabelText();
		});

		durationInput.onValueChanged.AddListener(delegate(string s)
		{
			// An empty field leaves the duration as it was, and non-numeric text is cleared
			// instead of stored.
			if (durationInput.text != "")
			{
				int dur = 0;
				if (int.TryParse(s, out dur))
				{
					instructionsLabel.duration = dur;
				}
				else
				{
					durationInput.text = "";
				}
			}

			UpdateLabelText();
		});

		thenToggle.onValueChanged.AddListener(delegate(bool b)
		{
			instructionsLabel.thenToggle = b;
			UpdateLabelText();
		});

		thenDoseDropdown.onValueChanged.AddListener(delegate(int i)
		{
			instructionsLabel.thenDose = thenDoseDropdown.options[i].text;
			UpdateLabelText();
		});

		thenFreqDropdown.onValueChanged.AddListener(delegate(int i)
		{
			LocalizeDropdown locdrop = thenFreqDropdown.GetComponent<LocalizeDropdown>();
			if (locdrop == null)
			{
				Debug.LogError("InstructionsLabelForm::ThenFreqDropdown::Wasn't localized??");
			}

			instructionsLabel.thenFreq = locdrop._Terms[i].Replace("Instructions/Abbreviations/", "");
			UpdateLabelText();
		});

		UpdateLabelText();
	}

	public void SetLabels(List<string> given)
	{
		// Stores the caller's list itself, so later changes to that list show up in the label.
		instructionsLabel.labels = given;
		UpdateLabelText();
	}

	public void SetProduct(TakeableProduct tp)
	{
		instructionsLabel.product = tp;
		UpdateLabelText();
	}

	protected void UpdateLabelText()
	{
		if (labelText != null)
		{
			labelText.text = instructionsLabel.GetInstructionsLabel();
		}

		if (instructionsLabel.product != null)
		{
			if (verbText != null)
			{
				verbText.text = DrugForms.GetVerb(instructionsLabel.product.form);
			}

			if (formText != null)
			{
				// The captions beside the controls always use the singular noun.
				formText.text = DrugForms.GetNoun(instructionsLabel.product.form, false);
			}

			if (thenVerbText != null)
			{
				thenVerbText.text = DrugForms.GetVerb(instructionsLabel.product.form);
			}

			if (thenFormText != null)
			{
				thenFormText.text = DrugForms.GetNoun(instructionsLabel.product.form, false);
			}
		}

		if (requestingDirectionsForm != null)
		{
			requestingDirectionsForm.UpdateHeadingText();
		}
	}

	public string BuildInstructions()
	{
		return instructionsLabel.GetInstructionsLabel();
	}

	public void OnLanguageChanged()
	{
		// Refreshes only the frequency option texts after a language switch; stored frequencies
		// come from terms and stay unchanged.
		freqDropdown.GetComponent<LocalizeDropdown>().UpdateLocalization();
		thenFreqDropdown.GetComponent<LocalizeDropdown>().UpdateLocalization();
	
	}
}
