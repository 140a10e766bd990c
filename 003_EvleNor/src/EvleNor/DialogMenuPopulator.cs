/*
 * Drives the dialog menu for one Conversationalist: a row of tabs, one per dialog class, above a
 * scrolling list of dialog option buttons filtered by the selected class. SetConversationalist
 * clears the old buttons, rebuilds the tabs and then the option list. A tab click saves the
 * current scroll position, switches class, rebuilds the list and later restores that class's saved
 * position. Scrolling or clicking marks options as seen once their buttons enter the viewport,
 * which recounts unseen options per class and updates the count badges on the tabs. Badges to hide
 * are queued and switched off in Update, and the per-class dictionaries are emptied on each
 * enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvleNor.Helpers;

namespace EvleNor
{
	public class DialogMenuPopulator : MenuPopulator
	{
		public ScrollRect scrollRect;
		public GameObject tabPrefab;
		public GameObject dialogOptionPrefab;
		public Transform headingTabsTransform;
		public Button invisibleCloseButton;
		public RectTransform viewportTransform;

		protected Transform dialogOptionsTransform;
		protected Conversationalist requesting;
		protected DialogMenu menuScript;
		protected Transform expandableBlankSpace;

		/// <summary>
		/// Per-class count of options that pass the display filter but are not yet seen; SetupTabs
		/// adds the keys.
		/// </summary>
		protected Dictionary<string, int> unseen = new Dictionary<string, int>();
		/// <summary>
		/// Badge transform of each class's tab, using the same keys as unseen.
		/// </summary>
		protected Dictionary<string, Transform> notificationTransforms = new Dictionary<string, Transform>();
		/// <summary>
		/// Saved verticalNormalizedPosition per class; a new class starts at 1.0, the top of the
		/// list.
		/// </summary>
		protected Dictionary<string, float> scrollValues = new Dictionary<string, float>();
		/// <summary>
		/// Option id mapped to its button for the list currently built.
		/// </summary>
		protected Dictionary<string, GameObject> currentDialogOptions = new Dictionary<string, GameObject>();
		/// <summary>
		/// Badges queued for hiding, drained in Update.
		/// </summary>
		protected List<GameObject> notificationsToDisable = new List<GameObject>();

		public GameObject llmFreeTextInputPrefab;

		/// <summary>
		/// Static handle to the most recently awakened populator.
		/// </summary>
		public static DialogMenuPopulator instance;

		protected virtual void Awake()
		{
			instance = this;
			// Falls back to a child named TabGroupLayout when the inspector leaves the tab
			// container empty.
			if (headingTabsTransform == null)
			{
				headingTabsTransform = transform.Find("TabGroupLayout");
			}
			if (headingTabsTransform == null)
			{
				Debug.LogError("DialogMenuPopulator::OnEnable::Couldn't find a TabGroupLayout transform to put heading Tabs in.");
			}
			if (dialogOptionsTransform == null)
			{
				dialogOptionsTransform = transform;
			}
			if (dialogOptionsTransform == null)
			{
				Debug.LogError("DialogMenuPopulator::OnEnable::Couldn't find a TabGroupLayout transform to put dialog option buttons in.");
			}
			if (scrollRect == null)
			{
				Debug.LogError("DialogMenuPopulator::OnEnable::No scrollRect defined in inspector. Won't be able to keep track of scroll view positions.");
				return;
			}
			// Clearing first leaves a single runtime listener, so each scroll change runs
			// UpdateSeenStatus once. Without a scrollRect this step is skipped, and seen status
			// then updates only through the delayed calls.
			scrollRect.verticalScrollbar.onValueChanged.RemoveAllListeners();
			scrollRect.verticalScrollbar.onValueChanged.AddListener(
				(float i) => {
					UpdateSeenStatus();
				}
			);
		}

		protected override void OnEnable()
		{
			// Starts each opening with empty tracking; SetupTabs refills these as it rebuilds the
			// tabs.
			unseen.Clear();
			notificationTransforms.Clear();
			scrollValues.Clear();
			base.OnEnable();
		}

		public void SetConversationalist(Conversationalist requesting, DialogMenu menuScript)
		{
			this.requesting = requesting;
			this.menuScript = menuScript;
			
			// If previous tabs exist, destroy them.
			ClearCurrentDialogOptions();
			
			// Set up the headings tabs
			SetupTabs();
			
			// Setup the dialog option buttons
			SetupDialogOptions();
		}

		protected void ClearCurrentDialogOptions()
		{
			foreach(KeyValuePair<string, GameObject> entry in currentDialogOptions)
			{
				Destroy(entry.Value);
			}
			currentDialogOptions.Clear();
		}

		protected void SetupTabs()
		{
			Transform t;
			// We only want to destroy the dialog classes, not the expandable space the tabs contain, because we'll need it to be able to make the empty space into a button to close the dialog menu
			for (int i = headingTabsTransform.childCount - 1; i >= 0; i--)
			{
				Transform child = headingTabsTransform.GetChild(i);
				if (child.name != "CloseButton" && child.name != "ExpandableBlankSpace" && child.name != "AddDialogOptionButton")
				{
					Destroy(child.gameObject);
				}
				if (child.name == "ExpandableBlankSpace")
				{
					expandableBlankSpace = child;
				}
			}

			// Make sure the empty space isn't taking up all the available space on the heading tabs
			if (requesting.allDialogClasses.Count > 0)
			{
				expandableBlankSpace.GetComponent<LayoutElement>().ignoreLayout = true;
			}
			else
			{
				expandableBlankSpace.GetComponent<LayoutElement>().ignoreLayout = false;
			}

			foreach (string dialogClass in requesting.allDialogClasses)
			{
				// Instantiate a tab for this dialog class
				GameObject goDialogTab = Instantiate(tabPrefab);
				goDialogTab.name = "Tab " + dialogClass;
				goDialogTab.transform.SetParent(headingTabsTransform, false);
				goDialogTab.transform.localScale = Vector3.one;
				// Configured to compare the conversationalist's selectedClass property with this
				// tab's class.
				SelectableColorModifier scm = goDialogTab.GetComponent<SelectableColorModifier>();
				scm.sourceTransform = requesting.transform;
				scm.scriptName = "Conversationalist";
				scm.nameOfProperty = "selectedClass";
				scm.desiredString = dialogClass;
				// On clicking a tab, set that as the global selectedClass and populate the lower part of the menu (via the MenuPopulator)
				// again using the specified dialog class as a filter. Remember previous scroll value.
				Button button = goDialogTab.GetComponent<Button>();
				button.onClick.RemoveAllListeners();
				// Order matters here. The scroll value is stored under the class selected before
				// the switch, and only then is the list rebuilt for the new class. The scroll
				// restore waits 0.3 s and the seen check waits two frames.
				button.onClick.AddListener(
					() => {
						UpdateScrollbarValues();
						ClearCurrentDialogOptions();
						menuScript.SelectDialogClass(scm.desiredString);
						SetupDialogOptions();
						StartCoroutine(DelayedUpdateScrollbar());
						StartCoroutine(DelayedUpdateSeenStatus());
					}
				);

				// Find translation of this dialog class
				string translatedTabText = I2.Loc.LocalizationManager.GetTranslation("DialogClass/" + dialogClass);
				// A missing translation falls back to the raw class name.
				if (string.IsNullOrEmpty(translatedTabText))
				{
					translatedTabText = dialogClass;
				}
				
				// Set the title of this tab
				goDialogTab.transform.Find("TabHeading/Text").GetComponent<TextMeshProUGUI>().text = translatedTabText;

				// Add this dialog class to the list of classes we'll be keeping track of
				if (!unseen.ContainsKey(dialogClass))
				{
					unseen.Add(dialogClass, 0);
				}

				if (!notificationTransforms.ContainsKey(dialogClass))
				{
					notificationTransforms.Add(dialogClass, goDialogTab.transform.Find("TabHeading/IndicatorSpacer/Indicator"));
				}

				if (!scrollValues.ContainsKey(dialogClass))
				{
					scrollValues.Add(dialogClass, 1.0f);
				}
			}

			// Set up the "Add button" for editing dialog options (only enabled in edit mode)
			t = headingTabsTransform.Find("AddDialogOptionButton");
			// Moving this button and then the close button to the end keeps both after the new
			// tabs, with the close button last.
			t.SetAsLastSibling();
			if (Scenario.editMode)
			{
				Button button = t.GetComponent<Button>();
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(
					() => {
						// Opens the options editor for this NPC with a new option already added.
						DialogOptionsMenu optionsMenu = Globals.MenuGameObject.GetComponent<DialogOptionsMenu>();
						optionsMenu.npc = requesting;
						optionsMenu.populator.Populate(requesting);
						optionsMenu.populator.AddNewDialogOption();
						menuScript.openSubMenu(optionsMenu);
					}
				);
				t.gameObject.SetActive(true);
			}
			else
			{
				t.gameObject.SetActive(false);
			}

			// Setup the close button
			t = headingTabsTransform.Find("CloseButton");
			t.SetAsLastSibling();
			Button closeButton = t.GetComponent<Button>();
			closeButton.onClick.RemoveAllListeners();
			// Listeners run in the order added, so the scroll position is saved before the menu
			// closes; the invisible button below follows the same order.
			closeButton.onClick.AddListener(
				() => {
					UpdateScrollbarValues();
				}
			);
			closeButton.onClick.AddListener(
				() => {
					menuScript.close();
				}
			);
			if (invisibleCloseButton != null)
			{
				invisibleCloseButton.onClick.RemoveAllListeners();
				invisibleCloseButton.onClick.AddListener(
					() => {
						UpdateScrollbarValues();
					}
				);
				invisibleCloseButton.onClick.AddListener(
					() => {
						menuScript.close();
					}
				);
			}
		}

		public void SetupDialogOptions()
		{
			// Skips rebuilding while the menu is closed or before any dialog has opened.
			if (menuScript == null || !menuScript.isOpen) return;
			// Clear all previous buttons
			EnableScrollViewLayoutElements();
			// Both the children and the id map are cleared, so every passing option gets a fresh
			// button; the lookup below only reuses a button created earlier in this same pass.
			ClearTransform(dialogOptionsTransform, 0);
			currentDialogOptions.Clear();
			foreach (DictionaryEntry entry in requesting.allDialogOptions)
			{
				DialogOption currentQ = entry.Value as DialogOption;
				// An option is shown only when its dependency is satisfied, the player's role is
				// among its available roles, its class matches the selected class or "All" is
				// selected, and it is either used or its group is not yet used. Group keys join
				// the requesting id and the group with a dot, e.g. "npc1.greet".
				if (currentQ.dependency.isSatisfied() && FlagsHelper.IsSet<Role.roles>(currentQ.availableRoles, Globals.playerManager.role))
				{
					// Filter by the selected dialog class
					if (currentQ.dialogClass == menuScript.requesting.selectedClass || menuScript.requesting.selectedClass == "All")
					{
						if (currentQ.used || !DialogOption.usedGroups.Contains(requesting.id + "." + currentQ.group))
						{
							GameObject newChoiceButton;
							if (currentDialogOptions.ContainsKey(currentQ.id))
							{
								newChoiceButton = currentDialogOptions[currentQ.id];
							}
							else
							{
								newChoiceButton =  Instantiate(dialogOptionPrefab, dialogOptionsTransform, false);
								currentDialogOptions.Add(currentQ.id, newChoiceButton);
							}

							newChoiceButton.name = "Dialog Option " + currentQ.id;

							Button playerChoiceButton = newChoiceButton.GetComponent<Button>();
							DialogOptionButtonStorer dobs = newChoiceButton.GetComponent<DialogOptionButtonStorer>();
							if (dobs == null)
							{
								dobs = newChoiceButton.AddComponent<DialogOptionButtonStorer>();
							}
							// Stored so UpdateSeenStatus can reach the option from its button.
							dobs.dialogOption = currentQ;
							TextMeshProUGUI buttonText = newChoiceButton.transform.Find("ButtonText").GetComponent<TextMeshProUGUI>();

							// Animations
							newChoiceButton.GetComponent<Animator>().SetBool("Used", currentQ.used);

							// Style
							if (currentQ.used)
							{
								// Used options are set in italics and shrunk to 80%, e.g. 20 pt
								// becomes 16 pt.
								buttonText.fontStyle = FontStyles.Italic;
								float origSize = newChoiceButton.transform.Find("ButtonText").GetComponent<TextMeshProUGUI>().fontSize;
								buttonText.fontSize = origSize * 0.8f;
							}

							// In edit mode each button also exposes editors for the option itself
							// and for its responses.
							if (Scenario.editMode)
							{
								GameObject goEditButton = newChoiceButton.transform.Find("EditButton").gameObject;
								if (goEditButton != null)
								{
									goEditButton.SetActive(true);
									Button eb = goEditButton.GetComponent<Button>();
									if (eb != null)
									{
										eb.onClick.RemoveAllListeners();
										eb.onClick.AddListener(
											() => {
												DialogOptionsMenu dom = Globals.MenuGameObject.GetComponent<DialogOptionsMenu>();
												dom.npc = requesting;
												dom.populator.preselectedDialogOption = currentQ;
												menuScript.openSubMenu(dom);
											}
										);
									}
									else
									{
										Debug.LogError("DialogMenuPopulator::SetupDialogOptions::Couldn't find edit button component!");
									}
								}
								else
								{
									Debug.LogError("DialogMenuPopulator::SetupDialogOptions::Couldn't find edit button transform!");
								}

								GameObject goEditResponseButton = newChoiceButton.transform.Find("EditResponseButton").gameObject;
								if (goEditResponseButton != null)
								{
									goEditResponseButton.SetActive(true);
									Button rb = goEditResponseButton.GetComponent<Button>();
									if (rb != null)
									{
										rb.onClick.RemoveAllListeners();
										rb.onClick.AddListener(
											() => {
												EditResponsesMenu erm = Globals.MenuGameObject.GetComponent<EditResponsesMenu>();
												erm.SetResponses(currentQ.responses);
												menuScript.openSubMenu(erm);
											}
										);
									}
									else
									{
										Debug.LogError("DialogMenuPopulator::SetupDialogOptions::Couldn't find edit response button component!");
									}
								}
								else
								{
									Debug.LogError("DialogMenuPopulator::SetupDialogOptions::Couldn't find edit response button transform!");
								}
							}

							playerChoiceButton.onClick.RemoveAllListeners();
							// currentQ is a fresh variable in each iteration, so every listener
							// keeps its own option. Using an option rebuilds the list, then checks
							// seen status after layout.
							playerChoiceButton.onClick.AddListener(
								() => {
									menuScript.UseDialogOption(currentQ);
									SetupDialogOptions();
									StartCoroutine(DelayedUpdateSeenStatus());
								}
							);
							
							buttonText.text = requesting.VariableSubstitution(currentQ.text);

							// Show debug scores for the editors
							if (Scenario.editMode && (Globals.sessionManager.username == "editor_one" || Globals.sessionManager.username == "editor_two"))
							{
								if (currentQ.score != null)
								{
									buttonText.text = buttonText.text + " (" + currentQ.score.score.ToString() + ")";
								}
							}
						}
						else
						{
							// An option that fails a filter loses any button made for it in this
							// pass.
							if (currentDialogOptions.ContainsKey(currentQ.id))
							{
								Destroy(currentDialogOptions[currentQ.id]);
								currentDialogOptions.Remove(currentQ.id);
							}
						}
					}
					else
					{
						if (currentDialogOptions.ContainsKey(currentQ.id))
						{
							Destroy(currentDialogOptions[currentQ.id]);
							currentDialogOptions.Remove(currentQ.id);
						}
					}
				}
				else
				{
					if (currentDialogOptions.ContainsKey(currentQ.id))
					{
						Destroy(currentDialogOptions[currentQ.id]);
						currentDialogOptions.Remove(currentQ.id);
					}
				}
			}

			StartCoroutine(DisableScrollViewLayoutElements());
		}

		protected void UpdateNotifications()
		{
			// Stop updating if the menu isn't open
			if (!menuScript.isOpen)
			{
				return;
			}
			// Recalculate the number of dialog options unseen total and per-class
			RecalculateUnseenCounts();

			// Set the notifications on the tabs appropriately
			foreach (KeyValuePair<string, int> kvp in unseen)
			{
				// Every key in unseen has a badge entry, because SetupTabs adds both together and
				// OnEnable clears both.
				Transform notification = notificationTransforms[kvp.Key];
				if (notification != null)
				{
					// Zero-count badges are hidden on the next Update rather than here; non-zero
					// badges show the count and fire the Pressed trigger.
					if (kvp.Value == 0)
					{
						notificationsToDisable.Add(notification.gameObject);
					}
					else
					{
						notification.gameObject.SetActive(true);
						notification.Find("Text").GetComponent<TextMeshProUGUI>().text = kvp.Value.ToString();
						Animator anim = notification.GetComponent<Animator>();
						if (anim != null)
						{
							anim.SetTrigger("Pressed");
						}
					}
				}
			}
		}

		public IEnumerator DelayedUpdateSeenStatus()
		{
			// Two end-of-frame waits let buttons built this frame be laid out before their
			// positions are tested.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			UpdateSeenStatus();
			UpdateNotifications();
		}

		void ProcessDisabledNotificationIcons()
		{
			foreach (GameObject notification in notificationsToDisable)
			{
				// A destroyed badge compares equal to null and is skipped.
				if (notification != null)
				{
					notification.SetActive(false);
				}
			}
			notificationsToDisable.Clear();
		}

		void Update()
		{
			// Fixes issue in the scroll rect that disabling objects causes jitter
			ProcessDisabledNotificationIcons();
		}

		public void UpdateSeenStatus()
		{
			bool updated = false;
			// Marks an option seen the first time its button's pivot position lies inside the
			// viewport rectangle; options already seen are not rechecked.
			for (int i = 0; i < dialogOptionsTransform.childCount; i++)
			{
				RectTransform rt = dialogOptionsTransform.GetChild(i) as RectTransform;
				DialogOptionButtonStorer dobs = rt.GetComponent<DialogOptionButtonStorer>();
				if (dobs == null)
				{
					Debug.LogError("DialogMenuPopulator::UpdateSeenStatus::No DialogOptionButtonStorer on the button transform?");
					continue;
				}
				if (dobs.dialogOption.seen == false && RectTransformUtility.RectangleContainsScreenPoint(viewportTransform, new Vector2(rt.transform.position.x, rt.transform.position.y)))
				{
					dobs.dialogOption.seen = true;
					updated = true;
				}
			}
			// Only need to recalculate notification setup if options actually changed their seen status, not scrolled or did nothing
			if (updated)
			{
				UpdateNotifications();
			}
		}

		IEnumerator DelayedUpdateScrollbar()
		{
			// Waits 0.3 s before restoring the selected class's saved position.
			yield return new WaitForSeconds(0.3f);
			SetVerticalScrollValue(menuScript.requesting.selectedClass);
		}

		protected void SetVerticalScrollValue(string tabClass)
		{
			// Stopping inertia first keeps leftover scrolling from moving the list off the
			// restored position. tabClass must already be a key in scrollValues.
			scrollRect.StopMovement();
			scrollRect.verticalNormalizedPosition = scrollValues[tabClass];
		}

		protected void UpdateScrollbarValues()
		{
			// Keyed by the class selected now, so callers must save before switching class.
			scrollValues[menuScript.requesting.selectedClass] = scrollRect.verticalNormalizedPosition;
		}

		protected void RecalculateUnseenCounts()
		{
			// Iterates over a copied key list so that values can be reset inside the loop.
			foreach (string dialogClass in new List<string>(unseen.Keys))
			{
				unseen[dialogClass] = 0;
			}
			// Uses the same filter as SetupDialogOptions without the class match, and counts only
			// options not yet seen. Each counted option's class must already be a key of unseen.
			foreach (DictionaryEntry entry in requesting.allDialogOptions)
			{
				DialogOption currentQ = entry.Value as DialogOption;
				if (currentQ.seen == false && currentQ.dependency.isSatisfied() && FlagsHelper.IsSet<Role.roles>(currentQ.availableRoles, Globals.playerManager.role))
				{
					if (currentQ.used || !DialogOption.usedGroups.Contains(requesting.id + "." + currentQ.group))
					{
						unseen[currentQ.dialogClass]++;
					}
				}
			}
		}
	}
}
