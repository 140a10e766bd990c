/*
 * Holds one set of dosing directions for a product and converts it three ways: to a "//"-separated
 * string for storage, from that string back into fields, and into a readable label sentence.
 * ToCodedText and LoadFromCodedText work over six fixed fields followed by any number of labels.
 * LoadFromCodedText also accepts full English frequency phrases in place of short codes.
 * GetInstructionsLabel returns an empty string until product is set, and it expands codes through
 * LatinAbbrev, whose table Awake asks to be loaded.
 */
using System.Collections.Generic;
using EvleNor;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace SydaNex;

/// <summary>
/// ScriptableObject to store instructions data for a TakeableProduct.
/// </summary>
public class InstructionsLabel : ScriptableObject
{
	public string dose = "1";
	public string freq = "d";
	public int duration = 0;
	public bool thenToggle = false;
	public string thenDose = "1";
	public string thenFreq = "d";
	public List<string> labels = new List<string>();
	///KeyValuePair<Abbreviation,Latintext
	public Dictionary<string, LatinAbbrev> abbreviations;

	public TakeableProduct product;

	/// <summary>
	/// Separator between coded fields; a label that contains it would split into extra labels on
	/// reload.
	/// </summary>
	protected static string[] codingCharacter = { "//" };

	public void Awake()
	{
		LatinAbbrev.LoadAbbreviations();
	}

	//Takes all previous information and encoded to string
	public string ToCodedText()
	{
		// For dose "1", freq "bd", duration 5, toggle off, then-dose "1", then-freq "d" and one
		// label "ac", this gives "1//bd//5//False//1//d//ac".
		string coded = dose + codingCharacter[0] + freq + codingCharacter[0] + duration.ToString() + codingCharacter[0] +
		               thenToggle.ToString() + codingCharacter[0] + thenDose + codingCharacter[0] + thenFreq;

		foreach (string label in labels)
		{
			coded += codingCharacter[0] + label;
		}

		return coded;
	}

	//Takes string and parses it, updates information
	public void LoadFromCodedText(string coded)
	{
		// Labels are cleared even when the text is rejected below, while the other fields keep
		// their old values.
		labels.Clear();
		string[] split = coded.Split(codingCharacter, System.StringSplitOptions.None);
		// Six fixed fields are required, and everything from index 6 on is a label.
		if (split.Length >= 6)
		{
			dose = split[0];
			freq = split[1];
			// Full English phrases are mapped back to short codes, so "TWICE a day" loads as "bd";
			// any other text is kept as given.
			if (freq == "daily")
			{
				freq = "d";
			}

			if (freq == "morning")
			{
				freq = "m";
			}

			if (freq == "at NIGHT")
			{
				freq = "n";
			}

			if (freq == "FOUR times a day")
			{
				freq = "qid";
			}

			if (freq == "THREE times a day")
			{
				freq = "tds";
			}

			if (freq == "when required")
			{
				freq = "prn";
			}

			if (freq == "TWICE a day")
			{
				freq = "bd";
			}

			// A bad duration resets it to 0, which the label text treats as no duration, while a
			// bad toggle below keeps the current value.
			int dur = 0;
			if (int.TryParse(split[2], out dur))
			{
				duration = dur;
			}
			else
			{
				SPDebug.Log(this, "Could not extract the duration " + split[2]);
				duration = 0;
			}

			bool toggle = false;
			if (bool.TryParse(split[3], out toggle))
			{
				thenToggle = toggle;
			}
			else
			{
				SPDebug.Log(this, "Could not extract then toggle " + split[3]);
			}

			thenDose = split[4];
			thenFreq = split[5];
			if (thenFreq == "daily")
			{
				thenFreq = "d";
			}

			if (thenFreq == "morning")
			{
				thenFreq = "m";
			}

			if (thenFreq == "at NIGHT")
			{
				thenFreq = "n";
			}

			if (thenFreq == "FOUR times a day")
			{
				thenFreq = "qid";
			}

			if (thenFreq == "THREE times a day")
			{
				thenFreq = "tds";
			}

			if (thenFreq == "when required")
			{
				thenFreq = "prn";
			}

			if (thenFreq == "TWICE a day")
			{
				thenFreq = "bd";
			}
			
			
			for (int i = 6; i < split.Length; i++)
			{
				labels.Add(split[i]);
			}
		}
		else
		{
			Debug.LogError("InstructionsLabel::LoadFromCodedText::Cannot load coded text [" + coded +
			               "], wrong number of items?");
		}
	}

