/*
 * Rebuilds the context menu from a dictionary of option names to functions, as passed by
 * ContextMenu.open with the looked-at object's name: old buttons are cleared, then one prefab
 * button is made per option and labelled by localizing "Functions/" plus the option name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace EvleNor
{
	public class ContextMenuPopulator : MonoBehaviour
	{
		public Text titleText;
		public Transform buttonListTransform;
		
		public GameObject contextMenuButtonPrefab;
		
		public void SetValues(string heading, Dictionary<string, System.Func<InteractiveObject, string>> menuOpts)
		{
			if(titleText != null)
			{
				titleText.text = heading;
			}
			
			// Destroy is deferred to the end of the frame, so childCount stays fixed while this
			// loop runs.
			for(int i = 0 ; i < buttonListTransform.childCount ; i++ )
			{
				Destroy(buttonListTransform.GetChild(i).gameObject);
			}

			foreach(var option in menuOpts)
			{
				if(buttonListTransform != null)
				{
					if(contextMenuButtonPrefab != null)
					{
						GameObject button = Instantiate(contextMenuButtonPrefab);
						button.transform.SetParent(buttonListTransform, false);
						Button b = button.GetComponentInChildren<Button>(true);

						// Somehow clone the function reference so AddListener works
						var clonedFunc = new System.Func<InteractiveObject, string>(option.Value);

						// A click hands the option name and function back to
						// ContextMenu.ExecuteFunc, which closes the menu and runs the function.
						b.onClick.AddListener( (() => Globals.contextMenu.ExecuteFunc(new KeyValuePair<string, System.Func<InteractiveObject, string>>(option.Key, clonedFunc))));
	
						button.transform.Find("ButtonText").GetComponent<Text>().text = EvleNor.Helpers.SafeLocalize.Localize("Functions/" + option.Key);
					}
					else
					{
						Debug.LogError("ContextMenuPopulator::No context menu button prefab object defined.");
					}
				}
				else
				{
					Debug.LogError("ContextMenuPopulator::No button list transform defined.");
				}
			}
		}
	}
}
