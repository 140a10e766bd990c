using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
	/// <summary>
	/// Casts a ray from the main camera each frame to find the InteractiveObject being looked at.
	/// Taps either run its default action, open a menu of actions or use the carried object on it.
	/// </summary>
	public class ContextMenu : Menu
	{
		public const float InteractFrequency = 0.01f;
		public const float InteractEventFrequency = 0.18f;
		public float interactDistance = 3.0f;

		private bool canCast = true;
		private bool canInteract = true;
		private GameObject indicator;
		protected TimedDestroy td;

		protected static bool casting = true;
		public static bool lookCursor = true;
		/// <summary>
		/// Carrying a projectile weapon extends the reach to the weapon range for this frame only.
		/// The distance is restored at the end.
		/// </summary>
		private float rayOffset = 0.1f;//To avoid doubling up with 0.0f
		protected static InteractiveObject lookingAt;

		public Transform head;
		public InteractiveObject carrying;
		protected int ignoreRayCastLayer;
		/// <summary>
		/// Saved in Awake so that the distance can be restored every frame.
		/// </summary>
		protected float originalInteractDistance = 0.0f;

		protected override void Awake()
		{
			ignoreRayCastLayer = LayerMask.NameToLayer("Ignore Raycast");
			originalInteractDistance = interactDistance;
			base.Awake();
		}
		
		// Update is called once per frame
		void LateUpdate ()
		{
			if (!isOpen && casting && canCast)
			{
				// Reset here as well so a range left from the weapon doesn't carry over when
				// nothing is carried.
				interactDistance = originalInteractDistance;
				// Change interact distance for TakeablePrjWeapon
				if (carrying != null)
				{
					var takeabablePrjWeapon = carrying as TakeableProjectileWeapon;
					if(takeabablePrjWeapon != null)
					{
						interactDistance = takeabablePrjWeapon.range;
						if (lookingAt != null)  
						{
							takeabablePrjWeapon.targeted = lookingAt.gameObject;                        
						}
						else
						{
							takeabablePrjWeapon.targeted = null;
						}
					}
					
				}

				InteractiveObject hitInteractiveObject = DetermineLooking();
				SetLookingAt(hitInteractiveObject);
			}

			if(!isOpen && casting && canInteract && ControlSchemeHandler.isTapping)
			{

				// Returns early, which skips the held-use block below for this frame.
				if(lookingAt == null)  return;

				// Can't interact for some amount of time after an interaction
				if(ControlSettingsMenu.gamerControls)
					StartCoroutine(CantInteract(InteractEventFrequency));

				// The tap is used up so it can't trigger a second interaction.
				ControlSchemeHandler.isTapping = false;  // Turn this off if we have a real hit
				
				TutorialMessage to = lookingAt.tutorialMessage;
				if(to != null)
				{
					to.TurnOff();
				}
				
				// A carried object takes priority, so only free hands can interact directly.
				if(carrying == null && lookingAt.canInteract)
				{
					lookingAt.interactingEntity = Globals.playerManager.avatar;

					// If the object has a default behaviour and gamer controls are used, perform that behaviour unless the object always opens a context menu
					if(lookingAt.defaultBehaviour != "" && ControlSettingsMenu.gamerControls && !lookingAt.alwaysContextMenu)
					{
						// Iterate menu options to find one matching the default behaviour. Execute it if so.
						Dictionary<string, Func<InteractiveObject, string>> menuOptions = lookingAt.getMenuOptions(false);
						bool foundDefaultBehaviour = false;
						foreach(KeyValuePair<string, Func<InteractiveObject, string>> pair in menuOptions)
						{
							if (pair.Key == lookingAt.defaultBehaviour) {
								ExecuteFunc(pair);
								foundDefaultBehaviour = true;
								break;
							}
						}

						// A missing default behaviour opens the full menu instead.
						if (!foundDefaultBehaviour) {
							Debug.Log("ContextMenu::Interact::Could not perform default behaviour [" + lookingAt.defaultBehaviour + "] on [" + lookingAt.gameObject.name + "]. Does this behaviour exist? Opened context menu instead.");
							open();
						}
					// Otherwise always open a context menu once we interacted with an object
					} else {
						open();
					}
				}
				else if(carrying != null)
				{
					carrying.UseOn(lookingAt);
				}
			}

			// Use an "interactive object" which is being carried on another interactive object (e.g. useing a spanner on a pipe). This code runs every tick.
			if(!isOpen && casting && canInteract && ControlSchemeHandler.isHeld && carrying != null)
			{
				// Runs every frame while held, and lookingAt may be null here.
				carrying.UseOn(lookingAt);
			}

			//Reset it, in case it's changed by the TakeableProjectileWeapon
			interactDistance = originalInteractDistance;
		} // LateUpdate()

		protected InteractiveObject DetermineLooking()
		{
			InteractiveObject result = null;
			Vector3 origin = Camera.main.transform.position;
			// Without gamer controls a tap aims the ray at the touch point, or at the mouse while
			// Interact is held. The distance passed to Raycast limits the reach.
			Ray ray = new Ray(origin, Camera.main.transform.forward * interactDistance);
			Debug.DrawRay(origin, Camera.main.transform.forward * interactDistance, Color.green, InteractFrequency);
			if(!ControlSettingsMenu.gamerControls && ControlSchemeHandler.isTapping)
			{
				ray = Camera.main.ScreenPointToRay(ControlSchemeHandler.startedTouchPosition);
				if(Input.GetButton("Interact"))
				{
					ray = Camera.main.ScreenPointToRay(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
				}
			}

			RaycastHit hit = new RaycastHit();
			if (Physics.Raycast(ray, out hit, interactDistance))
			{
				Transform objectHit = hit.collider.gameObject.transform;
			
				if(lookCursor && ControlSettingsMenu.gamerControls)
				{
					if(indicator == null)
					{
						indicator = GameObject.CreatePrimitive(PrimitiveType.Sphere);
						indicator.transform.localScale = new Vector3(0.015f, 0.015f, 0.015f);
						indicator.GetComponent<Renderer>().material.color = Color.green;
						indicator.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
						indicator.GetComponent<Collider>().enabled = false;
						indicator.layer = ignoreRayCastLayer;
						// The marker sphere has no collider and sits on the Ignore Raycast layer
						// so it never blocks the ray. It destroys itself about two
						// InteractFrequency periods after it was last refreshed.
						td = indicator.AddComponent<TimedDestroy>();
					}
					indicator.transform.position = hit.point;
					td.lifetime = InteractFrequency * 2;
				}
			
				result = objectHit.GetComponent<InteractiveObject>();
				// Safeguard for interactable on an object but a non interactable part of the object
				while(result == null && objectHit.parent != null)
				{
					objectHit = objectHit.parent;
					result = objectHit.GetComponent<InteractiveObject>();
				}
			}
			else if(ControlSettingsMenu.gamerControls)
			{
				if (indicator != null) {
					Destroy(indicator);
				}
				if(isOpen)
				{
					Debug.Log("ContextMenu::LateUpdate::Closing the menu because your ray didn't hit anything.");
					close();
				}
			}
			return result;
		} // DetermineLooking()

		public void ExecuteFunc(KeyValuePair<string, Func<InteractiveObject, string>> pair)
		{
			// Closes the menu first and then runs the action, passing null as its argument. The
			// returned text is shown and reported as an event in the form
			// "player.<objectName>.<key>".
			close();
			if(lookingAt != null)
			{
				lookingAt.interactingEntity = Globals.playerManager.avatar;
			}

			string infoText = pair.Value(null);
			Globals.gameText.SetText(infoText);

			// Notify the player interacted with the object with the given function
			if(lookingAt != null)
			{
				Globals.scenario.NotifyEvents("player." + lookingAt.objectName + "." + pair.Key);
			}
		}
		
		protected IEnumerator CantCast(float t = 0.01f)
		{
			canCast = false;
			yield return new WaitForSeconds(t);
			canCast = true;
		}
		
		protected IEnumerator CantInteract(float t = InteractEventFrequency)
		{
			canInteract = false;
			yield return new WaitForSeconds(t);
			canInteract = true;
		}

		public void PauseInteraction()
		{
			StartCoroutine(CantInteract(InteractEventFrequency));
		}
		
		// Arguably this shouldn't be in this script, maybe a managerment script
		public void SetLookingAt(InteractiveObject objLookingAt)
		{
			// Use this check to manage multiple ContextMenu components...
			if(lookingAt != objLookingAt)
			{
				if(lookingAt != null)
				{
					lookingAt.unhighlight();
				}
				
				lookingAt = objLookingAt;
				
				if(lookingAt != null)
				{
					lookingAt.highlight();
				}
			}
			
			// Set
			if(lookingAt != null)
			{

				string objDisplayName = lookingAt.displayName;
				if(carrying != null)
				{
					// While carrying, the label reads as verb, carried item, preposition and
					// target.
					Globals.objectText.SetText(carrying.GetVerb(lookingAt) + " " + carrying.displayName + " " + carrying.GetPreposition(lookingAt) + " " + objDisplayName);
				}
				else
				{
					Globals.objectText.SetText(objDisplayName);
				}
				
			}
			else
			{
				Globals.objectText.SetText("");
			}
		}
		
		public static void UnsetLookingAt()
		{
			if(lookingAt != null)
			{
				lookingAt.unhighlight();
				lookingAt = null;
			}
		}
		
		public static void SetCasting(bool flag)
		{
			casting = flag;
		}

		public override void open(bool playSound = true)
		{
			if(lookingAt != null)
			{
				// Opens only when no other menu is open, giving this menu priority.
				if(Menu.currentlyOpen == null)//This menu has priority..
				{
					ContextMenuPopulator cmp = canvasUI.GetComponent<ContextMenuPopulator>();

					lookingAt.interactingEntity = Globals.playerManager.avatar;
					// Pull the functions from the object on a custom method signature
					Dictionary<string, Func<InteractiveObject, string>> menuOpts = lookingAt.getMenuOptions(false);
					
					// With no actions, nothing opens and the populator is left unchanged.
					if(menuOpts.Count == 0)
						return;

					cmp.SetValues(lookingAt.objectName, menuOpts);						

					// A single action runs straight away unless the object forces the menu.
					if(menuOpts.Count == 1 && lookingAt.alwaysContextMenu == false)
					{
						ignoreKeyPress = false;
						// Execute first func
						foreach(KeyValuePair<string, Func<InteractiveObject, string>> pair in menuOpts)
						{
						 	ExecuteFunc(pair);
						}
					}
					else
					{
						base.open(playSound);
					}
				}
				else
				{
					Debug.Log("ContextMenu::open::Couldn't open " + lookingAt.objectName + " because of other menus:");
					Debug.Log(Menu.currentlyOpen.GetType().ToString());
				}
			}
		}
	}
}