	//Creates basic label text for printing or displaying
	public string GetInstructionsLabel()
	{
		string finalText = "";

		if (product == null)
		{
			return finalText;
		}

		//Main instruction
		bool plural = true;
		float tryDose = 2;
		// On failure TryParse writes 0, so a non-numeric dose counts as singular; "0.5" is
		// singular and "2" is plural.
		float.TryParse(dose, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out tryDose);
		if (tryDose <= 1)
		{
			plural = false;
		}

		// A range such as "1-2" fails to parse and gives 0, so this dash check is what makes it
		// plural.
		if (dose.Contains("-"))
		{
			plural = true;
		}

		bool thenPlural = true;
		tryDose = 2;
		float.TryParse(thenDose, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out tryDose);
		if (tryDose <= 1)
		{
			thenPlural = false;
		}

		if (thenDose.Contains("-"))
		{
			thenPlural = true;
		}

		string doseText = LatinAbbrev.ReplaceAbbreviation(dose);
		string thenDoseText = LatinAbbrev.ReplaceAbbreviation(thenDose);
		string freqText = LatinAbbrev.ReplaceAbbreviation(freq);
		string thenFreqText = LatinAbbrev.ReplaceAbbreviation(thenFreq);

		string verb = "[Undefined]";
		string noun = "[Undefined]";
		if (product != null)
		{
			verb = DrugForms.GetVerb(product.form);
			noun = DrugForms.GetNoun(product.form, plural);
		}


		// Trim removes the spare space left at the end when the expanded frequency is empty.
		finalText = verb + " " + doseText + " " + noun + " " + freqText;
		finalText = finalText.Trim();

		//Duration of instructions (if there is one)
		if (duration > 0)
		{
			finalText += " " + LocalizationManager.GetTranslation("Instructions/For") + " " + duration.ToString() +
			             " " + LocalizationManager.GetTranslation("Instructions/Days");
		}

		finalText = finalText.Trim();

		// The then-part reuses the first verb but picks its own noun plurality from the then-dose.
		if (thenToggle)
		{
			noun = DrugForms.GetNoun(product.form, thenPlural);
			finalText += " " + LocalizationManager.GetTranslation("Instructions/then") + " " + verb + " " + thenDoseText +
			             " " + noun + " " + thenFreqText;
			finalText = finalText.Trim();
		}

		//Add any labels
		foreach (string s in labels)
		{
			string replacedText = LatinAbbrev.ReplaceAbbreviation(s);
			finalText += " " + replacedText;
		}


		return finalText;
	}

	//Checks equality of labels, so students can't sneak changes in and doesn't matter if stuff is placed in different order
	public bool Equals(InstructionsLabel y)
	{
		Debug.Log(ToCodedText() + " vs " + y.ToCodedText());
		// With the then-part on, the whole coded text must match, including the then-dose, the
		// then-frequency and the label order.
		if (thenToggle)
		{
			return ToCodedText() == y.ToCodedText();
		}

		// Otherwise the then-dose and then-frequency are not compared, and labels are compared
		// after expansion, joined in list order, so a code and the text it expands to count as
		// equal.
		string label = "";
		foreach (string s in labels)
		{
			label += LatinAbbrev.ReplaceAbbreviation(s);
		}

		string label2 = "";
		foreach (string otherLabel in y.labels)
		{
			label2 += LatinAbbrev.ReplaceAbbreviation(otherLabel);
		}

		return (dose == y.dose && freq == y.freq && duration == y.duration && thenToggle == y.thenToggle && label == label2);
	}
}
