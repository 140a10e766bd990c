/*
 * Loads, plays, scores and edits a scenario stored as scenario.xml in a directory named from the
 * scenario's name, language and region. StartLoadingScenario resets session state and calls
 * LoadScenario, which unloads the previous scenario, reads the metadata and then either downloads
 * a zip (DownloadScenario, DownloadFile, OnScenarioDownloaded, which calls LoadScenario again) or
 * calls FinishLoading to open the Unity scene. LoadSpecific waits for NPCs, and OnLoadComplete
 * then fires "scenario.loaded". Static state such as usedEvents, interactResponses,
 * downloadAttempts and loadScenarioTask ties the Globals.scenario instance to event notification
 * and scoring. In edit mode, MakeLocal, Save, the Set* methods and UpdateFilenames rewrite the
 * local copy, and SaveCloned copies a scenario into a new local directory.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Globalization;
using UnityEngine;
using System.IO;
using System.Linq;
using TextFx;
using UnityEngine.Networking;
using EvleNor;
using EvleNor.Helpers;
using I2.Loc;

//Main class for all scenarios

namespace EvleNor
{
	public class Scenario : MonoBehaviour
	{
		/// <summary>
		/// Static flag set through SetEditMode. It turns on the large-file warning after a
		/// download, skips the translated-copy lookup in FinishLoading and enables the actor
		/// prompts in OnLoadComplete.
		/// </summary>
		public static bool editMode = false;

		public static bool llmEnabled = false;

		/// <summary>
		/// Read from meta/spawn and written back by Save. SetPlayerSpawn stores a spawn point's
		/// name with its " Spawn Point" suffix removed.
		/// </summary>
		public string playerSpawn = "Spectator";
		//Pharmacist usually. Who the player character/avatar is.
		public string animFlagToOverride = "";
		/// <summary>
		/// LoadMetadata sets this to "Casual1" when the XML value is empty, and FinishLoading plays
		/// it.
		/// </summary>
		public string startingMusic = "";
		/// <summary>
		/// After a download and reload, a non-empty value is shown in a message box.
		/// </summary>
		public string learningObjectives = "";
		public string references = "";
		/// <summary>
		/// Keyed by the score, rationale and context joined together, so a repeated event is stored
		/// and added to the total once. UnloadScenario clears it.
		/// </summary>
		public Dictionary<string, ScoreEvent> scoreEvents = new Dictionary<string, ScoreEvent>();
		/// <summary>
		/// Every Expression listed here receives EventFired from both NotifyEvents overloads.
		/// </summary>
		public List<Expression> allDependencies = new List<Expression>();
		/// <summary>
		/// Set by UpdateDirectory, LoadMetadata and MakeLocal. Save writes the rebuilt document to
		/// this path.
		/// </summary>
		public string xmlFilename = "";
		/// <summary>
		/// Maps event id to its last value. The one-argument NotifyEvents adds a lowercased id with
		/// 0 the first time it fires; the two-argument form overwrites the value on each call.
		/// </summary>
		public static Dictionary<string, float> usedEvents = new Dictionary<string, float>();
		public List<string> allDialogClasses = new List<string>();
		/// <summary>
		/// Makes LoadScenario download even when the version check passes, but only while
		/// downloadAttempts is 0, so the reload after that download does not download again.
		/// </summary>
		public static bool forceDownload = false;
    
		/// <summary>
		/// Event id to the response set that reacts to it. It is rebuilt from the XML after NPCs
		/// load, used by NotifyEvents and cleared by UnloadScenario.
		/// </summary>
		public static Dictionary<string, InteractResponse> interactResponses = new Dictionary<string, InteractResponse>();

		/// <summary>
		/// Static so the static StartLoadingScenario can complete a previous task. SaveCloned sets
		/// it to null so a download does not trigger a reload.
		/// </summary>
		protected static LoadTask loadScenarioTask;     //LoadTask handle for the scenario load progress bar
		/// <summary>
		/// Path of the downloaded zip. DownloadScenario sets it and OnScenarioDownloaded reads it.
		/// </summary>
		protected string localFilename = "";
		/// <summary>
		/// Counts downloads across reloads. DownloadScenario gives up after the count passes 2, and
		/// LoadScenario returns at once after it passes 3.
		/// </summary>
		protected static int downloadAttempts = 0;
		public static bool examMode = false;

		public string directory;
		/// <summary>
		/// Full path, under the local folder or the download folder depending on the manifest's
		/// local flag.
		/// </summary>
		public string fullDirectory;
		public string filename;
		public ScenarioManifestItem scenarioManifestItem;
		public string sceneName;
		public XmlHelper xmlDoc;
		public Dictionary<Role.roles, DifficultyLevel.difficulty> roles;
		public LinkedList<GameObject> npcs;
		public bool animFlagValue;
		public int maxScore;
		/// <summary>
		/// Null when the scenario has no parent version. Saved as derives_from_simv_id, where null
		/// becomes an empty string, and used in FinishLoading to request the collaborators list.
		/// </summary>
		public int? derivesFromVersionId;
		/// <summary>
		/// Sent with the final score by DelayedEndScenario.
		/// </summary>
		public int? simv_id_loaded;
		public bool ready;
		public int runningScoreTotal;
		/// <summary>
		/// Set to false by SaveCloned and to true at the start of OnScenarioDownloaded. SaveCloned
		/// polls it while waiting for a download.
		/// </summary>
		public bool upToDate;
		/// <summary>
		/// Guards DelayedEndScenario so the end sequence runs once per load. UnloadScenario resets
		/// it.
		/// </summary>
		public bool scenarioEnded;
		/// <summary>
		/// StartLoadingScenario resets this. FinishLoading sets it when the region needs
		/// translation and no up-to-date local translation exists, and LoadMetadata then requests a
		/// translated description.
		/// </summary>
		public bool requiresTranslation;
		/// <summary>
		/// Version picked by StartLoadingScenario or SaveCloned. OnScenarioDownloaded writes it
		/// into the unzipped scenario.xml.
		/// </summary>
		protected float versionSelected;
		public bool blockRobot;

		/// <summary>
		/// Creates the manifest item here because LoadMetadata writes its fields directly and would
		/// fail on null.
		/// </summary>
		private void Awake()
		{
			scenarioManifestItem = new ScenarioManifestItem();
		}

		/// <summary>
		/// Entry point for loading a manifest item. It clears the old scenario, reads the XML and
		/// metadata, and then downloads or finishes loading. A missing, unreadable or invalid file
		/// starts a download, and OnScenarioDownloaded calls back into this method.
		/// </summary>
		protected virtual void LoadScenario(ScenarioManifestItem scenarioManifestItem)
		{
            Globals.sessionManager.LogAction("loading scenario", JsonUtility.ToJson(scenarioManifestItem));
			// UnloadScenario sets downloadAttempts to 0. Saving and restoring it keeps the count
			// across the download-then-reload cycle, which is what stops that cycle from running
			// without end.
			int previousDownloadAttempts = downloadAttempts;
			UnloadScenario();
			downloadAttempts = previousDownloadAttempts;
			// With more than 3 attempts the method returns without loading or showing any message.
			if (downloadAttempts > 3)
			{
				return;
			}

			this.scenarioManifestItem = scenarioManifestItem;
		  
			// Derives directory, fullDirectory and xmlFilename from the manifest's name, language,
			// region and local flag.
			UpdateDirectory();

			Debug.Log("Scenario::LoadScenario:: Loading from " + xmlFilename);
			xmlDoc = new XmlHelper();
			// Set before the file is read, so a download that a missing file starts stamps this file.
			filename = xmlFilename;

			try
			{
				// Throws for a missing directory or file, or for bad XML. The catch blocks below
				// turn each of these into a download.
				xmlDoc.Load(xmlFilename);

				// Parses the same file again into fields and the manifest. Passing true for
				// isLoading lets it request a translated description.
				LoadMetadata(directory, xmlFilename, true);
				int idVal;
				// If the text is not a number, TryParse leaves idVal at 0. derivesFromVersionId
				// then keeps the value from the metadata, while simv_id_loaded becomes 0.
				bool parsedId = int.TryParse(scenarioManifestItem.latest_simv_id, out idVal);
				if (!String.IsNullOrEmpty(scenarioManifestItem.latest_simv_id) && parsedId)
				{
					derivesFromVersionId = idVal;
				}
				Globals.scenario.simv_id_loaded = idVal;
				bool download = false;
				// Local scenarios skip the version check and never download from here.
				if (!scenarioManifestItem.local)
				{
					Debug.Log("Checking version in " + this.directory);
					// A true result from CheckVersion starts a download.
					download = ScenarioManager.CheckVersion(this.directory, scenarioManifestItem.version);
					Debug.Log("Decided to download? " + download);
				}
				upToDate = !download;

				// With forceDownload and no earlier attempts, a download runs even when the local
				// copy is current.
				if (download || (forceDownload && downloadAttempts == 0))
				{
					StartCoroutine(DownloadScenario());
				}
				else
				{
					FinishLoading();
				}
			}
			catch (DirectoryNotFoundException)
			{
				Debug.Log("Scenario::LoadScenario:: Directory does not exist. Could not load " + xmlFilename);
				Debug.Log("Scenario::LoadScenario:: Attempting to download.");
				
				// Returns early. The other handlers below also fall through to the end of the
				// method after starting the download.
				StartCoroutine(DownloadScenario());
				return;
			}
			catch (FileNotFoundException)
			{
				Debug.Log("Scenario::LoadScenario:: Could not load " + xmlFilename);
				Debug.Log("Scenario::LoadScenario:: Attempting to download.");

				StartCoroutine(DownloadScenario());
			}
			catch (System.IO.IsolatedStorage.IsolatedStorageException)
			{
				Debug.Log("Scenario::LoadScenario:: Could not load " + xmlFilename);
				Debug.Log("Scenario::LoadScenario:: Attempting to download.");

				StartCoroutine(DownloadScenario());
			}
			catch (XmlException exc)
			{
				Debug.Log("Scenario::LoadScenario:: Invalid XML in " + xmlFilename);
				Debug.Log("Scenario::LoadScenario:: Attempting to download a fresh copy.");
				// Bad XML is treated like a missing file, so the zip is fetched again and
				// overwrites the local copy.
				StartCoroutine(DownloadScenario());
				Debug.LogException(exc);
			}
			catch (Exception e)
			{
        
				// Any other exception only logs. No download starts and the load stops here.
				Debug.LogError("Scenario::LoadScenario::::Could not load scenario, generic exception. HResult:" +
											 e.HResult.ToString());
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Callback passed to DownloadFile. It unzips the archive, stamps the chosen version into
		/// scenario.xml and, when a load task is active, reloads through LoadScenario.
		/// </summary>
		public void OnScenarioDownloaded()
		{
			// Set before unzipping so SaveCloned's wait loop ends as soon as this callback runs,
			// even if the unzip then fails.
			upToDate = true;

			FileInfo fi = new FileInfo(localFilename);
			if (editMode && fi.Exists)
			{
				Debug.Log("Loading " + localFilename + " size: " + fi.Length + " bytes");
				// The 2,000,000-byte warning is shown only in edit mode and only for one specific
				// username.
				if (fi.Length > 2000000 && Globals.sessionManager.username == "sample_author")
				{
					Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/File is large") +
					                         "\n" + filename, "Error");
				}
			}
			if (DownloadHelper.DoUnzip(localFilename, ScenarioManager.scenarioFolder))
			{
				// filename was set by LoadScenario or SaveCloned before the download started, so
				// it names the XML inside the unzipped folder.
				if (filename != null && filename != "")
				{
					if (!File.Exists(filename))
					{
						Debug.LogError("Scenario::OnScenarioDownloaded::Failed to read file, did not exist: " +
						               filename);
						Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/File does not exist") + "\n" + filename, "Error");
						return;
					}
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.Load(filename);
					// Replaces the version with versionSelected in two-decimal invariant form, so
					// 1.5 is saved as "1.50". The next CheckVersion then compares against the
					// version that was chosen, not the one inside the archive.
					XmlNode versionField = xmlDoc.SelectSingleNode("/scenario/meta/version");
					if (versionField != null)
					{
						versionField.InnerText =
							Globals.scenario.versionSelected.ToString("f2", CultureInfo.InvariantCulture);
						xmlDoc.Save(filename);
					}
					else
					{
						Debug.LogError(
							"Scenario::OnScenarioDownloaded::Tried to replace version data in downloaded scenario, but couldn't find the version node?");
					}
				}
				
				// SaveCloned sets loadScenarioTask to null, so a download made for cloning stops
				// here without reloading.
				if (loadScenarioTask != null)
				{
					loadScenarioTask.SetProgress((0.5f));
			  
					LoadScenario(scenarioManifestItem);
					// LoadScenario re-reads the metadata synchronously, so learningObjectives
					// already holds the downloaded value when it is checked here.
					if (!string.IsNullOrEmpty(Globals.scenario.learningObjectives))
					{
						Menu.DisplayErrorMessage(Globals.scenario.learningObjectives, "Menus/Score/Learning Objectives");
					}
				}
			}
			else
			{
				Menu.DisplayErrorMessage("Could not unpack scenario. Please report this as a bug.", "Error");
			}
		}

		/// <summary>
		/// Last step before the scene loads. When the region needs translation outside edit mode,
		/// it prefers an up-to-date local translated copy and reloads with it through LoadScenario,
		/// which comes back here. Otherwise it marks the scenario for translation.
		/// </summary>
		public void FinishLoading()
		{
			if (RegionSettingsMenu.RequiresTranslation())
			{
				if (!editMode)
				{
					ScenarioManifestItem localTranslatedManifestItem = CheckExistingTranslation();
					if (localTranslatedManifestItem != null)
					{
						LoadScenario(localTranslatedManifestItem);
						return;
					}
				}
				requiresTranslation = true;
			}
			Debug.Log("Scenario::LoadScenario:: Loading scene... [" + sceneName + "]");
			Globals.musicPlayer.Play(startingMusic);
			// Asks the web server for the collaborators of the parent version, when there is one.
			if (derivesFromVersionId.HasValue)
			{
				WebserverManager.RunWebRequest(
					CollaboratorsListRequest.Create(Globals.webserverManager.ApiCallBaseUrl, derivesFromVersionId));
			}

			SimSceneManager.LoadScene(sceneName);
		}

		/// <summary>
		/// Polls every 0.1 s until every Conversationalist is ready and no audio conversion is
		/// running. waitTime counts iterations, not real time, and stops the loop once the counter
		/// reaches 15. After that it loads the interact responses and calls OnLoadComplete whether
		/// or not loading finished.
		/// </summary>
		private IEnumerator WaitForNPCsToLoad()
		{
			yield return new WaitForSeconds(0.1f);

			float waitTime = 0.1f;
			bool allNPCsLoaded = false;
			Conversationalist notReadyConversationalist = null;
			while ((!allNPCsLoaded || NAudioPlayer.isConverting) && waitTime < 15f)
			{
				// Reset on each pass and cleared by any NPC that is not ready.
				// notReadyConversationalist keeps the last such NPC found, for the error log.
				allNPCsLoaded = true;

				foreach (var pair in Conversationalist.allConversationalists)
				{
					Conversationalist c = pair.Value;
					if (!c.ready)
					{
						notReadyConversationalist = c;
						allNPCsLoaded = false;
					}
				}
		  
				waitTime += 0.1f;

				yield return new WaitForSeconds(0.1f);
			}
	  
			// Reaching 15 also happens when every NPC is ready but audio conversion is still
			// running, so the error box appears in that case too, while the NPC log line does not.
			if (waitTime >= 15f)
			{
				Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Scenario long load time"), "Error");
				if (!allNPCsLoaded && notReadyConversationalist != null)
				{
					Debug.LogError("Scenario::WaitForNPCsToLoad:: We waited ages, but " + notReadyConversationalist.npcID +" was never ready. Didn't finish: " + notReadyConversationalist.readyState.ToString());
				}
			}
			if (xmlDoc != null)
			{
				// Replaces the static response map with the one from the current XML.
				interactResponses = InteractResponse.LoadFromXml(xmlDoc.SelectNodes("scenario/actions/interact_response"));
			}
			// Called on Globals.scenario, not on this component.
			Globals.scenario.OnLoadComplete();
		}

		/// <summary>
		/// Reload the scenario from the online source.
		/// </summary>
		public IEnumerator DownloadScenario()
		{
			// Cleared first. It is set back to true here only in the branch at the end of this
			// method.
			ready = false;
			// Local scenarios have no online copy, so the user gets an error and the coroutine
			// ends.
			if (scenarioManifestItem.local)
			{
				Debug.Log("Scenario::DownloadScenario::Could not download scenario - it's a local scenario. " + scenarioManifestItem.scenarioName);
				Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Could not download scenario"), "Error");
				yield break;
			}

			// After the third call the user gets an error, and every coroutine on this component
			// stops, including this one.
			downloadAttempts++;
			if (downloadAttempts > 2)
			{
				Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Could not download scenario"), "Error");
				StopAllCoroutines();
			}
			else if (!Globals.scenario.scenarioManifestItem.local)
			{
				string url = Globals.webserverManager.ApiCallBaseUrl + "stream_scenario?simv_id=" + scenarioManifestItem.latest_simv_id+ "&sim_id=" + Globals.webserverManager.simulationID.ToString();

				// Saves the zip next to the scenario directories, for example "Flu_en_UK.zip", and
				// unzips it into scenarioFolder.
				localFilename = ScenarioManager.scenarioFolder + directory + ".zip";
				Debug.Log("Saving scenario to " + localFilename);

				// OnScenarioDownloaded runs when the file has been written.
				DownloadFile(scenarioManifestItem.latest_simv_id, localFilename, OnScenarioDownloaded);
			}
			else
			{
				// Reached when this manifest is online but Globals.scenario's manifest is local.
				// Nothing downloads and the scenario is marked ready.
				ready = true;
			}

			yield return null;
		}

		/// <summary>
		/// Sends the request through the web server manager, then starts a coroutine on this
		/// component that writes the response to localFilename and invokes the callback.
		/// </summary>
		private void DownloadFile(string simv_id, string localFilename, Action callback)
		{
			var request = new GetScenarioRequest(Globals.webserverManager.ApiCallBaseUrl, simv_id, Globals.webserverManager.simulationID.ToString("G"));
			WebserverManager.RunWebRequest(request);
			StartCoroutine(DownloadHelper.DownloadFileViaSessionedRequest(request, localFilename, callback));
		}

		/// <summary>
		/// Starts a download when CheckVersion reports the local copy is outdated. Otherwise it
		/// does nothing.
		/// </summary>
		public void DownloadIfRequired()
		{
			if (ScenarioManager.CheckVersion(directory, scenarioManifestItem.version))
			{
				StartCoroutine(DownloadScenario());
			}
		}

		/// <summary>
		/// Fills the manifest item and the scenario's fields from /scenario/meta. With no file
		/// argument it reads scenarioFolder + directoryName + "/scenario.xml". Only
		/// FileNotFoundException and XmlException are caught here; other IO errors reach the
		/// caller, such as LoadScenario's handlers.
		/// </summary>
		public void LoadMetadata(string directoryName, string fullyDeclaredFilename = "", bool isLoading = false)
		{
			directory = directoryName;

			if (fullyDeclaredFilename == "")
			{
				xmlFilename = ScenarioManager.scenarioFolder + directoryName + "/scenario.xml";
			}
			else
			{
				xmlFilename = fullyDeclaredFilename;
			} 

			// Replaces xmlDoc, so later LoadNPCs and LoadRoles calls read this file.
			xmlDoc = new XmlHelper();
			{
				try
				{
					xmlDoc.Load(xmlFilename);

					filename = xmlFilename;
					string derivedFromVersionId = xmlDoc.CheckAndSetString("/scenario/meta/derives_from_simv_id", true);
					// An empty or absent element gives null.
					derivesFromVersionId = string.IsNullOrEmpty(derivedFromVersionId) ? (int?) null : int.Parse(derivedFromVersionId);
					scenarioManifestItem.region = xmlDoc.CheckAndSetString("/scenario/meta/region", false);
					// This path is relative, but evaluated from the document node it selects the
					// same element as the absolute form.
					scenarioManifestItem.language = xmlDoc.CheckAndSetString("scenario/meta/language", false);
					scenarioManifestItem.authors = xmlDoc.CheckAndSetString("/scenario/meta/authors", false);
					// Only filled when empty, so a copy keeps the language it was made from
					// (SaveCloned sets it explicitly).
					if (scenarioManifestItem.originalLanguage == "")
					{
						scenarioManifestItem.originalLanguage = scenarioManifestItem.language;
					}
					scenarioManifestItem.scenarioName = xmlDoc.CheckAndSetString("/scenario/meta/name", false);
					scenarioManifestItem.desc = xmlDoc.CheckAndSetString("/scenario/meta/description", true);
					
					if (Globals.scenario.requiresTranslation && isLoading)
					{
						// Runs on the scenario manager. OnTranslationReadyDescription later
						// replaces desc with the translated text.
						Globals.scenarioManager.StartCoroutine(GoogleTranslateBuffer.MakeRequest(scenarioManifestItem.desc, OnTranslationReadyDescription));
					}

					scenarioManifestItem.version = xmlDoc.CheckAndSetFloat("/scenario/meta/version", true);
					sceneName = xmlDoc.CheckAndSetString("/scenario/meta/scene", false);
					// Uses the xmlDoc that was just loaded, so this must come after xmlDoc.Load.
					roles = LoadRoles("/scenario/meta/roles/role");
					playerSpawn = xmlDoc.CheckAndSetString("/scenario/meta/spawn", true);
					animFlagToOverride = xmlDoc.CheckAndSetString("/scenario/meta/player/animation/boolean_override/@state", true);
					animFlagValue = xmlDoc.CheckAndSetBool("/scenario/meta/player/animation/boolean_override/@value", true, false);
					maxScore = xmlDoc.CheckAndSetInt("/scenario/meta/max_score", false);
					startingMusic = xmlDoc.CheckAndSetString("/scenario/meta/starting_music", true);
					if (startingMusic == "")
					{
						startingMusic = "Casual1";
					}
					learningObjectives = xmlDoc.CheckAndSetString("/scenario/meta/learning_objectives", true);
					references = xmlDoc.CheckAndSetString("/scenario/meta/references", true);
					blockRobot = xmlDoc.CheckAndSetBool("/scenario/meta/block_robot", true, false);
					scenarioManifestItem.difficulty = xmlDoc.CheckAndSetInt("/scenario/meta/difficulty", true);
					scenarioManifestItem.role = xmlDoc.CheckAndSetInt("/scenario/meta/role", true);
					scenarioManifestItem.timeLimit = xmlDoc.CheckAndSetFloat("/scenario/meta/timeLimit", true);
					scenarioManifestItem.enforceHandHygiene = xmlDoc.CheckAndSetBool("/scenario/meta/enforce_hand_hygiene", true, true);
					scenarioManifestItem.dispensingRobotEnabled = xmlDoc.CheckAndSetBool("/scenario/meta/dispensing_robot_enabled", true, true);
					scenarioManifestItem.busyness = xmlDoc.CheckAndSetBool("/scenario/meta/busyness", true, true);
					scenarioManifestItem.narratorVoice = xmlDoc.CheckAndSetString("/scenario/meta/narrator_voice", true);

				}
				catch (FileNotFoundException)
				{
					Debug.Log("Scenario::LoadMetadata:: Could not load " + xmlFilename);
				}
				catch (XmlException exc)
				{
					Debug.Log("Scenario::LoadMetadata:: Invalid XML in " + xmlFilename);
					Debug.LogException(exc);
				}
			}
		}

		/// <summary>
		/// Writes a successful translation into desc after replacing fullwidth question marks and
		/// commas with ASCII ones and removing literal backslash-r sequences. RequestCompleted is
		/// called on every outcome so the translation buffer can continue.
		/// </summary>
		private void OnTranslationReadyDescription(string text, string error)
		{
			if (error == null && !string.IsNullOrEmpty(text))
			{
				var tmpText = text.Replace("\uff1f","?");
				tmpText = tmpText.Replace("\uff0c", ",");
				tmpText = tmpText.Replace("\\r", "");
				scenarioManifestItem.desc = tmpText;
			}
			else if (error != null)
			{
				Debug.LogError("Scenario::OnTranslationReadyDescription::" + error);
			}
			GoogleTranslateBuffer.RequestCompleted();
		}

		/// <summary>
		/// Base behaviour marks the scenario ready and starts the NPC wait, which ends in
		/// OnLoadComplete. Subclasses can override it.
		/// </summary>
		public virtual void LoadSpecific()
		{
			ready = true;
			StartCoroutine(WaitForNPCsToLoad());
		}


		/// <summary>
		/// Load the roles needed by this scenario
		/// </summary>
		/// <param name="xPath">XML path for the needed roles.</param>
		private Dictionary<Role.roles, DifficultyLevel.difficulty> LoadRoles(string xPath)
		{
			XmlNodeList roleNodes = xmlDoc.SelectNodes(xPath);
			Dictionary<Role.roles, DifficultyLevel.difficulty> roles = new Dictionary<Role.roles, DifficultyLevel.difficulty>();

			foreach (XmlNode roleNode in roleNodes)
			{
				XmlNode nameNode = roleNode.SelectSingleNode("@name");
				XmlNode difficultyNode = roleNode.SelectSingleNode("@difficulty");

				roles.Add(Role.FromString(nameNode.InnerText), DifficultyLevel.FromString(difficultyNode.InnerText));
			}

			return roles;
		}

		/// <summary>
		/// Spawns one NPC per matching node and reports progress on its own progress-bar task.
		/// Returns null when no XML is loaded. NPCs that fail to spawn are logged and left out of
		/// the returned list.
		/// </summary>
		public virtual LinkedList<GameObject> LoadNPCs(string xPath, string npcClass = null)
		{
			if (xmlDoc == null)
			{
				Debug.LogError("Scenario::LoadNPCs::xmlDoc is still null?");
				return null;
			}

      XmlNodeList NPCNodes;
			if (npcClass == null)
			{
				NPCNodes = xmlDoc.SelectNodes(xPath);
			}
			else
			{
				// For example, xPath "scenario/NPCs/npc" with class "patient" becomes
				// "scenario/NPCs/npc[@class='patient']".
				NPCNodes = xmlDoc.SelectNodes(xPath + "[@class='" + npcClass + "']");
			}
      
			LinkedList<GameObject> LoadedNPCObjects = new LinkedList<GameObject>();
			LoadTask loadNpcTask = ProgressBarHUD.AddTask("Load NPCs", "");
			int currentNodeIndex = 0;
			foreach (XmlNode npcNode in NPCNodes)
			{
				string npcID = XmlHelper.CheckAndSetString(npcNode, "@id");

				GameObject npcObject = null;
				// SpawnNPC looks the node up again by id. If two NPCs share an id,
				// SelectSingleNode finds the first one for both.
				npcObject = SpawnNPC(xPath + "[@id='" + npcID + "']");
        
				if (npcObject != null)
				{
					LoadedNPCObjects.AddLast(npcObject);
				}
				else
				{
					Debug.LogError("Scenario::LoadNPCs:: Didn't spawn NPC id:" + npcID);
				}
				currentNodeIndex++;
				// For the 3rd of 4 nodes, progress is 3/4 = 0.75.
				loadNpcTask.SetProgress((float)currentNodeIndex / (float)NPCNodes.Count);
			}
      
			ProgressBarHUD.CompleteTask(loadNpcTask);
			return LoadedNPCObjects;
		}

		/// <summary>
		/// Builds a Conversationalist from one NPC node. Telephone NPCs get a disembodied component
		/// on the phone's holder object. Others are spawned from the avatar's prefab at the named
		/// spawn point and receive an InteractiveNPC component. Returns the object, or null when no
		/// phone or spawn result exists.
		/// </summary>
		public virtual GameObject SpawnNPC(string xPath)
		{
			XmlNode npcNode = xmlDoc.SelectSingleNode(xPath);
			string id = XmlHelper.CheckAndSetString(npcNode, "@id");
			string name = XmlHelper.CheckAndSetString(npcNode, "@name");
			string classType = XmlHelper.CheckAndSetString(npcNode, "@class");
			string avatar = XmlHelper.CheckAndSetString(npcNode, "@avatar");
			string clothes = XmlHelper.CheckAndSetString(npcNode, "@clothes", true);
			// The atLoad flag defaults to true when absent. OnLoadComplete runs spawn actions for
			// these NPCs.
			bool spawnOnLoad = XmlHelper.CheckAndSetBool(npcNode, "spawn/@atLoad", true, true);
			// The spawn element's text is the spawn point name, or "telephone" for a phone NPC.
			string spawnPoint = XmlHelper.CheckAndSetString(npcNode, "spawn");

			// Any one of the three fields equal to "telephone" selects the phone path.
			if (spawnPoint == "telephone" || avatar == "telephone" || classType == "telephone")
			{
				//if this NPC is going to use the telephone, create a new Conversationalist that won't do any Walker stuff, and initialize it with spawnpoint data, etc. It simply waits for sync messages to come in from the web server, and sets its own text, sound files, etc.
				InteractivePhone thePhoneThing = UnityEngine.Object.FindObjectOfType<InteractivePhone>();
				if (thePhoneThing != null)
				{
					Conversationalist newConversationalist = thePhoneThing.npcHolder.AddComponent<Conversationalist>();
					newConversationalist.disembodied = true;
					UnityEngine.Object.Destroy(newConversationalist.GetComponent<Walker>()); //non-walky boy

					if (newConversationalist != null)
					{
						newConversationalist.npcID = id;
						newConversationalist.directory = this.directory;
						newConversationalist.xPath = xPath;
						newConversationalist.spawnOnLoad = spawnOnLoad;
						newConversationalist.classType = classType;
						newConversationalist.avatar = avatar;
						newConversationalist.spawnPoint = spawnPoint;
						Debug.Log("Scenario::SpawnNPC:: Conversationalist SyncVar values set for " + id + " @ " +
						          spawnPoint);
						InteractivePhone.AddNPC(newConversationalist);
					}
					else
					{
						Debug.Log(
							"Scenario::SpawnNPC::Telephone object had no Conversationalist with which to load data.");
					}

					// The phone's shared holder is returned, so every telephone NPC maps to the
					// same GameObject.
					return thePhoneThing.npcHolder;
				}

				Debug.LogError("Scenario::SpawnNPC:: Could not find InteractivePhone object in scene.");
				return null;
			}
			
			// Prefab chosen by avatar name. The spawn point decides where it appears.
			GameObject npcObject = Globals.spawnManager.GetNPC(avatar);
			SpawnPoint newspawnPoint = Globals.spawnManager.GetSpawnPoint(spawnPoint);

			GameObject returnObject = null;
			if (newspawnPoint != null)
			{
				returnObject = newspawnPoint.Spawn(npcObject);
      }
			if (returnObject != null)
			{
				
				Conversationalist conversationalist = null;
				if (npcObject != null)
				{
					conversationalist = returnObject.AddComponent<InteractiveNPC>();

					if (conversationalist != null)
					{
						conversationalist.npcID = id;
						conversationalist.directory = this.directory;
						conversationalist.xPath = xPath;
						conversationalist.spawnOnLoad = spawnOnLoad;
						conversationalist.classType = classType;
						conversationalist.avatar = avatar;
						conversationalist.spawnPoint = spawnPoint;
						conversationalist.objectName = name;
						conversationalist.Awake(); // as PharmacyScenario.SpawnNPC: the set-up (head, walker, speech bubble) needs the npcID
					}
				}
			}
			else
			{
				// Shows the localized error followed by the NPC's name.
				Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Could not spawn NPC") + name, "Error");
				Debug.LogError("Scenario::SpawnNPC::Could not spawn NPC " + xPath);
			}
			
			return returnObject;
		}

		/// <summary>
		/// Resets per-load state, stops coroutines on the scenario manager, on every response and
		/// on every AttackableEntity in the scene, then clears the static registries and spawned
		/// objects. Responses are stopped before interactResponses is cleared because the map is
		/// the only route to them used here.
		/// </summary>
		public virtual void UnloadScenario()
		{
			Debug.Log("Scenario::UnloadScenario::Called.");
			ready = false;
			ScoreCardMenu.loadScenarioID = 0;
			runningScoreTotal = 0;
			scenarioEnded = false;
			// LoadScenario restores the value around this call so download attempts keep counting.
			downloadAttempts = 0;

			usedEvents.Clear();
			if (Globals.scenarioManager != null)
			{
				Globals.scenarioManager.StopAllCoroutines();
			}

			foreach (KeyValuePair<string, InteractResponse> interactResponse in interactResponses)
			{
				foreach (Response response in interactResponse.Value.responses)
				{
					response.StopAllCoroutines();
				}
			}

			AttackableEntity[] allAttackableEntities = UnityEngine.Object.FindObjectsOfType<AttackableEntity>();
			foreach (AttackableEntity entity in allAttackableEntities)
			{
				entity.StopAllCoroutines();
			}
			
			interactResponses.Clear();

			Conversationalist.UnloadNPCs();
			allDependencies.Clear();
			scoreEvents.Clear();
			DialogOption.allDialogOptions.Clear();
			Response.allResponses.Clear();
			SpeechLine.allSpeechLines.Clear();

			// Removes spawned scene objects, after the NPC registries have been emptied.
			Globals.spawnManager.UnloadSpawnedObjects(true);
			InteractivePhone.ClearNPCs();
			// Drops whatever the context menu holds so it does not point at an unloaded object.
			Globals.contextMenu.carrying = null;
		}

		/// <summary>
		/// Reloads through LoadScenario directly, without the new session, progress task and fade
		/// that StartLoadingScenario sets up.
		/// </summary>
		public void RestartScenario()
		{
			LoadScenario(scenarioManifestItem);
		}

		/// <summary>
		/// Adds a Score once per key of score, rationale and context. Score 5 with rationale "Asked
		/// allergies" and context "patient1" gives "5Asked allergiespatient1". A repeat still plays
		/// the sound and logs but leaves the total unchanged. Each new event pushes the running
		/// total through NotifyEvents.
		/// </summary>
		public void AddScoreEvent(Score s, string context)
		{
			if (s != null && s.rationale != "" && context != "")
			{
				//since we could sync scoring to and from the DataChannel, the scenario could receive the same score event multiple times. They all go into the same dictionary to prevent double-scoring.
				string key = s.score + s.rationale + context; //scores with the same stuff, no matter who triggers them, count as the same score event.
				if (!scoreEvents.ContainsKey(key))
				{
					scoreEvents.Add(key, ScriptableObject.CreateInstance<ScoreEvent>().SetScoreEvent(s, context));
					runningScoreTotal += s.score;
					NotifyEvents("runningScore", runningScoreTotal);
				}

				PlayScoreSfx(s.score);
        Globals.sessionManager.LogAction("score event", s.score + ": " + s.rationale + "; " + context);
			}
			else
			{
				Debug.Log("Scenario::AddScoreEvent::Bad score event data passed through. Score was null or context was blank.");
			}
		}

		/// <summary>
		/// Same dedup and total as the Score overload, but it builds the Score itself from the
		/// values and the isBest flag.
		/// </summary>
		public void AddScoreEvent(int score, string rationale, string context, bool isBest)
		{
			if (context != "" && rationale != "")
			{
				//since we could sync scoring to and from the DataChannel, the scenario could receive the same score event multiple times. They all go into the same dictionary to prevent double-scoring.
				string key = score + rationale + context; //scores with the same stuff, no matter who triggers them, count as the same score event.
				if (!scoreEvents.ContainsKey(key))
				{
					Score newScoreEvent = ScriptableObject.CreateInstance<Score>().setScore(score, rationale, isBest);
					scoreEvents.Add(key, ScriptableObject.CreateInstance<ScoreEvent>().SetScoreEvent(newScoreEvent, context));
					runningScoreTotal += score;
					NotifyEvents("runningScore", runningScoreTotal);
				}

				PlayScoreSfx(score);
        Globals.sessionManager.LogAction("score event", score + ": " + rationale + "; " + context);
			}
			else
			{
				Debug.Log("Scenario::AddScoreEvent::Bad score event data passed through. Context or rationale was blank.");
			}
		}

		/// <summary>
		/// Runs once per load because of scenarioEnded. It fires "scenario.ended" at once, then
		/// after the delay opens the score card, saves its total against simv_id_loaded and ends
		/// the session if a user is logged in.
		/// </summary>
		public virtual IEnumerator DelayedEndScenario(float delay)
		{
			if (!scenarioEnded)
			{
				scenarioEnded = true;

				endTime = Time.time;
				NotifyEvents("scenario.ended");

				yield return new WaitForSeconds(delay);

				Menu.closeAllMenus();
				Globals.MenuGameObject.GetComponent<ScoreCardMenu>().open(true);

				Globals.webserverManager.SaveScore(Globals.scenario.simv_id_loaded, Globals.MenuGameObject.GetComponent<ScoreCardMenu>().total);

				if (Globals.sessionManager != null && !String.IsNullOrEmpty(Globals.sessionManager.username))
				{
					Globals.sessionManager.EndSession();
				}
			}
		}

		/// <summary>
		/// A score of 0 plays no sound.
		/// </summary>
		protected void PlayScoreSfx(int score)
		{
			if (Globals.sfxManager != null)
			{
				if (score < 0)
				{
					Globals.sfxManager.PlaySfx("ScoreNegative");
				}
				if (score > 0)
				{
					Globals.sfxManager.PlaySfx("ScorePositive");
				}
			}
		}

		/// <summary>
		/// Add a named event that just fired and tell scenario components that are waiting on the event to fire.
		/// </summary>
		/// <param name="id">String identifier for the event.</param>
		public virtual void NotifyEvents(string id)
		{
			id = id.ToLower();
			if (!usedEvents.ContainsKey(id))
			{
				usedEvents.Add(id, 0f);
				foreach (Expression ex in Globals.scenario.allDependencies)
				{
					ex.EventFired(id, 0f);
				}
				Debug.Log("Event fired: " + id);
			}

			if (interactResponses.ContainsKey(id))
			{
				Response r = interactResponses[id].SelectResponse();
				if (r != null)
				{
					// "player.talk.patient1" becomes "player talk patient1" and then "talk
					// patient1". Every "player " occurrence is removed, not just the first.
					string context = id.Replace('.', ' ');
					context = context.Replace("player ", "");
					r.Fire(context);
				}
			}
			DialogMenuPopulator.instance.SetupDialogOptions();
		}

		/// <summary>
		/// Add a named value, tell scenario components that are waiting on the value.
		/// </summary>
		/// <param name="id">String identifier for the event.</param>
		public void NotifyEvents(string id, float value)
		{
			// Removing and re-adding replaces any earlier value, for example a running score of 10
			// becomes 15.
			if (usedEvents.ContainsKey(id))
			{
				usedEvents.Remove(id);
			}
			usedEvents.Add(id, value);
			foreach (Expression ex in Globals.scenario.allDependencies)
			{
				ex.EventFired(id, value);
			}

			if (interactResponses.ContainsKey(id))
			{
				Response r = interactResponses[id].SelectResponse();
				if (r != null)
				{
					string context = id.Replace('.', ' ');
					context = context.Replace("player ", "");
					r.Fire(context);
				}
			}
			if (DialogMenuPopulator.instance != null)
			{
				DialogMenuPopulator.instance.SetupDialogOptions();
			}
		}

		/// <summary>
		/// Save the scenario in a new language and make it a copy of the existing scenario
		/// </summary>
		/// <param name="oldScenario"></param>
		/// <param name="newLang"></param>
		/// <param name="newRegion"></param>
		public IEnumerator SaveCloned(ScenarioManifestItem oldScenario, string newName, string newLang, string newRegion, string newScene)
		{
			// HACK: sometimes its local but not in persistent data path?
			string newScenarioName = newName;
			string sourceScenarioDirpath = CalculateScenarioDirectoryPath(oldScenario.local, oldScenario.scenarioName, oldScenario.language,
				oldScenario.region);
			// Downloads only an online source that is missing locally. A missing local source
			// fails later, at the copy step.
			if (!Directory.Exists(sourceScenarioDirpath) && !oldScenario.local)
			{
				// With no load task, OnScenarioDownloaded unzips and stamps the version but does
				// not reload.
				loadScenarioTask = null;
				scenarioManifestItem = oldScenario;
				UpdateDirectory();
				// Gives OnScenarioDownloaded the path of the XML whose version it rewrites.
				filename = xmlFilename;
				versionSelected = oldScenario.version;
				Globals.scenario.upToDate = false;
				StartCoroutine(DownloadScenario());
				// Waits in 0.1 s steps until OnScenarioDownloaded sets upToDate.
				while (!Globals.scenario.upToDate)
				{
					yield return new WaitForSeconds(.1f);
				}
			}

			// The clone goes under the local folder whatever the source was.
			string targetScenarioDirpath = CalculateScenarioDirectoryPath(true, newScenarioName, newLang, newRegion);
			string targetXmlPath = Path.Combine(targetScenarioDirpath, "scenario.xml");

			// Existing target directories are never overwritten.
			if (Directory.Exists(targetScenarioDirpath))
			{
				Menu.DisplayErrorMessage("Scenario \"" + newScenarioName + "\" already exists", "Error");
				yield break;
			}

			try
			{
				Directory.CreateDirectory(targetScenarioDirpath);
			}
			catch (System.IO.IOException)
			{
				Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Invalid filename scenario"), "Error");
				yield break;
			}

			try
			{
				// Recursive copy, so subfolders of the source come along.
				FileSystemUtil.DirectoryCopy(sourceScenarioDirpath, targetScenarioDirpath, true);
			}
			catch (DirectoryNotFoundException)
			{
				Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Scenario Does Not Exist Locally"), "Error");
				yield break;
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(targetXmlPath);
			// Fix metadata in new scenario
			XmlNode versionField = doc.SelectSingleNode("/scenario/meta/version");
			XmlNode nameField = doc.SelectSingleNode("/scenario/meta/name");
			XmlNode languageField = doc.SelectSingleNode("/scenario/meta/language");
			XmlNode regionField = doc.SelectSingleNode("/scenario/meta/region");
			XmlNode derivesFromVersionId = doc.SelectSingleNode("/scenario/meta/derives_from_simv_id");
			XmlNode sceneField = doc.SelectSingleNode("/scenario/meta/scene");

			if (versionField != null)
			{
				// The copy starts at version 1 and has no parent version, because
				// derives_from_simv_id is emptied below.
				versionField.InnerText = "1";
			}
			if (nameField != null)
			{
				nameField.InnerText = newScenarioName;
			}
			if (languageField != null)
			{
				languageField.InnerText = newLang;
			}
			if (regionField != null)
			{
				regionField.InnerText = newRegion;
			}
			if (sceneField != null)
			{
				sceneField.InnerText = newScene;
			}
			if (derivesFromVersionId != null)
			{
				derivesFromVersionId.InnerText = "";
			}

			doc.Save(targetXmlPath);

			// Reads the saved copy back, so the manifest reflects the rewritten XML before the
			// flags below are forced.
			ScenarioManifestItem newSMI = Globals.scenarioManager.GetScenarioMetadataFromDirectory(targetScenarioDirpath).scenarioManifestItem;
			newSMI.local = true;
			newSMI.canEdit = true;
			newSMI.language = newLang;
			newSMI.originalLanguage = oldScenario.language;
			newSMI.region = newRegion;

			// For a new language the user chooses whether to translate. Yes keeps originalLanguage
			// as the old language; No sets it to the new one. Both then load the copy in edit
			// mode.
			if (oldScenario.language != newLang)
			{
				Menu.OpenConfirmBox("ConfirmBox/Translate", "ConfirmBox/Would you like to translate",
					"ConfirmBox/Yes Label", "ConfirmBox/No Label",
					() => {
						SetEditMode(true);
						StartLoadingScenario(newSMI);
					},
					() => {
						newSMI.originalLanguage = newLang;
						SetEditMode(true);
						StartLoadingScenario(newSMI);
					});
			}
			else
			{
				SetEditMode(true);
				StartLoadingScenario(newSMI);
			}
		}


		/// <summary>
		/// Set up directories for a local-only scenario.
		/// </summary>
		/// <returns>If newly local (was not already local).</returns>
		public bool MakeLocal()
		{
			int idVal;
			if (!String.IsNullOrEmpty(scenarioManifestItem.latest_simv_id) && int.TryParse(scenarioManifestItem.latest_simv_id, out idVal))
			{
				derivesFromVersionId = idVal;
			}
			else
			{
				derivesFromVersionId = null;
			}

			// The old fullDirectory is where the downloaded files are, before it is repointed to
			// the local folder.
			string backupOfDownloadedDir = fullDirectory;
			UpdateDirectory();
			fullDirectory = ScenarioManager.localScenarioFolder + directory;
			if (!scenarioManifestItem.local)
			{
				// UpdateDirectory built this path for an online scenario, so it is pointed at the
				// local copy here.
				xmlFilename = fullDirectory + "/scenario.xml";

				if (!Directory.Exists(fullDirectory))
				{
					try
					{
						Directory.CreateDirectory(fullDirectory);
					}
					catch (System.IO.IOException)
					{
						Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Invalid filename scenario"), "Error");
						return false;
					}
				}
				else
				{
					Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/You already have local edits") + scenarioManifestItem.scenarioName + 
					                         ".\n" + LocalizationManager.GetTranslation("ErrorMessage/Change to local edits"), "Error");
					return false;
				}

				if (!string.IsNullOrEmpty(backupOfDownloadedDir) && Directory.Exists(backupOfDownloadedDir))
				{
					//copy any ocurrence of the directory (not flattening any subdirectories, as regular ol' File.Copy would do) over to the new fullDirectory
					//files in root
					string[] files = Directory.GetFiles(backupOfDownloadedDir);
					foreach (string originalRoot in files)
					{
						// Takes the text after the last separator, so ".../s/a.png" gives "a.png".
						int nameStart = originalRoot.LastIndexOf(Path.DirectorySeparatorChar) + 1;
						string name = originalRoot.Substring(nameStart, originalRoot.Length - nameStart);

						File.Copy(originalRoot, fullDirectory + "/" + name);
					}

					//subdirectories
					string[] subdirs = Directory.GetDirectories(backupOfDownloadedDir);
					// Goes one level deep: files directly inside each first-level subfolder are
					// copied, but deeper folders are not.
					foreach (string originalRoot in subdirs)
					{ 
						int nameStart = originalRoot.LastIndexOf(Path.DirectorySeparatorChar) + 1;
						string name = originalRoot.Substring(nameStart, originalRoot.Length - nameStart);

						string newRoot = fullDirectory + "/" + name;
						Directory.CreateDirectory(newRoot);

						string[] rootFiles = Directory.GetFiles(originalRoot);
						foreach (string root in rootFiles)
						{
							int nameStart2 = root.LastIndexOf(Path.DirectorySeparatorChar) + 1;
							string name2 = root.Substring(nameStart2, root.Length - nameStart2);

							File.Copy(root, newRoot + "/" + name2);
						}
					}
				}

				// Switched only after copying, so a false return leaves the scenario online.
				scenarioManifestItem.local = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Save the current scenario to disk.
		/// </summary>
		public void Save()
		{
			if (scenarioManifestItem.local == false)
			{
				Debug.LogError("Scenario::Save::Attempting to save an online scenario. This is not possible.");
				return;
			}

			XmlHelper savedXmlDoc = new XmlHelper();
			XmlNode scenarioNode = savedXmlDoc.CreateElement("scenario");
			savedXmlDoc.AppendChild(scenarioNode);

			// Metadata
			XmlNode metaNode = savedXmlDoc.CreateElement("meta");
			scenarioNode.AppendChild(metaNode);

			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("region", scenarioManifestItem.region));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("language", scenarioManifestItem.language));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("authors", scenarioManifestItem.authors));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("name", scenarioManifestItem.scenarioName));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("description", scenarioManifestItem.desc));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("scene", sceneName));
			// Two-decimal invariant text, so version 2 is saved as "2.00".
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("version",
				scenarioManifestItem.version.ToString("f2", CultureInfo.InvariantCulture)));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("spawn", playerSpawn));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("max_score",
				maxScore.ToString("f0", CultureInfo.InvariantCulture)));

			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("starting_music", startingMusic));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("learning_objectives", learningObjectives));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("references", references));
			// A null id is saved as an empty element, which LoadMetadata reads back as null.
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("derives_from_simv_id", derivesFromVersionId.ToString()));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("difficulty", scenarioManifestItem.difficulty.ToString("f0", CultureInfo.InvariantCulture)));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("role", scenarioManifestItem.role.ToString("f0", CultureInfo.InvariantCulture)));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("timeLimit", scenarioManifestItem.timeLimit.ToString("f2", CultureInfo.InvariantCulture)));
			// Bools are saved as "True" or "False".
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("enforce_hand_hygiene", scenarioManifestItem.enforceHandHygiene.ToString()));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("dispensing_robot_enabled", scenarioManifestItem.dispensingRobotEnabled.ToString()));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("busyness", scenarioManifestItem.busyness.ToString()));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("narrator_voice", scenarioManifestItem.narratorVoice));
			metaNode.AppendChild(savedXmlDoc.CreateSimpleNode("block_robot", blockRobot.ToString()));
			// The player animation block is written only when a flag name exists.
			if (!string.IsNullOrEmpty(animFlagToOverride))
			{
				XmlNode playerNode = savedXmlDoc.CreateElement("player");
				XmlNode animationNode = savedXmlDoc.CreateElement("animation");
				XmlNode overrideNode = savedXmlDoc.CreateElement("boolean_override");
				savedXmlDoc.AddAttribute(overrideNode, "state", animFlagToOverride);
				savedXmlDoc.AddAttribute(overrideNode, "value", animFlagValue.ToString());
				animationNode.AppendChild(overrideNode);
				playerNode.AppendChild(animationNode);
				metaNode.AppendChild(playerNode);
			}

			//Roles
			XmlNode rolesNode = savedXmlDoc.CreateElement("roles");

			foreach (KeyValuePair<Role.roles, DifficultyLevel.difficulty> role in roles)
			{
				XmlNode roleNode = savedXmlDoc.CreateElement("role");
				// Difficulty is saved as its integer value, and the role name is converted back to
				// its string form.
				savedXmlDoc.AddAttribute(roleNode, "difficulty", ((int)role.Value).ToString());
				savedXmlDoc.AddAttribute(roleNode, "name", Role.ToString(Role.EnumToIndex((int)role.Key)));
				rolesNode.AppendChild(roleNode);
			}

			metaNode.AppendChild(rolesNode);

			//Interactions
			XmlNode actionsNode = savedXmlDoc.CreateElement("actions");
			scenarioNode.AppendChild(actionsNode);
			foreach (KeyValuePair<string, InteractResponse> actionEvent in interactResponses)
			{
				actionsNode.AppendChild(actionEvent.Value.ToXml(savedXmlDoc));
			}

			//NPCs ("Conversationalists")
			XmlNode npcsNode = savedXmlDoc.CreateElement("NPCs");
			// Saves the live NPCs, not the XML they came from. Any NPC whose ToXml returns null is
			// left out.
			foreach (KeyValuePair<string, Conversationalist> npc in Conversationalist.allConversationalists)
			{
				XmlNode npcNode = npc.Value.ToXml(savedXmlDoc);
				if (npcNode != null)
				{
					npcsNode.AppendChild(npcNode);
				}
			}
			scenarioNode.AppendChild(npcsNode);


			savedXmlDoc.Save(xmlFilename);
		}

		/// <summary>
		/// Validates the name as a filename, renames the directory through UpdateFilenames and
		/// saves. If the renamed directory already exists, the old name is restored and nothing is
		/// saved.
		/// </summary>
		public void SetScenarioName(string s)
		{
			if (FormValidation.ValidateAsFilename(s))
			{
				string temp = scenarioManifestItem.scenarioName;
				scenarioManifestItem.scenarioName = s;
				if (!UpdateFilenames())
				{
					Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/File Already Exists"), "Error");
					scenarioManifestItem.scenarioName = temp;
					return;
				}
				Save();
			}
			else
			{
				Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Must only use valid filename characters"), "Error");
			}
		}

		/// <summary>
		/// Sets the region by index and renames the directory. If the name clashes, the old region
		/// is put back. The "region changed" message compares the chosen region with the previous
		/// one.
		/// </summary>
		public virtual void SetRegion(int i)
		{
			string backupOldRegion = scenarioManifestItem.region;
			string newRegion = RegionSettingsMenu.regions[i];
			if (scenarioManifestItem != null)
			{
				scenarioManifestItem.region = newRegion;
				if (!UpdateFilenames())
				{
					Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/File Already Exists"), "Error");
					scenarioManifestItem.region = backupOldRegion;
				}
				Save();
			}

			if (backupOldRegion != newRegion)
			{
				Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Region Has Changed"), "Error");
			}
		}

		/// <summary>
		/// Sets the language by index. A clash restores the old code and returns. When the language
		/// really changed, the user chooses between translating (flag, save, reload) and only
		/// saving. Choosing the same language saves nothing here.
		/// </summary>
		public void SetLanguage(int i)
		{
			string backupOldLanguage = scenarioManifestItem.language;
			string newLanguage = RegionSettingsMenu.allLanguagesCodes[i];
			scenarioManifestItem.language = newLanguage;
			if (!UpdateFilenames())
			{
				Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/File Already Exists"), "Error");
				scenarioManifestItem.language = backupOldLanguage;
				return;
			}
			if (newLanguage != backupOldLanguage)
			{
				Menu.OpenConfirmBox("ConfirmBox/Translate", "ConfirmBox/Would you like to translate",
					"ConfirmBox/Yes Label", "ConfirmBox/No Label",
					() => {
						requiresTranslation = true;
						Save();
						StartLoadingScenario(scenarioManifestItem);
					},
					() => {
						Save();
					});
			}
		}

		/// <summary>
		/// Accepts only codes from the known list. It renames the directory but does not save.
		/// </summary>
		public void SetLanguage(string s)
		{
			string temp = scenarioManifestItem.language;
			if (RegionSettingsMenu.allLanguagesCodes.Contains(s))
			{
				scenarioManifestItem.language = s;
				if (!UpdateFilenames())
				{
					Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/File Already Exists"), "Error");
					scenarioManifestItem.language = temp;
				}
			}
			else
			{
				Debug.LogError("Scenario::SetLanguage::Invalid language code " + s);
			}
		}

		public void SetDescription(string s)
		{
			scenarioManifestItem.desc = s;
		}

		public void SetAuthors(string s)
		{
			scenarioManifestItem.authors = s;
		}

		public void SetScene(int i)
		{
			sceneName = NewScenarioMenu.sceneNames[i];
		}

		/// <summary>
		/// The spawn point name must contain " Spawn Point", or Substring throws. "Counter Spawn
		/// Point" is stored as "Counter".
		/// </summary>
		public void SetPlayerSpawn(int i)
		{
			Debug.Log("spawn point was " + playerSpawn);
			playerSpawn = SpawnManager.allSpawnPoints[i].name.Substring(0,SpawnManager.allSpawnPoints[i].name.IndexOf(" Spawn Point"));
			Debug.Log("spawn point set to " + playerSpawn);
		}

		/// <summary>
		/// Rounds to the nearest integer, so 7.6 becomes 8.
		/// </summary>
		public void SetMaxScore(float i)
		{
			maxScore = Mathf.RoundToInt(i);
		}

		public void SetStartingMusic(int i)
		{
			startingMusic = Globals.musicPlayer.song_ids[i];
		}


		/// <summary>
		/// Directory name of the current scenario (based on scenario name, language, and region) and change directory to match it.
		/// </summary>
		/// <returns>If the new directory already exists, return false.</returns>
		protected bool UpdateFilenames()
		{
			string oldDirectory = fullDirectory;
			string newDirectory = CalculateScenarioDirectoryPath(scenarioManifestItem.local, scenarioManifestItem.scenarioName, scenarioManifestItem.language,
				scenarioManifestItem.region);
			if (oldDirectory != newDirectory)
			{
				if (Directory.Exists(newDirectory))
				{
					return false;
				}
				else
				{
					// Updates the fields before the move so fullDirectory is the destination path.
					UpdateDirectory();
					Directory.Move(oldDirectory, fullDirectory);
				}
			}
			return true;
		}

		/// <summary>
		/// Directory name, full path and XML path are all derived from the manifest, so these
		/// fields stay consistent with one another.
		/// </summary>
		protected void UpdateDirectory()
		{
			directory = CalculateScenarioDirectoryName(scenarioManifestItem.scenarioName, scenarioManifestItem.language, scenarioManifestItem.region);
			fullDirectory = CalculateScenarioDirectoryPath(scenarioManifestItem.local, scenarioManifestItem.scenarioName, scenarioManifestItem.language,
				scenarioManifestItem.region);
			xmlFilename = fullDirectory + "/scenario.xml";
		}

		private static string CalculateScenarioDirectoryName(string scenarioName, string language, string region)
		{
			// "Flu", "en", "UK" gives "Flu_en_UK".
			return scenarioName + "_" + language + "_" + region;
		}
		public static string CalculateScenarioDirectoryPath(bool local, string scenarioName, string language, string region)
		{
			var scenarioDirName = CalculateScenarioDirectoryName(scenarioName, language, region);
			// No separator is inserted here, so the folder strings supply their own.
			return (local ? ScenarioManager.localScenarioFolder : ScenarioManager.scenarioFolder) + scenarioDirName;
		}

		/// <summary>
		/// Create a new scenario manifest item, create a new directory and save a blank scenario in it.
		/// </summary>
		public void CreateNewScenario(string newScenarioName, string newLanguage, string newRegion, string sceneName)
		{
			UnloadScenario();
			ready = true;
			this.sceneName = sceneName;
			upToDate = true;
			SetEditMode(true);
			scenarioManifestItem = new ScenarioManifestItem()
				{
					scenarioName = newScenarioName, 
					language = newLanguage, 
					region = newRegion,
					owner = Globals.sessionManager.username,
					local = false,
					version = 1,
					authors = Globals.sessionManager.username
				};
			roles = new Dictionary<Role.roles, DifficultyLevel.difficulty>();
			roles.Add(Role.roles.Pharmacist, DifficultyLevel.difficulty.Intermediate);
			UpdateDirectory();
			if (MakeLocal())
			{
				// The directory already matches after MakeLocal, so this returns true without
				// moving anything.
				UpdateFilenames();
				Save();
				StartLoadingScenario(scenarioManifestItem);
			}
		}

		/// <summary>
		/// Static entry point for every user-started load. It stops the previous timer, starts a
		/// new session, resets flags and counters, replaces the progress task, records the chosen
		/// version, fades out and calls LoadScenario on Globals.scenario.
		/// </summary>
		public static void StartLoadingScenario(ScenarioManifestItem scenarioData)
		{
			ScoreCardMenu.loadScenarioID = 0;
			if (scenarioTimeManager != null)
			{
				Globals.scenario.StopCoroutine(scenarioTimeManager);
			}

			// Start new session
			if (Globals.sessionManager != null && !String.IsNullOrEmpty(Globals.sessionManager.username))
			{
				Globals.sessionManager.StartSession(Globals.sessionManager.username);
			}

			ScoreCardMenu.hasPlayedMusic = false;
			Menu.closeAllMenus();
			Globals.scenario.requiresTranslation = false;
			downloadAttempts = 0;

			// Completing the old task removes its progress bar before the new one is added.
			if (loadScenarioTask != null) // cancel loading the previous scenario
			{
				ProgressBarHUD.CompleteTask(loadScenarioTask);
			}
			// OnScenarioDownloaded writes this into the downloaded XML.
			Globals.scenario.versionSelected = scenarioData.version;
			ProgressBarHUD.ResetCount();
			loadScenarioTask = ProgressBarHUD.AddTask("Load Scenario", scenarioData.fileName);

			Globals.fader.StartFader(true, 4f);
			

			Globals.scenario.LoadScenario(scenarioData);
		}

		/// <summary>
		/// Looks in the local folder for a copy named with the current name, language and region. A
		/// temporary Scenario component on the same GameObject reads that copy's metadata. If
		/// CheckVersion reports it current, a local manifest clone is returned; otherwise null. The
		/// temporary component is destroyed in both cases.
		/// </summary>
		protected ScenarioManifestItem CheckExistingTranslation()
		{

			string translatedScenarioName = scenarioManifestItem.scenarioName + "_" + scenarioManifestItem.language + "_" + scenarioManifestItem.region;
			string translatedFilePath = ScenarioManager.localScenarioFolder + translatedScenarioName;
			if (Directory.Exists(translatedFilePath))
			{
				// check newest version of translatedScenario
				Scenario translatedScenario = gameObject.AddComponent<Scenario>();
				// isLoading is false here, so reading this metadata never requests a translation.
				translatedScenario.LoadMetadata(translatedFilePath, translatedFilePath + "/scenario.xml");
				if (!ScenarioManager.CheckVersion(translatedScenarioName, translatedScenario.scenarioManifestItem.version))
				{
					Debug.Log("Scenario::CheckExistingTranslation::Locally translated version " + translatedScenarioName +
					          " exists and is up to date.");
					ScenarioManifestItem localScenarioManifestItem = new ScenarioManifestItem();
					localScenarioManifestItem.CloneFrom(translatedScenario.scenarioManifestItem);
					localScenarioManifestItem.local = true;
					Destroy(translatedScenario);
					return localScenarioManifestItem;
				}
				else
				{
					Debug.Log("Scenario::CheckExistingTranslation::Locally translated version " + translatedScenarioName +
					          " exists, but is out of date.");
				}
				Destroy(translatedScenario);
			}
			else
			{
				Debug.Log("Scenario::CheckExistingTranslation::No locally translated version " + translatedScenarioName + " existed.");
			}
			return null;
		}

		/// <summary>
		/// Called once the NPC wait ends. It completes the load task, runs spawn actions for NPCs
		/// that spawn at load, fades in, fires "scenario.loaded" after a delay and starts the
		/// elapsed-time display.
		/// </summary>
		public void OnLoadComplete()
		{
			ProgressBarHUD.CompleteTask(loadScenarioTask);
			// Make scoring work on people awake at scenario start.
			foreach (var conPair in Conversationalist.allConversationalists)
			{
				if (conPair.Value.spawnOnLoad)
				{
					conPair.Value.DoSpawnActions();
				}
			}

			Globals.fader.StartFader(false, 3);
			StartCoroutine(DelayedScenarioLoadedEvent());

			// Static timestamps. DelayedEndScenario sets endTime.
			startTime = Time.time;
			scenarioTimeManager = StartCoroutine(Globals.scenarioManager.DisplayTimeElapsed());

			if (editMode)
			{
				// With exactly one actor, edit mode adds a police-officer actor whose first
				// destination moves at speed 2. That raises the count to 2, which the next check
				// still allows.
				if (Conversationalist.allConversationalists.Count == 1)
				{
					var officerBob = EditScenarioMenu.CreateNewActor("police-officer", "Officer Bob","police_officer","default.police", "normal", false);
					if (officerBob != null)
					{
						officerBob.destinations[0].speed = 2;
					}
					else
					{
						Debug.LogError("Scenario.OnLoadComplete::Couldn't find the police-officer I just added?");
					}
				}

				// With two or fewer actors and no "patient1", edit mode offers to create one and
				// then opens the Actors tab of the edit menu.
				if (Conversationalist.allConversationalists.Count <= 2 && !Conversationalist.allConversationalists.ContainsKey("patient1"))
				{
					Menu.OpenConfirmBox("ConfirmBox/Create Actor Title", "ConfirmBox/No Actors Message",
					                    "ConfirmBox/Yes Label", "ConfirmBox/No Label",
					                    () =>
					                    {
						                    EditScenarioMenu.CreateNewActor("patient1","Actor","middle_aged_man", "default","default", true);
						                    EditScenarioMenu editMenu =
							                    Globals.MenuGameObject.GetComponent<EditScenarioMenu>();
						                    editMenu.open(true);
						                    editMenu.SetSelectedTab("Actors");
					                    }, () =>
					                    {
						                    //do nothing
					                    });
				}
			}
		}

		/// <summary>
		/// Fire the special event that says the scenario has loaded and is now ready to play.
		/// </summary>
		private IEnumerator DelayedScenarioLoadedEvent()
		{
			// Waits two physics steps so components set up in the same frame receive the event.
			yield return new WaitForFixedUpdate();
			yield return new WaitForFixedUpdate();
			NotifyEvents("scenario.loaded");
		}

		/// <summary>
		/// Also shows or hides the edit sidebar, so Globals.MenuGameObject must carry an
		/// EditScenarioMenu.
		/// </summary>
		public static void SetEditMode(bool flag)
		{
			editMode = flag;
			Globals.MenuGameObject.GetComponent<EditScenarioMenu>().editModeSideBar.SetActive(editMode);
		}

		///<summary>
		/// Do any last minute cleanup needed to move to another scenario in the same continuous session.
		/// </summary>
		public virtual void BeforeSceneChange()
		{
			
		}

		/// <summary>
		/// Stored as an int and saved with "f0" formatting.
		/// </summary>
		public void SetDifficulty(int i)
		{
			scenarioManifestItem.difficulty = i;
		}

		public void SetRole(int i)
		{
			scenarioManifestItem.role = i;
		}
		/// <summary>
		/// Static so StartLoadingScenario can stop the timer started by the previous
		/// OnLoadComplete.
		/// </summary>
		public static Coroutine scenarioTimeManager;
		public static float startTime;
		public static float endTime;
	}
}
