/*
 * An interactive object that, when entered, moves the interacting entity straight to the endPoint
 * transform and logs the entry.
 */
using UnityEngine;
using System.Collections.Generic;
using EvleNor;

namespace EvleNor
{	
	public class WarpDoor : InteractiveObject
	{
		public bool canEnter = true;
		public Transform endPoint;


		public override void Awake()
		{
			// Checked before base.Awake, so a door without an endPoint is disabled from the start
			// and never offers "enter".
			if (endPoint == null)
			{
				Debug.LogError(this.gameObject.name + "::WarpDoor::No endPoint set! - warppoint will not be usable.");
				canEnter = false;
			}
			base.Awake();
		}
	
		public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
		{
			Dictionary<string, System.Func<InteractiveObject, string>> menuOptions = base.getMenuOptions(fetchAll);		
			if (canEnter)
			{	 
				// The delegate ignores its target and calls enter() with no argument. It discards
				// enter's result, and the option itself returns an empty string.
				menuOptions.Add(
					"enter", delegate (InteractiveObject target) {  
						this.enter();
						return "";
					}
				);
			}
			return menuOptions;
			
		}

		public string enter(InteractiveObject target = null)
		{
			// Both conditions are checked again here, so a door disabled after its menu was built
			// still refuses. An empty string means success; any other text is the refusal message.
			bool result = canEnter == true && (endPoint != null);
			if (result) {
				Globals.sessionManager.LogAction("entered", this.objectName);
				interactingEntity.transform.position = endPoint.position;
				return "";
			}
			else return "You can't enter that right now.";
		}
	}

}
