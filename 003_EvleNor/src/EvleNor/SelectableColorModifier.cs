/*
 * Highlights a UI Selectable when the value from SearchMembers equals whichever of desiredBool,
 * desiredValue or desiredString matches that value's runtime type, so sibling controls behave like
 * a radio group. Awake saves the element's own colors, and the check reruns at the end of the
 * frame after enabling, on select and on deselect. Each check either applies colorBlock and shows
 * onSelectedObjectsEnabled, or restores the saved colors and hides them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

namespace EvleNor
{
	//Description: Adapted version of ReflectionValueGrabber & ReflectionFormModifier with changes for UGUI components and their behaviour
	public class SelectableColorModifier : ReflectionValueGrabber, ISelectHandler
	{				
		public Selectable element;
		public GameObject[] onSelectedObjectsEnabled;
		public string desiredString = "";
		public int desiredValue;
		public bool desiredBool;

		public ColorBlock colorBlock;
		/// <summary>
		/// Captured in Awake and restored by SetUnselected; if element was unset it stays the
		/// struct default with a colorMultiplier of 0, which OnEnable logs.
		/// </summary>
		protected ColorBlock defaultColorBlock;

		/// <summary>
		/// Stays false until the first check that gets a non-null value; only during that first
		/// check does a match also call element.Select().
		/// </summary>
		protected bool initialised = false;
				
		protected virtual void Awake()
		{
			if(element == null)
			{
				Debug.LogError(gameObject.name + "SelectableColorModifier::Awake:: element not set!");
				return;
			}
			else
			{
				defaultColorBlock = element.colors;
			}
		}
		
		void OnEnable()
		{
			if(defaultColorBlock.colorMultiplier == 0.0f)
				Debug.Log(gameObject.name + "::SelectableColorModifier::OnEnable::There was an issue with the colors here", gameObject);
			
			StartCoroutine(DelayedInitialiseColors());
		}
		
		IEnumerator DelayedInitialiseColors()
		{
			//Make sure the element has initialised already...
			yield return new WaitForEndOfFrame();
			
			UpdateSelectedStatus();
		}
		
		#region ISelectHandler methods
		
		/// <summary>
		/// Runs the Button's click listeners first, so the recheck afterwards sees any value they
		/// changed, then calls the element's own OnDeselect.
		/// </summary>
		public void OnSelect(BaseEventData eventData)
		{
			// Invoke the Click event for Buttons, but may not for other Selectables
			try
			{
				Button b = this.element as Button;
				if(b != null)
					b.onClick.Invoke();
				else
					Debug.LogError(gameObject.name + "::SelectableColorModifier::OnSelect:: No button element to invoke click event for?"); 
			}
			catch(System.Exception)
			{
				Debug.Log(gameObject.name + "::SelectableColorModifier::OnSelect:: Not a button");
			}

			UpdateSelectedStatus();

			element.OnDeselect(eventData);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			UpdateSelectedStatus();
		}

		void UpdateSelectedStatus()
		{
			object lastMember = SearchMembers();
			if(! (lastMember is null)) {
				// Only the branch for the value's exact runtime type runs; a value of any other
				// type, such as a float, changes no colors but still sets initialised.
				if(lastMember.GetType() == typeof(bool))
				{
					bool currentValue = (bool)lastMember;
					if(element != null)
					{
						if(currentValue == desiredBool)
						{
							SetSelected();
							if (! initialised) {
								element.Select();
							}
						}
						else
						{
							SetUnselected();
						}
					}
				}
				if(lastMember.GetType() == typeof(int))
				{
					int currentValue = (int)lastMember;
					if(element != null)
					{
						if(currentValue == desiredValue)
						{
							SetSelected();
							if (! initialised) {
								element.Select();
							}
						}
						else
						{
							SetUnselected();
						}
					}
				}
				if(lastMember.GetType() == typeof(string))
				{
					string currentValue = (string)lastMember;
					if(element != null)
					{
						if(currentValue == desiredString)
						{
							SetSelected();
							if (! initialised) {
								element.Select();
							}
						}
						else
						{
							SetUnselected();
						}
					}
				}
				initialised = true;
			}
		}
		
		protected void SetSelected()
		{
			element.colors = colorBlock;
			// unselect all other selectables that has a SelectableColorModifier Component
			for(int i = 0 ; i < transform.parent.childCount ; i++)
			{
				Transform child = transform.parent.GetChild(i);
				if(child != this.transform)
				{
					SelectableColorModifier scm = child.GetComponent<SelectableColorModifier>();
					if(scm != null)
					{
						scm.SetUnselected();
					}
				}
			}
			
			foreach(GameObject go in onSelectedObjectsEnabled)
			{
				go.SetActive(true);
			}
		}
		
		protected void SetUnselected()
		{
			element.colors = defaultColorBlock;
			
			foreach(GameObject go in onSelectedObjectsEnabled)
			{
				go.SetActive(false);
			}
		}
		
		#endregion						
	}
}
