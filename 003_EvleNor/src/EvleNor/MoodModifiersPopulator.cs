using System.Collections;
using UnityEngine;

namespace EvleNor
{
	/// <summary>
	/// The MenuPopulator for generating Mood Modifier Forms - these forms cover the changes to an NPC's emotional (or displayed) state
	/// </summary>
	public class MoodModifiersPopulator : MenuPopulator
	{
		public GameObject moodModifiersFormPrefab;

		private Transform buttonTransform;
		private Response response;

		/// <summary>
		/// Clear and rebuild all existing forms for editing npc moods
		/// </summary>
		/// <param name="r"></param>
		public void Populate( Response r )
		{
			this.response = r;

			ClearTransform( null, 1 );

			// Assumes the add button is the last child that is left after ClearTransform.
			this.buttonTransform = this.transform.GetChild( this.transform.childCount - 1 );

			foreach (MoodModifier mm in r.moods)
			{
				StartCoroutine( this.DelayedCreateItem( mm ) );
			}
		}

		private IEnumerator DelayedCreateItem( MoodModifier item )
		{
			// Waiting until end of frame lets the cleared children be destroyed first, so the
			// button stays last.
			yield return new WaitForEndOfFrame();

			GameObject go = Instantiate( this.moodModifiersFormPrefab, this.transform, false );

			MoodModifiersForm form = go.GetComponent<MoodModifiersForm>();

			form.SetupForm( this.response, item );

			this.buttonTransform.SetAsLastSibling();
		}

		/// <summary>
		/// Adds a new mood modifier to this. response. Refreshes the form.
		/// </summary>
		public void AddNewMood()
		{
			MoodModifier mm = ScriptableObject.CreateInstance<MoodModifier>();

			// Defaults the mood to the NPC being edited; it is null when there is none.
			mm.npcid = MainNPCForm.current?.npcID;

			this.response.moods.Add( mm );

			Populate( this.response );
		}
	}
}
