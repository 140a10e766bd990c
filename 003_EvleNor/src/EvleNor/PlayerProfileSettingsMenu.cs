/*
 * Holds the player's name, default role and avatar in static fields, loads them from session
 * preferences and saves them back, and drives the first-run flow. FirstTimeUser opens the shared
 * instance and rewires its save button so the first save leads into a tutorial question, and later
 * saves just return to the previous menu. The tutorial starters search the scenario list with a
 * fallback from exact region and language, to language only, to English. Other actions go through
 * Menu's confirm box and the main menu component on the global menu object.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using EvleNor.Helpers;

namespace EvleNor
{
	public class PlayerProfileSettingsMenu : SettingsMenu
	{
		/// <summary>
		/// Set in Awake; FirstTimeUser dereferences it, so it can only be called after this menu
		/// has awoken.
		/// </summary>
		public static PlayerProfileSettingsMenu instance;
		public static string playerName = "Player";

		public Button saveButton;

		protected override void Awake()
		{
			base.Awake();
			instance = this;
			if (saveButton == null)
			{
				Debug.LogError("PlayerProfileSettingsMenu::Awake::saveButton is not set! First time welcome will not work properly!");
			}
		}

		protected override void Start()
		{
			LoadPreferences();
		}

		public void LoadPreferences()
		{
			//Attendee Name
			if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("playerName"))
			{
				playerName = Globals.sessionManager.GetPreference("playerName");
			}

			// Role and avatar are stored as text and parsed back to ints here.
			if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("playerDefaultRole"))
			{
				playerDefaultRole = int.Parse(Globals.sessionManager.GetPreference("playerDefaultRole"));
			}

			if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("playerAvatar"))
			{
				playerAvatar = int.Parse(Globals.sessionManager.GetPreference("playerAvatar"));
			}
		}

		public override void Save()
		{
			Globals.sessionManager.SavePreference("playerName", playerName);
			Globals.sessionManager.SavePreference("playerDefaultRole", playerDefaultRole.ToString());
			Globals.sessionManager.SavePreference("playerAvatar", playerAvatar.ToString());
		}

		public void SetPlayerName(InputField newName)
		{
			playerName = newName.text;
		}

		/// <summary>
		/// Static, so the loaded and edited values are shared by every instance and read without
		/// one.
		/// </summary>
		public static int playerDefaultRole = 0;
		public static int playerAvatar = 0;

		public void SetPlayerAvatar(int avatarID)
		{
			playerAvatar = avatarID;    
		}


		public void ManageAccount()
		{
			// Confirming opens the account details page under the server URL through a website
			// login; cancelling does nothing.
			Menu.OpenConfirmBox(
				"ConfirmBox/Are You Sure Title",
				"ConfirmBox/Manage Account Message",
				"ConfirmBox/Yes Label",
				"ConfirmBox/No Label",
				delegate
				{
					Globals.webserverManager.WebsiteLogin(Globals.webserverManager.ServerUrl + "admin/manage_users/details");

				},
				delegate
				{

				});
		}

		public static void FirstTimeUser()
		{
			instance.open();
			if (instance.saveButton != null)
			{
				// RemoveAllListeners clears only script-added listeners, so anything wired to the
				// button in the Inspector still runs alongside this one.
				instance.saveButton.onClick.RemoveAllListeners();
				instance.saveButton.onClick.AddListener(delegate
				{
					Menu.OpenConfirmBox(
					"ConfirmBox/Play Tutorial Title",
					"ConfirmBox/First Time Setup Play Tutorial Message",
					"ConfirmBox/Yes Label",
					"ConfirmBox/No Label",
					instance.StartTutorial,
					delegate ()
					{
						// Declining the tutorial closes the login menu without a sound and opens
						// the main menu.
						SimMainMenuSingleton.instance.LoginMenu.close(false);
						instance.OpenMainMenu();
					}
					);
					// After the first click the button is rewired, so later saves only return to
					// the previous menu instead of asking about the tutorial again.
					instance.saveButton.onClick.RemoveAllListeners();
					instance.saveButton.onClick.AddListener(delegate { instance.openLastMenu(); });
					instance.close(true, false);
				}
				);

			}
		}
		private void StartTutorial()
		{
			Menu.OpenConfirmBox(
			  "ConfirmBox/Play Tutorial Title",
			  "ConfirmBox/Hospital or Community Tutorial Message",
			  "ConfirmBox/Hospital Label",
			  "ConfirmBox/Community Label",
			  instance.StartHospitalPharmacyTutorial,
			  instance.StartCommunityPharmacyTutorial
			  );
		}
		private void StartCommunityPharmacyTutorial()
		{
			// Example: with region R and language code c, a tutorial for R in c wins; else any
			// tutorial in c; else one in en. List.Find returns the first match in list order.
			ScenarioManifestItem scenarioToStart = ScenarioManager.allScenarios.Find(x => x.scenarioName == "Tutorial Scenario" && x.region == RegionSettingsMenu.region && x.language == RegionSettingsMenu.allLanguagesCodes[RegionSettingsMenu.language]);

			if (scenarioToStart == null)
			{
				scenarioToStart = ScenarioManager.allScenarios.Find(x => x.scenarioName == "Tutorial Scenario" && x.language == RegionSettingsMenu.allLanguagesCodes[RegionSettingsMenu.language]);
			}
			if (scenarioToStart == null)
			{
				scenarioToStart = ScenarioManager.allScenarios.Find(x => x.scenarioName == "Tutorial Scenario" && x.language == "en");
			}
			if (scenarioToStart == null)
			{
				Debug.LogError("PlayerProfileSettingsMenu::FirstTimeUser::Could not find a Tutorial Scenario?");
				Menu.DisplayErrorMessage("Error loading scenario.");
			}
			else
			{
				Scenario.StartLoadingScenario(scenarioToStart);
			}

		}

		private void StartHospitalPharmacyTutorial()
		{
			ScenarioManifestItem scenarioToStart = ScenarioManager.allScenarios.Find(x => x.scenarioName == "Hospital Tutorial Scenario" && x.region == RegionSettingsMenu.region && x.language == RegionSettingsMenu.allLanguagesCodes[RegionSettingsMenu.language]);

			if (scenarioToStart == null)
			{
				scenarioToStart = ScenarioManager.allScenarios.Find(x => x.scenarioName == "Hospital Tutorial Scenario" && x.language == RegionSettingsMenu.allLanguagesCodes[RegionSettingsMenu.language]);
			}
			if (scenarioToStart == null)
			{
				scenarioToStart = ScenarioManager.allScenarios.Find(x => x.scenarioName == "Hospital Tutorial Scenario" && x.language == "en");
			}
			// If all three lookups fail, an error message is shown instead of loading a scenario.
			if (scenarioToStart == null)
			{
				Debug.LogError("PlayerProfileSettingsMenu::FirstTimeUser::Could not find a Hospital Tutorial Scenario?");
				Menu.DisplayErrorMessage("Error loading scenario.");
			}
			else
			{
				Scenario.StartLoadingScenario(scenarioToStart);
			}
		}
		private void OpenMainMenu()
		{
			Globals.MenuGameObject.GetComponent<EvleNor.MainMenu>().open();
		}
	}
}
