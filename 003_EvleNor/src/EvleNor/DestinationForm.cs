/*
 * Edits one WalkerDestination through a prefab form of dropdowns, sliders, toggles and input
 * fields. SetupForm(Conversationalist) is the entry for a fixed NPC: it makes sure the NPC has a
 * first destination, then passes it to SetupForm(Response, WalkerDestination), which also serves
 * destinations listed on a Response. That second overload loads each control from the destination.
 * It attaches listeners that write every change straight back into the destination, so the form
 * keeps no copy of its own. UpdateHeaderText rebuilds the summary line and the read-only
 * coordinate fields from currentWd after the NPC, destination or delay changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
	public class DestinationForm : MonoBehaviour
	{
		public Button deleteButton;
		public Text headerText;
		public Dropdown npcidDropdown;
		public Dropdown destinationDropdown;
		public Slider speedSlider;
		public Slider delaySlider;
		public Toggle teleportToggle;
		public InputField faceObjectInput;
		public Toggle closeDialogToggle;
		public Toggle forcedToggle;
		public Slider nearbyRangeSlider;
		public Slider targetRangeSlider;
		public InputField lookAtInput;
		public InputField coordXInput;
		public InputField coordYInput;
		public InputField coordZInput;

		/// <summary>
		/// Destination summarised in the header; both SetupForm overloads set it before
		/// UpdateHeaderText can run.
		/// </summary>
		private WalkerDestination currentWd;
		/// <summary>
		/// Set only through SetupForm(Conversationalist); the destination option list reads it.
		/// </summary>
		private Conversationalist npc;

		void Start()
		{
			// Checks every control except deleteButton once at startup and only logs an error;
			// nothing here stops SetupForm from running afterwards.
			if (!headerText || !npcidDropdown || !destinationDropdown ||
				!speedSlider || !delaySlider || !teleportToggle ||
				!faceObjectInput || !closeDialogToggle || !forcedToggle ||
				!nearbyRangeSlider || !targetRangeSlider || !lookAtInput ||
				!coordXInput || !coordYInput || !coordZInput)
			{
				Debug.LogError("DestinationForm::Awake::One or more fields is unset. You must do this in the prefab using the inspector.");
			}
		}

		public void SetupForm(Conversationalist npc)
		{
			this.npc = npc;
			// For a fixed NPC no Response is passed below, so no delete listener is attached, and
			// the button component is also disabled.
			deleteButton.enabled = false;
			// Guarantees a destination at index 0. A null or empty list is replaced by a list
			// holding one default destination built from npc.id, and a null first entry is
			// replaced the same way.
			if (npc.destinations == null || npc.destinations.Count == 0)
			{
				npc.destinations = new System.Collections.Generic.List<WalkerDestination>();
				npc.destinations.Add(ScriptableObject.CreateInstance<WalkerDestination>().SetParameters(npc.id, "", 0f, 0.0f, false, false, "", 1f, 0.6f, false, false, "", 0f, 0f, 0f));
			}
			if (npc.destinations[0] == null)
			{
				npc.destinations[0] = ScriptableObject.CreateInstance<WalkerDestination>().SetParameters(npc.id, "", 0f, 0.0f, false, false, "", 1f, 0.6f, false, false, "", 0f, 0f, 0f);
			}
			currentWd = npc.destinations[0];
			SetupForm(null, npc.destinations[0]);
			// Disable the NPCID dropdown because they are a fixed NPC
			npcidDropdown.interactable = false;
		}

		public void SetupForm(Response r, WalkerDestination wd)
		{
			currentWd = wd;
			// Delete button
			if (r != null)
			{
				// Deleting removes this destination from the owning Response's list and destroys
				// the whole form object.
				deleteButton.onClick.AddListener(
					() => {
						r.destinations.Remove(wd);
						Destroy(gameObject);
					}
				);
			}
			if (wd != null)
			{
				UpdateHeaderText();
			}
			// NPCID
			NPCsDropdown.CreateDropdown(npcidDropdown, true, false, false);
			npcidDropdown.onValueChanged.AddListener(
				(int i) => {
					wd.npcid = npcidDropdown.options[i].text;
					UpdateHeaderText();
				}
			);
			// Selects the option whose text equals the stored npcid, falling back to the first
			// option when none matches. Assigning value can fire the listener just attached, which
			// then writes that option's text back into wd.npcid.
			int npcidOptionIndex = npcidDropdown.options.FindIndex(x => x.text == wd.npcid);
			if (npcidOptionIndex != -1)
			{
				npcidDropdown.value = npcidOptionIndex;
			}
			else
			{
				npcidDropdown.value = 0;
			}
			npcidDropdown.RefreshShownValue();
			// Destination
			destinationDropdown.ClearOptions();
			System.Collections.Generic.List<string> destinationOptions = new System.Collections.Generic.List<string>();
			// The first three options are fixed keywords; the listener below treats "custom"
			// specially, and UpdateHeaderText reads stored coordinates for it.
			destinationOptions.Add("nowhere");
			destinationOptions.Add("player");
			destinationOptions.Add("custom");
			GameObject[] waypoints = GameObject.FindGameObjectsWithTag("waypoint");
			foreach (GameObject waypoint in waypoints)
			{
				// Waypoint names must contain " Waypoint"; the text before it becomes the option,
				// e.g. "Harbour Waypoint" gives "Harbour".
				destinationOptions.Add(waypoint.name.Substring(0, waypoint.name.IndexOf(" Waypoint")));
			}
			// Every registered conversationalist key is added, so NPCs can be picked as
			// destinations.
			foreach(System.Collections.Generic.KeyValuePair<string, Conversationalist> entry in Conversationalist.allConversationalists)
			{
				if (npc != null && entry.Key != npc.npcID)
				{
					destinationOptions.Add(entry.Key);
				}
				else
				{
					destinationOptions.Add(entry.Key);
				}
			}
			destinationDropdown.AddOptions(destinationOptions);
			destinationDropdown.onValueChanged.AddListener(
				(int i) => {
					// wd still holds the old destination here. The navigation menu therefore opens
					// only when switching into "custom" from another value, not when "custom" is
					// already stored. The player walker is handed this destination only when an
					// avatar with a PlayerWalker exists.
					if (wd.destination != "custom" && destinationDropdown.options[i].text == "custom")
					{
						WaypointNavigationMenu navMenu = Globals.MenuGameObject.GetComponent<WaypointNavigationMenu>();
						navMenu.customWaypointMode = true;
						PlayerWalker pw = Globals.playerManager?.avatar?.GetComponent<PlayerWalker>();
						if (pw != null)
						{
							pw.customWaypointMode = true;
							pw.customWalkerDestination = wd;
						}
						Menu.currentlyOpen.openSubMenu(navMenu);
					}
					wd.destination = destinationDropdown.options[i].text;
					UpdateHeaderText();
				}
			);
			// Selects the index of the stored destination text.
			destinationDropdown.value = destinationDropdown.options.FindIndex(x => x.text == wd.destination);
			destinationDropdown.RefreshShownValue();
			// Walking speed
			speedSlider.value = wd.speed;
			speedSlider.onValueChanged.AddListener(
				(float f) => {
					wd.speed = f;
				}
			);
			// Delay before walking
			delaySlider.onValueChanged.AddListener(
				(float f) => {
					wd.delay = f;
					UpdateHeaderText();
				}
			);
			delaySlider.value = wd.delay;
			// Teleport to
			teleportToggle.isOn = wd.teleport;
			teleportToggle.onValueChanged.AddListener(
				(bool b) => {
					wd.teleport = b;
				}
			);
			// Face object on arrival
			faceObjectInput.text = wd.faceObjectOnArrival;
			faceObjectInput.onValueChanged.AddListener(
				(string s) => {
					wd.faceObjectOnArrival = s;
				}
			);
			// Close dialog
			closeDialogToggle.isOn = wd.closeDialog;
			closeDialogToggle.onValueChanged.AddListener(
				(bool b) => {
					wd.closeDialog = b;
				}
			);
			// Forced move
			forcedToggle.isOn = wd.forced;
			forcedToggle.onValueChanged.AddListener(
				(bool b) => {
					wd.forced = b;
				}
			);
			// Nearby range
			nearbyRangeSlider.value = wd.nearbyRange;
			nearbyRangeSlider.onValueChanged.AddListener(
				(float f) => {
					wd.nearbyRange = f;
				}
			);
			// Target range
			targetRangeSlider.value = wd.targetRange;
			targetRangeSlider.onValueChanged.AddListener(
				(float f) => {
					wd.targetRange = f;
				}
			);
			// Look at on arrival
			lookAtInput.text = wd.lookAt;
			// Written back only when editing ends, not on every keystroke.
			lookAtInput.onEndEdit.AddListener(
				(string s) => {
					wd.lookAt = s;
				}
			);
			// Set the co-ordinates
			coordXInput.interactable = false;
			coordYInput.interactable = false;
			coordZInput.interactable = false;
		}

		void UpdateHeaderText()
		{
			// The header reads currentWd, not a listener's wd, so both overloads set currentWd
			// first.
			if (currentWd == null)
			{
				headerText.text = I2.Loc.LocalizationManager.GetTranslation("Editor/Destination/No destination set");
				return;
			}
			headerText.text = currentWd.npcid + " " + I2.Loc.LocalizationManager.GetTranslation("Editor/Destination/moves to") + " " + currentWd.destination + " " + I2.Loc.LocalizationManager.GetTranslation("Editor/Destination/after") + " " + currentWd.delay.ToString() + " " + I2.Loc.LocalizationManager.GetTranslation("Editor/Destination/seconds");
			GameObject destination = currentWd.GetWaypoint();
			// A custom destination shows its stored coordinates; otherwise a found waypoint shows
			// its position. Both use one decimal, e.g. 3.14159 becomes "3.1". If neither applies,
			// the fields keep their previous text.
			if (currentWd.destination == "custom")
			{
				coordXInput.text = currentWd.destX.ToString("f1");
				coordYInput.text = currentWd.destY.ToString("f1");
				coordZInput.text = currentWd.destZ.ToString("f1");
			}
			else if (destination != null)
			{
				coordXInput.text = destination.transform.position.x.ToString("f1");
				coordYInput.text = destination.transform.position.y.ToString("f1");
				coordZInput.text = destination.transform.position.z.ToString("f1");
			}
		}
	}
}
