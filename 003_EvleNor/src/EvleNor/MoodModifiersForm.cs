using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvleNor
{
	/// <summary>
	/// MoodModifier Form prefabs will define and setup the editor UI for changing npc mood values for evaluation.
	/// </summary>
	public class MoodModifiersForm : MonoBehaviour
	{
		public Button deleteButton;
		public Dropdown npcidDropdown;
		public InputField anger;
		public InputField happiness;
		public Toggle moodOverride;

		/// <summary>
		/// Sets up the main npc mood modifier dropdown form.
		/// </summary>
		/// <param name="r"></param>
		/// <param name="m"></param>
		public void SetupForm( Response r, MoodModifier m )
		{
			this.deleteButton.onClick.AddListener(
				delegate ()
				{
					r.moods.Remove( m );
					Destroy( this.gameObject );
				}
			);

			NPCsDropdown.CreateDropdown( npcidDropdown, false, false, false );

			npcidDropdown.onValueChanged.AddListener(
				( i ) =>
				{
					m.npcid = npcidDropdown.options[i].text;
				}
			);

			// When loading a scenario/store, m.npcid corresponds to ID or name of NPC stored in scenario file.
			// May or may not correspond to the id/name used at runtime...
			int dropdownIndex = npcidDropdown.options.FindIndex( x => x.text == m.npcid );

			// If we couldn't find the NPC that had been stored in the scenario file (and used the first choice in the dropdown),
			// make sure npcid is something thats actually in the dropdown...
			if ( dropdownIndex == -1 )
				dropdownIndex = 0;

			npcidDropdown.value = dropdownIndex;
			m.npcid = npcidDropdown.options[dropdownIndex].text;
			npcidDropdown.RefreshShownValue(); // refresh needed for RL scenario

			this.anger.text = m.angerModifier.ToString();
			// Zero is shown as blank, so a field with no modifier looks empty.
			if ( this.anger.text == "0" ) this.anger.text = "";
			// onEndEdit commits only when editing ends, and text that is not a valid number leaves
			// the value unchanged.
			this.anger.onEndEdit.AddListener(
				( str ) =>
				{
					float outFloat;
					if ( Helpers.FormValidation.ValidateAsFloat( str, out outFloat ) )
					{
						m.angerModifier = outFloat;
					}
				}
			);

			this.happiness.text = m.happinessModifier.ToString();
			if ( this.happiness.text == "0" ) this.happiness.text = "";
			this.happiness.onEndEdit.AddListener(
				( str ) =>
				{
					float outFloat;
					if ( Helpers.FormValidation.ValidateAsFloat( str, out outFloat ) )
					{
						m.happinessModifier = outFloat;
					}
				}
			);

			this.moodOverride.isOn = m.overrideValues;

			this.moodOverride.onValueChanged.AddListener(
				( b ) =>
				{
					m.overrideValues = b;
				}
			);
		}
	}
}
