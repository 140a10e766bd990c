using System.Collections;
using UnityEngine;

namespace EvleNor
{
	/// <summary>
	/// Builds one InteractEventForm for each interaction of a Response and keeps the add button as
	/// the last child.
	/// </summary>
	public class InteractEventPopulator : MenuPopulator
	{
		public GameObject interactEventFormPrefab;

		private Transform buttonTransform;
		private Response response;

		/// <summary>
		/// Clear and rebuild all existing forms for editing npc interactions
		/// </summary>
		/// <param name="r"></param>
		public void Populate( Response r )
		{
			this.response = r;

			ClearTransform( null, 1 );

			// Assumes the add button is the last child that is left after ClearTransform.
			this.buttonTransform = this.transform.GetChild( this.transform.childCount - 1 );

			foreach (InteractEvent ie in r.interactions)
			{
				// Items are created at end of frame, after the cleared children are gone, so the
				// button stays last and the indices stay valid.
				StartCoroutine( this.DelayedCreateItem( ie ) );
			}
		}

		private IEnumerator DelayedCreateItem( InteractEvent item )
		{
			yield return new WaitForEndOfFrame();

			GameObject go = Instantiate( interactEventFormPrefab, this.transform, false );

			InteractEventForm form = go.GetComponent<InteractEventForm>();

			form.SetupForm( response, item );

			this.buttonTransform.SetAsLastSibling();
		}

		/// <summary>
		/// Adds a new npc interact event to the Response UI
		/// </summary>
		public void AddNewInteractEvent()
		{
			InteractEvent ie = ScriptableObject.CreateInstance<InteractEvent>();

			// With no NPC being edited, npcid starts as null.
			ie.npcid = MainNPCForm.current?.npcID;

			this.response.interactions.Add( ie );

			// Rebuilding everything keeps the UI order in line with the list order.
			Populate( this.response );
		}
	}
}
