/*
 * Sets the inherited scenario source and moderation filters to local and unmoderated in Awake.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace EvleNor
{
	public class LoadForEditScenarioMenu : LoadScenarioMenu
	{
		private void Awake()
		{
			selectedSource = ScenarioSource.LocalOnly;
			selectedModerationLevel = ModerationLevel.UnmoderatedOnly;
		}
	}
}
