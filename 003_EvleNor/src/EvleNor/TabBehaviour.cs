using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace EvleNor
{
	/// <summary>
	/// Moves focus with Tab to the Selectable below, or above with Shift. At the end it wraps to
	/// the far opposite end.
	/// </summary>
	public class TabBehaviour : MonoBehaviour
	{
		
		EventSystem system;

		static public TabBehaviour instance;
		/*
		 * 						EVENT HANDLERS 
		 */ 
		
		void Start ()
		{
			system = EventSystem.current;

			// The last TabBehaviour to run Start becomes the shared instance.
			instance = this;
		}
		
		void Update ()
		{

			// Return if no gameObject is selected, or if the tab key isn't pressed.
			if (system.currentSelectedGameObject == null || !Input.GetKeyDown(KeyCode.Tab)){
				return;
			}

			DoSelection();
		}

		public void DoSelection() {
			// Find the selectable on the current selected object
			var currentSelectable = system.currentSelectedGameObject.GetComponent<Selectable>();
			
			// Return if no selectable available
			if (currentSelectable == null){
				return;
			}
			
			// Check if the shift key is pressed
			bool upwards = Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
			
			// Find the next selectable
			Selectable nextSelectable = upwards ? currentSelectable.FindSelectableOnUp() : currentSelectable.FindSelectableOnDown(); 
			
			// If no next selectable is found, go the completely opposite way
			if (nextSelectable == null) {
				// Walks in the opposite direction until nothing is left, so the result is the far
				// end of the chain.
				nextSelectable=currentSelectable;
				
				if (upwards) {
					while((nextSelectable = nextSelectable.FindSelectableOnDown())!=null) {
						currentSelectable = nextSelectable;
					}
				} else {
					while((nextSelectable = nextSelectable.FindSelectableOnUp())!=null) {
						currentSelectable = nextSelectable;
					}
				}
				nextSelectable = currentSelectable;
			}

			// select the next selectable
			var inputfield = nextSelectable.GetComponent<InputField>();
			if (inputfield != null)
				inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret
			
			system.SetSelectedGameObject(nextSelectable.gameObject);
		}
	}
}
