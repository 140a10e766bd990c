/*
 * Shows or hides this tutorial message's object; in timer mode, turning it on starts a coroutine
 * given disappearTime and TurnOff.
 */
using UnityEngine;

using EvleNor.Helpers;

namespace EvleNor
{
	/// <summary>
	/// Creates a tutorial message
	/// </summary>
	public class TutorialMessage : MonoBehaviour
	{
		public enum DisappearMode {onClick, onHighlight, onTimer};
		public DisappearMode mode;
		public float disappearTime = 10f;

		public void TurnOff()
		{
			gameObject.SetActive(false);
		}

		public void TurnOn()
		{
			gameObject.SetActive(true);
			if (mode == DisappearMode.onTimer)
				DelayedTurnOff();
		}

		public void DelayedTurnOff()
		{	
			// Unity cannot start a coroutine on an inactive object, so no timer starts while
			// hidden.
			if (gameObject.activeInHierarchy)
			    StartCoroutine(DelayedActions.Void(disappearTime, TurnOff));
		}
	}
}
