/*
 * Builds one editor row for a single InteractEvent in a Response, and writes each control change
 * straight into that event. The NPC, object, command and target controls are dropdowns, and delay
 * is a text field. Object and target options come from the static InteractiveObject index, using
 * the first object of each entry. Entries named "ProductsContainer" or not shown in dropdowns are
 * skipped. The command options depend on the chosen object, so they are rebuilt inside the object
 * dropdown's listener. The delete button removes the event from the response and destroys the row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
	/// <summary>
	/// InteractEventForm will define and setup solely ONE of a npc's possible interactions in the editor UI.
	/// </summary>
	public class InteractEventForm : MonoBehaviour
	{
		public Button deleteButton;
		public Dropdown npcidDropdown;
		public Dropdown objectNameDropdown;
		public Dropdown objectCommandDropdown;
		public InputField delay;
		public Dropdown ioTargetDropdown;

		/// <summary>
		/// Sets up the main npc interact event dropdown form.
		/// </summary>
		/// <param name="r"></param>
		/// <param name="e"></param>
		public void SetupForm( Response r, InteractEvent e )
		{
            this.deleteButton.onClick.AddListener(
				delegate ()
				{
					// The event is removed from the response's list before the row is destroyed,
					// so it disappears from the data as well as from the UI.
					r.interactions.Remove( e );
					Destroy( this.gameObject );
				}
			);

			NPCsDropdown.CreateDropdown( npcidDropdown, false, false, false );

			npcidDropdown.onValueChanged.AddListener(
				( i ) =>
				{
					e.npcid = npcidDropdown.options[i].text;
				}
			);

			// The listener is already attached, so if this index differs from the current value,
			// e.npcid is rewritten from the option text.
			npcidDropdown.value = npcidDropdown.options.FindIndex( x => x.text == e.npcid );

			this.objectNameDropdown.ClearOptions();

			foreach ( KeyValuePair<string, List<InteractiveObject>> t in InteractiveObject.interactiveObjectIndex )
			{
				// Only the first object in each list is checked and shown. The filter tests its
				// name, but the option shows its objectName.
				if ( ( t.Value[ 0 ].name != "ProductsContainer" ) && ( t.Value[ 0 ].shownInDropdowns ) )
					this.objectNameDropdown.options.Add( new Dropdown.OptionData( t.Value[ 0 ].objectName ) );
			}

			this.objectNameDropdown.onValueChanged.AddListener(
				( i ) =>
				{
					e.objectName = this.objectNameDropdown.options[i].text;

					this.objectCommandDropdown.ClearOptions();

					if ( InteractiveObject.interactiveObjectIndex.ContainsKey( e.objectName ) )
					{
						// The keys of the object's menu options become the command names offered
						// for it.
						Dictionary<string, System.Func<InteractiveObject, string>> menuOptions = InteractiveObject.interactiveObjectIndex[ e.objectName ][ 0 ].getMenuOptions( true );

						foreach ( KeyValuePair<string, System.Func<InteractiveObject, string>> item in menuOptions )
						{
							this.objectCommandDropdown.options.Add( new Dropdown.OptionData( item.Key ) );
						}
					}

					// The command dropdown's own listener is added only further down, so during
					// setup this assignment does not overwrite e.interactCommand.
					this.objectCommandDropdown.value = this.objectCommandDropdown.options.FindIndex( x => x.text == e.interactCommand );
				}
			);

			// This assignment, or the direct call when the value stays the same, fires the listener
			// above, which is what fills the command dropdown for the saved object; it must therefore
			// come after the listener is added.
			int objectIndex = this.objectNameDropdown.options.FindIndex( x => x.text == e.objectName );
			if ( objectIndex == this.objectNameDropdown.value )
				this.objectNameDropdown.onValueChanged.Invoke( objectIndex );
			this.objectNameDropdown.value = objectIndex;

			this.objectCommandDropdown.onValueChanged.AddListener(
				( i ) =>
				{
					e.interactCommand = this.objectCommandDropdown.options[i].text;
				}
			);

			this.delay.text = e.delay.ToString();

			this.delay.onValueChanged.AddListener(
				( str ) =>
				{
					float val;
					// float.TryParse is used here, and unparseable text keeps the previous delay.
					if ( float.TryParse( str, out val ) )
					{
						e.delay = val;
					}
				}
			);

			this.ioTargetDropdown.ClearOptions();
			// An empty option at index 0 lets "no target" be chosen. "player" sits at index 1, and
			// objects follow.
			this.ioTargetDropdown.options.Add( new Dropdown.OptionData( "" ) );
			this.ioTargetDropdown.options.Add( new Dropdown.OptionData( "player" ) );

			foreach ( KeyValuePair<string, List<InteractiveObject>> t in InteractiveObject.interactiveObjectIndex )
			{
				if ( ( t.Value[ 0 ].name != "ProductsContainer" ) && ( t.Value[ 0 ].shownInDropdowns ) )
					this.ioTargetDropdown.options.Add( new Dropdown.OptionData( t.Value[ 0 ].objectName ) );
			}

			this.ioTargetDropdown.onValueChanged.AddListener(
				( i ) =>
				{
					e.target = this.ioTargetDropdown.options[i].text;
				}
			);

			// The target is selected after its listener is attached, so a changed index writes the
			// option text back into e.target.
			this.ioTargetDropdown.value = this.ioTargetDropdown.options.FindIndex( x => x.text == e.target );
		}
	}
}
