/*
 * Binds one dispensing history item of a patient to a set of input fields and buttons. SetupForm
 * fills each field from the item and registers end-edit listeners that write edits straight back
 * onto that same item object. The delete button removes the item from the npc's list and destroys
 * this form's GameObject. The move buttons rebuild npc.dispensingHistory with the item swapped
 * with a neighbour and shift this form's sibling index by one. Because SetupForm only adds
 * listeners, each call stacks another full set on the same controls.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using SydaNex;
using SydaNex.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace EvleNor
{
	public class DispensingHistoryForm : MonoBehaviour
	{
		//editor set
		public Button deleteButton;
		public Text headingText;
		public InputField daysSinceDispensedInput;
		public InputField instructionsInput;
		public InputField drugNameInput;
		public InputField quantityInput;
		public InputField repeatsInput;
		public InputField dispensedInput;
		public InputField pharmacistInitialsInput;
		public Button moveUpButton;
		public Button moveDownButton;

		private void Start()
		{
			// Only logs when a reference is unset; the component stays enabled.
			if (!headingText ||
			    !daysSinceDispensedInput ||
			    !drugNameInput ||
			    !quantityInput ||
			    !repeatsInput ||
			    !dispensedInput ||
			    !pharmacistInitialsInput ||
			    !deleteButton)
			{
				Debug.LogError("DispensingHistoryForm::Awake::One or more fields is unset. You must do this in the prefab using the inspector.");
			}
		}

		//prefilled with values from item, deletes npc data item 
		public void SetupForm(PharmacyPatientNPC npc, DispensingHistoryItem dispensingHistoryItem)
		{
			// The lambda reads npc.dispensingHistory when it is clicked, so the removal still
			// works after a move button has replaced the list with a new one.
			deleteButton.onClick.AddListener(delegate
			{
				npc.dispensingHistory.Remove(dispensingHistoryItem);
				Destroy(gameObject);
			});

			// The heading is built once here and is not refreshed by later edits to the days or
			// drug name fields.
			headingText.text = dispensingHistoryItem.daysSinceDispensed + " : " + dispensingHistoryItem.drugName;

			daysSinceDispensedInput.text = dispensingHistoryItem.daysSinceDispensed.ToString();
			daysSinceDispensedInput.onEndEdit.AddListener(delegate(string s)
			{
				try
				{
					// int.Parse throws on empty text, non-digits or values outside the int range.
					// For example, "" or "abc" lands in the catch, which stores 0 and rewrites the
					// field to "0".
					int days = int.Parse(s);
					dispensingHistoryItem.daysSinceDispensed = days;
				}
				catch (Exception)
				{
					dispensingHistoryItem.daysSinceDispensed = 0;
					daysSinceDispensedInput.text = "0";
				}
			});


			drugNameInput.text = dispensingHistoryItem.drugName;
			drugNameInput.onEndEdit.AddListener(delegate(string s) { dispensingHistoryItem.drugName = s; });


			quantityInput.text = dispensingHistoryItem.quantity.ToString();
			quantityInput.onEndEdit.AddListener(delegate(string s)
			{
				try
				{
					int quantity = int.Parse(s);
					dispensingHistoryItem.quantity = quantity;
				}
				catch (Exception)
				{
					dispensingHistoryItem.quantity = 0;
					quantityInput.text = "0";
				}
				
			});

			repeatsInput.text = dispensingHistoryItem.repeats.ToString();
			repeatsInput.onEndEdit.AddListener(delegate(string s)
			{
				try
				{
					int repeats = int.Parse(s);
					dispensingHistoryItem.repeats = repeats;
				}
				catch (Exception)
				{
					dispensingHistoryItem.repeats = 0;
					repeatsInput.text = "0";
				}
				
			});


			instructionsInput.text = dispensingHistoryItem.instructions;
			instructionsInput.onEndEdit.AddListener(delegate(string s) { dispensingHistoryItem.instructions = s; });

			dispensedInput.text = dispensingHistoryItem.dispensed.ToString();
			dispensedInput.onEndEdit.AddListener(delegate(string s)
			{
				try
				{
					int dispensed = int.Parse(s);
					dispensingHistoryItem.dispensed = dispensed;
				}
				catch (Exception)
				{
					dispensingHistoryItem.dispensed = 0;
					dispensedInput.text = "0";
				}
				
			});


			pharmacistInitialsInput.text = dispensingHistoryItem.pharmacist;
			pharmacistInitialsInput.onEndEdit.AddListener(delegate(string s)
			{
				dispensingHistoryItem.pharmacist = s;
			});


			moveUpButton.onClick.AddListener(delegate
			{
				//update the npcs internal list of dispensing history items
				Debug.Log("moving up");
				// Trace for [A,B,C] with the item B. A becomes prev. At B, B is added, the
				// enumerator skips to C, then A is added and prev becomes C. After the loop C is
				// appended, giving [B,A,C].
				List<DispensingHistoryItem> newDispensingHistory = new List<DispensingHistoryItem>();
				var enumerator = npc.dispensingHistory.GetEnumerator();

				// The first element is handled apart because it has no predecessor to swap with.
				bool firstElement = true;
				DispensingHistoryItem prev = null;
				while (enumerator.MoveNext())
				{
					if (firstElement)
					{
						if (enumerator.Current==dispensingHistoryItem)
						{
							Debug.Log("can't move top option up any further");
							// Leaves both the list and the sibling order unchanged.
							return;
						}
						else
						{
							firstElement = false;
							prev = enumerator.Current;
						}
					}
					else
					{
						if (enumerator.Current==dispensingHistoryItem)
						{
							newDispensingHistory.Add(dispensingHistoryItem);
							// Advances past the item so that the following Add places the previous
							// element after it.
							enumerator.MoveNext();
							// Keeps this form's position among its siblings in step with the list.
							// That holds only while sibling order matches list order.
							transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);
						}

						newDispensingHistory.Add(prev);
						prev = enumerator.Current;
					}
				}

				// If the item was last, as in [A,B,C] with the item C, prev ends as the List<T>
				// enumerator's past-the-end Current, which is null. The check then adds nothing,
				// giving [A,C,B].
				if (prev != null && !newDispensingHistory.Contains(prev))
				{
					newDispensingHistory.Add(prev);
				}

				npc.dispensingHistory = newDispensingHistory;
			});
			
			moveDownButton.onClick.AddListener(delegate
			{
				//update the npcs internal list of dispensing history items
				Debug.Log("moving down");
				List<DispensingHistoryItem> newDispensingHistory = new List<DispensingHistoryItem>();
				var enumerator = npc.dispensingHistory.GetEnumerator();

				while (enumerator.MoveNext())
				{
					// Trace for [A,B,C] with the item B. A is copied, then at B the next element C
					// is added before B, giving [A,C,B].
					if (enumerator.Current==dispensingHistoryItem)
					{
						if (enumerator.MoveNext())
						{
							newDispensingHistory.Add(enumerator.Current);
							newDispensingHistory.Add(dispensingHistoryItem);
							transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
						}
						else
						{
							newDispensingHistory.Add(dispensingHistoryItem);
							Debug.Log("can't move the last item any later");
							// Returns before reassigning, so the npc keeps its original list.
							return;
						}
					}
					else
					{
						newDispensingHistory.Add(enumerator.Current);
					}
				}
				
				npc.dispensingHistory = newDispensingHistory;
			});
		}
	}
}
