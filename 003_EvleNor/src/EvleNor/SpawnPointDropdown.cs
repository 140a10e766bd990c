using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
	// Description: A dropdown menu for spawnpoints
	public class SpawnPointDropdown : MonoBehaviour
	{
				
		/// <summary>
		/// Holds a Dropdown reference from this object and a static name list that stays between
		/// scenes.
		/// </summary>
		public bool includePlayer;
		Dropdown dropdown;

		// A globally available shared list of spawnpoints that will remain loaded across sessions.
		public static List<string> spawnPointNames = new List<string>();

		void Awake()
		{
			dropdown = GetComponent<Dropdown>();
			if(dropdown == null)
				Debug.LogError("SpawnPointDropdown::Start:: No Dropdown component on gameobject " + gameObject.name);
		}
		void OnEnable()
		{
		}
	}
}
