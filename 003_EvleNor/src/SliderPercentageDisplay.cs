using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A script that links a Slider to a Text and changes the value of the text as the slider is changed.
/// </summary>
public class SliderPercentageDisplay : MonoBehaviour
{
	// Variables ---------------------------------------------------------------- //
	//#region

	// The Slider component.
	public Slider slider;

	// The Text component.
	public Text text;

	// The unit to use after the value.
	public string unit;

	// How many decimals to display after value.
	public byte decimals = 2;

	//#endregion

	// Methods ------------------------------------------------------------------ //
	//#region

	// Runs when the script is loaded (even if disabled).
	private void Awake()
	{
		// If the slider has not been set in the inspector, try to get the slider component.
		if (slider == null)
			slider = GetComponent<Slider>();

		// If there is still no slider, show an error message.
		if (slider == null)
		{
			Debug.LogError("SliderValueDisplay::Awake::Slider not set, you need to do this in the inspector, or add a Slider component to " +
				gameObject.name);
		}

		// If the text has not been set in the inspector, try to get the text component.
		if (text == null)
			text = GetComponent<Text>();

		// If there is still no text, show an error message.
		if (text == null)
		{
			Debug.LogError("SliderValueDisplay::Awake::Text component not set, you need to do this in the inspector, or add a Text component to " +
				gameObject.name);
		}
	}

	// Runs when the script is enabled.
	private void OnEnable()
	{
		// Remove this script's OnValueChanged listener (incase).
		slider.onValueChanged.RemoveListener(ChangeValue);

		// Set up an OnValueChanged listener to track changes to this script's slider.
		slider.onValueChanged.AddListener(ChangeValue);

		// Change the value to match the starting value.
		ChangeValue(slider.value);
	}

	// Runs when the script is disabled.
	private void OnDisable()
	{
		// No need for listeners if this script is disabled.
		slider.onValueChanged.RemoveListener(ChangeValue);
	}

	// Used by the slider's OnValueChanged listener to change the text in this script's text.
	private void ChangeValue(float value)
	{
		// Shows the value as a share of maxValue, ignoring minValue. Example: value 3, max 4,
		// decimals 2 gives "75.00 " followed by the unit.
		text.text = (value / slider.maxValue * 100f).ToString("n" + decimals.ToString()) + " " + unit;
	}

	//#endregion
}
