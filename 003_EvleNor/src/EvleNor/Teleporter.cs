using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{

	public class Teleporter : MonoBehaviour
	{
		public float		fadeSpeed = 0.5f;
		public Transform	destination;
		public Fader		fader;
		/// <summary>
		/// float.MaxValue means no teleport has been started.
		/// </summary>
		public float		startTime = float.MaxValue;
		/// <summary>
		/// -2 is idle. PhaseStateChange sets 1 while fading out and 2 while fading in, and returns
		/// to -2 after the fade in.
		/// </summary>
		private int			phase = -2;
		private int			lastPhase;

		// Use this for initialization
		void Awake()
		{
			if (fader == null)
			{
				GameObject obj = GameObject.Find("GUI_FadeScreen");
				if (obj != null)
					fader = obj.GetComponent<Fader>();
			}
			if (fader == null)
				Debug.Log("Teleporter::Awake:: Could not find GUI_FadeScreen! Teleporting will not work.");
		}

		public void SetupTeleporter(Transform dest, float fadeSp)
		{
			phase = -2;
			lastPhase = -1;
			if (fader == null)
			{
				GameObject obj = GameObject.Find("GUI_FadeScreen");
				if (obj != null)
					fader = obj.GetComponent<Fader>();
			}
			if (fader == null)
				Debug.Log("Teleporter::SetupTeleporter:: Cannot do fade, can't find a fader!");
			destination = dest;
			fadeSpeed = fadeSp;
			startTime = Time.time;
			// Uses the string overload, so the coroutine can be found by name.
			StartCoroutine("PhaseStateChange", 1); // fade out starts
		}

		public void DoFade()
		{
			int p = teleportingPhase();
			// Acts only on the first FixedUpdate after entering phase 2, when the screen is dark,
			// so the player moves while the screen is hidden.
			if (lastPhase != p && p == 2)
			{
				// A second fade-in call, on top of the one PhaseStateChange started on entering
				// phase 2.
				fader.StartFader(false, fadeSpeed, null, "");
				Globals.playerManager.avatar.transform.position = destination.position;
				Globals.playerManager.avatar.transform.rotation = destination.rotation;
				DisableableMouseLook.ResetFacing();
			}
			lastPhase = p;
		}

		void FixedUpdate()
		{
			// Idle phase -2 is not zero, so DoFade runs every fixed step; it only acts on the
			// change into phase 2.
			if (teleportingPhase() != 0) // not 'doing'
				DoFade();
		}

		/// <summary>
		/// Gets which phase of the action the player is in
		/// </summary>
		/// <returns>-2, not teleporting; 1, fade out in progress; 2, fade in in progress, beginning of it can move player; 4, fade over</returns>
		public int teleportingPhase()
		{
			return phase;
		}

		private IEnumerator PhaseStateChange(int phase)
		{
			this.phase = phase;
			switch (phase)
			{
				case 1:
					fader.StartFader(true, fadeSpeed, null, "");
					// Moves to fade in after a third of fadeSpeed, whether or not the fade out has
					// finished. For fadeSpeed 0.5 that is about 0.17 seconds.
					yield return new WaitForSeconds(fadeSpeed/3.0f);
					StartCoroutine("PhaseStateChange", 2);
					break;
				case 2:
					fader.StartFader(false, fadeSpeed, null, "");
					yield return new WaitForSeconds(fadeSpeed / 3.0f);
					this.phase = -2; // wait for start call to occur again
					break;
				default:
					this.phase = -2; // wait for start call to occur again
					break;
			}
			yield return null;
		}
	}
}
