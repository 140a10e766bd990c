using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using EvleNor.Helpers;

namespace EvleNor
{
	/// <summary>
	/// Base for every menu. A menu counts as shown while isOpen is true; currentlyOpen tracks the
	/// one most recently opened, and nextMenu/lastMenu chain sub-menus so closing one opens the
	/// next.
	/// </summary>
	public class Menu : VRGUI
	{
		protected const float PauseDuration = 0.2f;

		public bool isOpen;
		public bool keyOpens = false;
		public bool keyOpensOnlyIfNoOtherMenus;
		public bool openable = true;
		public KeyCode openKey = KeyCode.Escape;
		public KeyCode openKey2 = KeyCode.JoystickButton1;
		public bool keyCloses = true;
		public KeyCode closeKey = KeyCode.Minus;
		public bool keyBack = true;
		public KeyCode backKey = KeyCode.Escape;
		public GUIContent heading = new GUIContent("Menu");
		[HideInInspector]
		public bool ignoreReopen;
		/// <summary>
		/// Shared by all menus, so a key press handled by one menu is ignored by every other menu
		/// for PauseDuration seconds.
		/// </summary>
		protected static bool ignoreKeyPress = false;		// this variable can be used to temporarily suspend key reacting for a few game cycles - prevents bouncing open/close menus
		protected int selectedMenuItem = 0;
		protected List<string> selectableMenuItems = new List<string>();

		private static float DEFAULT_SCROLL_SENSITIVITY = 10;
		public bool ignoreInCount;
		public static Menu mainMenu;
		public bool displayMobileUIIcons;
		private Menu nextMenu = null;
		protected static GameObject topBanner;//banner that appears across the top of the simple mode UI and Open XYZ menu messages
		public bool displayTopBanner;

		protected static GameObject simpleModeButtons;
		public static Menu currentlyOpen;
		public Menu lastMenu = null;

		public static bool vrMode = false;
		public static GameObject player = null;

		public GameObject canvasUI = null;
		public GameObject editModeSideBar;
		public static GameObject staticEditModeSideBar;

		public void openMainMenu()
		{
			if (mainMenu != null)
			{
				closeAllMenus();
				mainMenu.open(true);
				return;
			}

			Debug.Log("Menu::openMainMenu::Cannot open main menu - no main menu defined.");
		}

		protected virtual void OnEnable()
		{
			SceneManager.sceneLoaded += SceneLoaded;
		}

		protected virtual void Awake()
		{
			// start by making sure all arrays and collections are instantiated (this is more efficient than doing it the first time they are accessed - however it does cost extra time at startup)
			selectableMenuItems = new List<string>();

			// Backspace is swapped for keypad minus, so a menu holding a text field is not closed
			// by deleting a character.
			if (closeKey == KeyCode.Backspace)
				closeKey = KeyCode.KeypadMinus;

			if (editModeSideBar != null)
			{
				staticEditModeSideBar = editModeSideBar;
			}
		}

		/// <summary>
		/// Looks up the shared banner and mobile buttons by name once; later menus reuse the static
		/// references. Both must exist before UpdateCursorState or the Enable* calls run.
		/// </summary>
		public virtual void OnManagerLoaded()
		{
			if (topBanner == null)
			{
				topBanner = GameObject.Find("Top Banner");
			}

			if (topBanner == null)
			{
				Debug.LogError(gameObject.name + "::Menu::Awake::No Top Banner gameobject found. Can't enable/disable it when menus are opened/closed...");
			}

			if (simpleModeButtons == null)
			{
				simpleModeButtons = GameObject.Find("mobile-control-icons");
			}

			if (simpleModeButtons == null)
			{
				Debug.LogError("Menu::Awake::No mobile-control-icons gameobject found. Can't enable/disable it when menus are opened/closed...");
			}
		}

		protected virtual void Start()
		{
			if (isOpen)
			{
				open();
			}

			UpdateCursorState();
		}

