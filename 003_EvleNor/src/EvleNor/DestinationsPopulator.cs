/*
 * Rebuilds the list of destination forms for a Response, creating one form per destination at the
 * end of the frame and keeping the add button at the bottom; AddNewDestination appends a blank
 * destination and repopulates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
	public class DestinationsPopulator : MenuPopulator
	{
		public GameObject destinationsFormPrefab;

		Transform buttonTransform;
		Response response;

		public void Populate(Response r)
		{
			response = r;
			ClearTransform(null, 1);
			// The last child is treated as the add button and is moved below each new form.
			buttonTransform = transform.GetChild(transform.childCount-1);
			foreach (WalkerDestination wd in r.destinations)
			{
				Globals.sessionManager.StartCoroutine(DelayedCreateItem(wd));
			}
		}

		IEnumerator DelayedCreateItem(WalkerDestination item)
		{
			yield return new WaitForEndOfFrame();
			DestinationForm form = Instantiate(destinationsFormPrefab, transform, false).GetComponent<DestinationForm>();
			form.SetupForm(response, item);
			buttonTransform.SetAsLastSibling();
		}

		public void AddNewDestination()
		{
			WalkerDestination wd = ScriptableObject.CreateInstance<WalkerDestination>();
			wd.npcid = MainNPCForm.current?.npcID;
			response.destinations.Add(wd);
			Populate(response);
		}
	}
}