		protected virtual void Update()
		{
			if (isOpen && !ignoreKeyPress)
			{
				// go back to the previous menu or fully close the visible menus, depending on the key pressed
				if (keyBack)
				{
					// Input.GetButton stays true while Cancel is held, so the IgnoreKeyPress pause
					// is what stops one held press from walking back through several menus.
					if (Input.GetKeyDown(backKey) || Input.GetButton("Cancel"))
					{
						StartCoroutine(IgnoreKeyPress(PauseDuration));
						openLastMenu();
					}
				}

				if (keyCloses)
				{
					if (Input.GetKeyDown(closeKey))
					{
						StartCoroutine(IgnoreKeyPress(PauseDuration));
						close();
					}
				}
			}
			// OPENIN NEW MENUS
			if (!isOpen && !ignoreKeyPress)
			{
				if (keyOpens)
				{
					if (Input.GetKeyDown(openKey) || Input.GetKeyDown(openKey2))
					{
						// With keyOpensOnlyIfNoOtherMenus set, the open key does nothing while any
						// menu is current, so Escape goes back in the open menu instead of also
						// opening this one.
						if (!keyOpensOnlyIfNoOtherMenus || (keyOpensOnlyIfNoOtherMenus && currentlyOpen == null))
						{
							if (openable)
							{
								open();
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Raises the shared ignoreKeyPress flag for t seconds. If the object running it is
		/// disabled mid-wait the flag can stay raised; SceneLoaded clears it on the next scene
		/// load.
		/// </summary>
		public IEnumerator IgnoreKeyPress(float t = PauseDuration)
		{
			ignoreKeyPress = true;
			yield return new WaitForSeconds(t);
			ignoreKeyPress = false;
		}

		public IEnumerator IgnoreReopen(float t = PauseDuration)
		{
			ignoreReopen = true;
			yield return new WaitForSeconds(t);
			ignoreReopen = false;
		}

		// this test returns true if one of the menu items has been selected - it's up to the subclass of Menu to determine what to do with a selected menu item
		protected bool IsClicked(string selectedMenuId)
		{
			// Guards against a selectedMenuItem index beyond the list, including an empty list.
			if (selectableMenuItems.Count > selectedMenuItem)
			{
				if (!ignoreKeyPress && (Input.GetButton("Submit") && selectableMenuItems[selectedMenuItem] == selectedMenuId))
				{
					StartCoroutine(IgnoreKeyPress(PauseDuration));
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Opening an already open menu returns early unless its canvas was deactivated, in which
		/// case the canvas is shown again.
		/// </summary>
		public virtual void open(bool playSound = true)
		{
			if (isOpen)
			{
				if (canvasUI != null)
				{
					//If we are already open, return (doesn't need to re-do what we have done below).
					if (canvasUI.activeInHierarchy)
					{
						Debug.Log(heading.text + "::open::Was already open.");
						return;
					}

				}
				else
				{
					Debug.Log(heading.text + "::open::Was already open.");
					return;
				}
			}

			ContextMenu.SetCasting(false);

			if (openable == true)
			{
				SetCurrentlyOpen(this);

				DisableEditModeSideBar();

				// Set before the sound and animation so a second call in the same frame hits the
				// early return above.
				isOpen = true; // ...to stop bouncing of multiple pressed menu buttons by the player

				if (playSound && Globals.sfxManager != null) Globals.sfxManager.PlaySfx("MenuOpen");

				if (player)
				{
					player.GetComponent<PlayerAnimationController>().StopMovement();
				}

				if (canvasUI != null)
				{
					// In VR the canvas parent is placed 1 unit in front of the camera, facing the
					// camera's view direction.
					if(vrMode==true)
                    {
						canvasUI.transform.parent.rotation = Quaternion.LookRotation(Camera.main.transform.forward);
						canvasUI.transform.parent.position = Camera.main.transform.position + Camera.main.transform.forward * 1.0f;
					}
					Animator openAnim = canvasUI.GetComponent<Animator>();
					canvasUI.SetActive(true);

					// scrolling speed of the content seems to be affected by window size. 
					// In my case, a maximised window at 1920 x 1080 doesn't scroll at same speed as a small window at 640 x 400. 
					// So we need to reset to a default at the start of any menu that contains a scroll rect. Value of 10 seems 'ok' for mouse, keyboard and finger control
					ScrollRect[] scrollers = canvasUI.transform.GetComponentsInChildren<ScrollRect>();
					foreach (ScrollRect sr in scrollers)
					{
						sr.scrollSensitivity = DEFAULT_SCROLL_SENSITIVITY;
					}

					if (openAnim != null)
						openAnim.SetTrigger("Open");
					else
						Debug.Log("Menu::Open::" + canvasUI.gameObject.name + " has no Animator parameter");
				}

				// StartCoroutine fails on an inactive object, so the key pause is only started
				// when this menu's object is active.
				if (gameObject.activeInHierarchy)
				{
					StartCoroutine(IgnoreKeyPress(PauseDuration));
				}

				Globals.sessionManager.LogAction("opened menu", this.GetType().ToString());
			}

			UpdateCursorState();
		}

		/// <summary>
		/// Hides the edit side bar and refreshes its localized label; the " [1]" suffix is shown
		/// only with gamer controls. Throws if no menu has assigned staticEditModeSideBar or the
		/// child "EditButton/Text" is missing.
		/// </summary>
		protected void DisableEditModeSideBar()
		{
			staticEditModeSideBar.SetActive(false);
			Text editText = staticEditModeSideBar.transform.Find("EditButton/Text").GetComponent<Text>();
			if (ControlSettingsMenu.gamerControls)
			{
				editText.text = I2.Loc.LocalizationManager.GetTranslation("Menus/Edit", true, 0, true, false, null, null, true) + " [1]";
			}
			else
			{
				editText.text = I2.Loc.LocalizationManager.GetTranslation("Menus/Edit", true, 0, true, false, null, null, true);
			}
		}

		public void close(bool playSound)
		{
			close(playSound, false);
		}

		/// <summary>
		/// With an Animator and immediately false, the canvas hides only after the closing
		/// animation returns to Idle, and the queued nextMenu opens then; otherwise both happen at
		/// once.
		/// </summary>
		public virtual void close(bool playSound = true, bool immediately = false)
		{

			if (!isOpen)
				return;

			isOpen = false;

			if (playSound && Globals.sfxManager != null) Globals.sfxManager.PlaySfx("MenuClose");

			if (this != null && gameObject != null && gameObject.activeInHierarchy)
			{
				StartCoroutine(IgnoreKeyPress(PauseDuration));
			}

			UpdateCursorState();

			// When a sub-menu is queued, currentlyOpen is left alone so the next menu's open()
			// replaces it.
			if(nextMenu==null)
				SetCurrentlyOpen(nextMenu);

			if (canvasUI != null) // If we have a UI canvas
			{
				Animator anim = canvasUI.GetComponent<Animator>();

				if (anim != null && anim.isActiveAndEnabled && !immediately) // and have an Animator we can play a closing animation with
				{
					anim.SetTrigger("Closed");

					// If this object is inactive the coroutine cannot start, so the canvas stays
					// active after the Closed trigger.
					if (this.gameObject.activeInHierarchy) // and we are not in the process of being destroyed
					{
						// wait for the 'closing' animation to finish, then close up
						StartCoroutine(DelayedCanvasUIClose(anim));
					}
				}
				else
				{
					Debug.Log(canvasUI.name + "::close::No Animator component to close with. Closing instantly instead."); // Can do this if we don't have an Animator or we want to close immediately
					CanvasClose();
				}
			}
			else
			{
				if (GetType() != typeof(WaypointNavigationMenu))
					Debug.LogError(heading.text + "::close::No canvasUI present. Using old UI system. This is bad.");

				// Without a canvas there is no delayed close, so the queued menu opens here;
				// nextMenu is not cleared on this path.
				if (nextMenu != null)
				{
					nextMenu.open();
				}
				else if (staticEditModeSideBar != null)
				{
					staticEditModeSideBar.SetActive(Scenario.editMode);
					UpdateCursorState();
				}
			}

			Globals.sessionManager.LogAction("closed menu", this.GetType().ToString());
		}

		private IEnumerator DelayedCanvasUIClose(Animator anim)
		{
			if (anim != null && canvasUI.activeInHierarchy)
			{
				bool closedStateReached = false;
				bool returnedToIdle = false;

				// Waits for two steps in order: first the Closed state with no transition in
				// progress, then Idle after it, so the canvas is not hidden mid-animation.
				while (!closedStateReached || !returnedToIdle)
				{
					if (!anim.IsInTransition(0) && !closedStateReached)
						closedStateReached = anim.GetCurrentAnimatorStateInfo(0).IsName("Closed");
					if (!anim.IsInTransition(0) && closedStateReached && !returnedToIdle)
						returnedToIdle = anim.GetCurrentAnimatorStateInfo(0).IsName("Idle");

					yield return new WaitForEndOfFrame();
				}
			}

			CanvasClose();
		}

		protected void CanvasClose()
		{
			if (canvasUI != null && canvasUI.activeInHierarchy)
			{
				canvasUI.SetActive(false);
			}

			if (nextMenu != null)
			{
				nextMenu.open();
				nextMenu = null;
			}
			else if (staticEditModeSideBar != null)
			{
				staticEditModeSideBar.SetActive(Scenario.editMode);
				UpdateCursorState();
			}
		}

		public void toggle()
		{
			if (isOpen)
				openLastMenu();
			else
				open();
		}

		/// <summary>
		/// Recomputes cursor, mouse look, highlight, banner and mobile buttons from every Menu in
		/// the scene. Menus with ignoreInCount do not count as open.
		/// </summary>
		public void UpdateCursorState()
		{
			Menu[] allMenues = (Menu[])GameObject.FindObjectsOfType(typeof(Menu));
			bool aMenuIsOpen = false;
			bool iAmOpen = false;
			bool displayMobileIconsSet = false;

			foreach (Menu menu in allMenues)
			{
				if (menu != null && menu.ignoreInCount == false && menu.isOpen == true)
				{
					aMenuIsOpen = true;
					if (this == menu)
					{
						iAmOpen = true;
					}
					if (menu.displayMobileUIIcons && !ControlSettingsMenu.gamerControls)
					{
						displayMobileIconsSet = true;
					}
				}
			}

			if (!aMenuIsOpen)
			{
				// Movement is restored only while the NavMeshAgent is disabled, leaving
				// agent-driven movement untouched.
				if (player && !player.GetComponent<NavMeshAgent>().enabled)
					player.GetComponent<PlayerAnimationController>().doMovement = true;

				Globals.highlightRenderer.enabled = true;
			}

			if (aMenuIsOpen)
			{
				DisableEditModeSideBar();
				Globals.highlightRenderer.enabled = false;
				DisableableMouseLook.Pause();

				if (!vrMode)
				{
					Cursor.visible = true;
					Cursor.lockState = CursorLockMode.Confined;
				}
				else
				{
					Cursor.visible = false; // but perhaps 'true' for the menus, false for the game
					Cursor.lockState = CursorLockMode.Confined;
				}

				// Banner and mobile buttons change only when this menu is one of the open ones, so
				// a call from a closed menu does not override the open menu's layout.
				if (iAmOpen && topBanner != null && topBanner)
				{
					if (displayMobileUIIcons && !ControlSettingsMenu.gamerControls)
					{
						EnableSimpleModeButtons(true);
						Button[] buttons = simpleModeButtons.GetComponentsInChildren<Button>();
						foreach (Button b in buttons)
						{
							b.interactable = true;
							GetFontSize resetFont = b.gameObject.GetComponentInChildren<GetFontSize>();
							if (resetFont != null)
							{
								resetFont.OnEnable();//this resets the font, in case a menu called it
							}
						}
						EnableTopBanner(false);
					}
					else
					{
						EnableSimpleModeButtons(displayMobileIconsSet);
						Button[] buttons = simpleModeButtons.GetComponentsInChildren<Button>();
						foreach (Button b in buttons)
						{
							b.interactable = displayMobileIconsSet;
						}
						// The top banner shows only when no open menu asks for mobile icons and
						// this menu wants the banner.
						EnableTopBanner(!displayMobileIconsSet && displayTopBanner);
					}
				}

			}
			else
			{
				if (ControlSettingsMenu.gamerControls)
				{
					DisableableMouseLook.Unpause();

					Cursor.visible = false; // but perhaps 'true' for the menus, false for the game
					Cursor.lockState = CursorLockMode.Locked;

					if (topBanner != null)
					{
						//top and floating simple banner off
						EnableTopBanner(false);
						EnableSimpleModeButtons(false);
					}
					else
					{
						Debug.LogError("Menu::UpdateCursorState::No top banner!");
					}
				}
				else
				{
					DisableableMouseLook.Unpause();
					Cursor.visible = true;
					Cursor.lockState = CursorLockMode.Confined;

					if (topBanner != null)
					{
						//top and floating simple banner off
						EnableTopBanner(false);
						EnableSimpleModeButtons(true);
						Button[] buttons = simpleModeButtons.GetComponentsInChildren<Button>();
						foreach (Button b in buttons)
						{
							b.interactable = true;
							GetFontSize resetFont = b.gameObject.GetComponentInChildren<GetFontSize>();
							if (resetFont != null)
							{
								resetFont.OnEnable();//this resets the font, in case a menu called it
							}
						}
					}
				}
			}
		}

		public void setOpenable(bool flag)
		{
			openable = flag;
		}

		/// <summary>
		/// Closing with nextMenu set reopens lastMenu after the close. If lastMenu is null,
		/// nextMenu keeps any earlier value.
		/// </summary>
		public void openLastMenu()
		{
			if (lastMenu != null)
			{
				if (lastMenu != this)
				{
					nextMenu = lastMenu;
				}
				else
				{
					nextMenu = null;
				}
			}
			close();
		}

		public void openSubMenu(string type)
		{
			// Looks up the sub-menu by component type name on this same GameObject.
			Menu submenu = (Menu)GetComponent(type);
			if (submenu != null)
			{
				nextMenu = submenu;
				submenu.lastMenu = this;
				close();
			}
			else
			{
				Debug.LogError("Menu::openSubMenu::Submenu script (" + type + ") is not present on the same object as the parent menu script (" + this.GetType() + ").");
			}
		}

		public void openSubMenu(Menu submenu)
		{
			// submenu.heading is read before the null check, so a null submenu throws here instead
			// of reaching the error branch.
			Debug.Log("opening submenu " + submenu.heading.text);
			if (submenu != null)
			{
				nextMenu = submenu;
				submenu.lastMenu = this;
				close();
			}
			else
			{
				Debug.LogError("Menu::openSubMenu::Submenu does not exist?");
			}
		}

		public virtual void ReportChosenValue(int chosen)
		{
			Debug.Log("Menu::ReportChosenValue:: Received a chosen value of " + chosen + " but there was no overload of ReportChosenValue to determine what to do with it!");
		}



		/// <summary>
		/// Closes the current menu and its parent at once, without sound, and clears nextMenu so
		/// nothing reopens. Menus further up the chain are not closed.
		/// </summary>
		public static void closeAllMenus()
		{
			if (currentlyOpen != null)
			{
				if (currentlyOpen.lastMenu != null)
				{
					currentlyOpen.lastMenu.close(false, true);
				}
				currentlyOpen.nextMenu = null;
				currentlyOpen.close(false, true);
			}
		}


		private void SceneLoaded(Scene s, LoadSceneMode m)
		{
			Menu.ignoreKeyPress = false;
		}
		/// <summary>
		/// A second error arriving while the box is open is appended to the open box instead of
		/// replacing it. With onTop false and another menu open, OK returns to that menu; otherwise
		/// OK just closes the box.
		/// </summary>
		public static void DisplayErrorMessage(string message, string heading = "Error", bool onTop = false)
		{
			if (Globals.fader.isBlack)
				Globals.fader.StartFader(false, 3.0f);

			Debug.Log("Displaying Error Message " + message);
			ErrorMenu em = Globals.MenuGameObject.GetComponent<ErrorMenu>();
			if (em == null)
			{
				// Menu might be swithced off in Hierarchy
				Debug.LogError("Menu::DisplayErrorMessage::Could not find an ErrorMenu on the menu game object! Can not display error message.");
			}
			if (Globals.sessionManager != null)
			{
				Globals.sessionManager.LogAction("error", message);
			}

			// em is used here even when the lookup above returned null, so a missing ErrorMenu
			// throws a NullReferenceException.
			if (!em.isOpen)
			{
				em.SetMessage(message, heading);
			}
			else
			{
				em.AddMessage(message);
			}

			if (currentlyOpen != null)
			{
				if (!onTop)
				{
					if (!em.isOpen)
					{
						em.okButton.onClick.RemoveAllListeners();
						em.okButton.onClick.AddListener(() => { em.openLastMenu(); });
						currentlyOpen.openSubMenu(em);
					}
				}
				else
				{
					if (!em.isOpen)
					{
						em.okButton.onClick.RemoveAllListeners();
						em.okButton.onClick.AddListener(() => { em.close(false); });
						em.open();
					}
				}
			}
			else
			{
				em.okButton.onClick.RemoveAllListeners();
				em.okButton.onClick.AddListener(() => { em.close(false); });
				em.open();
			}


			ProgressBarHUD.ResetCount();

		}

		public virtual void OnDestroy()
		{
			if (isOpen)
			{
				close(true, false);
			}
		}

		/// <summary>
		/// Context menu casting is allowed only while no menu is current.
		/// </summary>
		public static void SetCurrentlyOpen(Menu m)
		{
			currentlyOpen = m;
			if (currentlyOpen == null)
			{
				ContextMenu.SetCasting(true);
			}
			else
			{
				ContextMenu.SetCasting(false);
			}
		}

		/// <summary>
		/// With a menu open, the box opens as its sub-menu, so closing the box returns to that
		/// menu.
		/// </summary>
		public static void OpenInputBox(string title, string message, string buttonLabel, InputField.CharacterValidation inputValidation, Action<string> Callback)
		{
			InputDialogBox.instance.Setup(title, message, buttonLabel, inputValidation, Callback);
			if (currentlyOpen != null)
			{
				// open the input box as a submenu of whatever is open
				currentlyOpen.openSubMenu(InputDialogBox.instance);
			}
			else
			{
				InputDialogBox.instance.open();
			}
		}

		public static void OpenConfirmBox(string title, string message, string okButtonLabel, string cancelButtonLabel, Action OkCallback, Action CancelCallback)
		{
			ConfirmDialogBox.instance.Setup(title, message, okButtonLabel, cancelButtonLabel, OkCallback, CancelCallback);
			if (currentlyOpen != null)
			{
				// open the input box as a submenu of whatever is open
				currentlyOpen.openSubMenu(ConfirmDialogBox.instance);
			}
			else
			{
				ConfirmDialogBox.instance.lastMenu = null;
				ConfirmDialogBox.instance.open();
			}

		}

		public static void OpenCopyableTextfieldBox(string text)
		{
			CopyableTextfieldBox.instance.Setup(text);
			if (currentlyOpen != null)
			{
				currentlyOpen.openSubMenu(CopyableTextfieldBox.instance);
			}
			else
			{
				CopyableTextfieldBox.instance.open();
			}
		}


		public static void EnableSimpleModeButtons(bool enabled)
		{
			simpleModeButtons.GetComponent<Animator>().SetBool("Open", enabled);
		}
		public static void EnableTopBanner(bool enabled)
		{
			topBanner.GetComponent<Animator>().SetBool("Open", enabled);
		}
	}
}
