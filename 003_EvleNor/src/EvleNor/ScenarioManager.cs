using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine.Networking;
using EvleNor.Helpers;

namespace EvleNor
{
	/// <summary>
	/// Keeps the shared scenario list: the server manifest is cached on disk, merged with user-made
	/// scenarios from the local folder, and shown in the load menu.
	/// </summary>
	public class ScenarioManager : MonoBehaviour
	{
		public delegate void OnManifestLoaded();

        /// <summary>
        /// Use this to set a callback after scenario is downloaded.
        /// </summary>
        public static OnManifestLoaded onManifestLoadedCallback;

		/// <summary>
		/// The path to the local scenario manifest file.
		/// </summary>
		protected string localFilename = "";
		/// <summary>
		/// Static and shared by every instance. LoadScenarioManifest clears and refills it, so
		/// references to items from an earlier load are left stale.
		/// </summary>
		public static List<ScenarioManifestItem> allScenarios	= new List<ScenarioManifestItem>();
        public static List<string> GetScenarioRegions;
        public static string scenarioFolder;
        public static string localScenarioFolder;
        public static bool downloadedManifest = false;

        public Text timeElapsed;

		protected virtual void Awake()
		{
			// Both folder paths end in a slash, so file and folder names are appended straight
			// onto them.
			scenarioFolder = Application.persistentDataPath + "/EvleNor/" + "Scenarios/";
            localScenarioFolder = Application.persistentDataPath + "/EvleNor/" + "LocalScenarios/";
            localFilename = scenarioFolder + "scenario_manifest.xml"; // setting Scenario Manifest Path

            if( timeElapsed == null ){
                Debug.LogError("ScenarioManager::Awake::timeElapsed text field has not been set!");
            }
        }

		/// <summary>
		/// Download the latest scenario data from the webserver. Overwrites the local manifest file.
		/// </summary>
		public void GetManifest(bool forced = false)
		{
            if (!Directory.Exists(localScenarioFolder)) {
                Directory.CreateDirectory(localScenarioFolder);
            }
            // LoadScenarioManifest runs as the callback only when a manifest file is on disk. It
            // runs after a fresh download, or when a cached file is used.
            StartCoroutine(DownloadManifest(LoadScenarioManifest, forced));
		}

		/// <summary>
		/// Read the local manifest file and populate the list of available scenarios.
		/// Call GetManifest first to sync with the webserver.
		/// </summary>
		public virtual void LoadScenarioManifest()
		{
		    // Set before the try block, so it stays true even when parsing below throws.
		    downloadedManifest = true;
			try
			{
				// Online items go in first, then local ones. Nothing removes duplicates between
				// the two sources.
				allScenarios.Clear();

				// get online scenarios from manifest
				allScenarios.AddRange( FindOnlineScenarios() );

				// get local scenarios
				List<ScenarioManifestItem> local = FindLocalScenarios();

				foreach( ScenarioManifestItem l in local )
				{
					allScenarios.Add(l);
				}

				// The menu filter is reapplied only after both sources have been added.
				Globals.MenuGameObject.GetComponent<LoadScenarioMenu>().Filter();

                // A value of -1 means no deep link is pending. It is reset after one attempt,
                // whether or not the scenario was found.
                if(DeepLinkController.deepLinkedScenarioID != -1) {
				    print("ScenarioManager::Scenario manifest loaded and deep link pending. Loading " + DeepLinkController.deepLinkedScenarioID);
                    // sims_id is kept as a string, so the integer deep link ID is compared through
                    // its ToString form.
                    ScenarioManifestItem result = allScenarios.Find(x => x.sims_id == DeepLinkController.deepLinkedScenarioID.ToString());
                    if(result != null) {
                        Scenario.StartLoadingScenario(result);
                    }
                    else {
                        Menu.DisplayErrorMessage(I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Unknown Simulation"), "ErrorMessage/Error", true);
                    }
                    DeepLinkController.deepLinkedScenarioID = -1;
                }
            }
			catch (FileNotFoundException)
			{
				Debug.Log(
                    "Scenario::LoadScenarioManifest:: Could not load " + localFilename);
			}
			catch (XmlException ex)
			{
				Debug.Log(
					"Scenario::LoadScenarioManifest:: Invalid XML in " + localFilename);
				Debug.LogException(ex);
			}
			catch (Exception ex)
			{
				Debug.Log("ScenarioManager::LoadScenarioManifest:: Generic exception!");
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// When requiresModerated is set, only entries with a non-empty latest_moderated_simv_id
		/// are returned.
		/// </summary>
		public List<ScenarioManifestItem> FindOnlineScenarios(bool requiresModerated = false)
		{
			XmlHelper scenarioManifest = new XmlHelper();
			List<ScenarioManifestItem> combinedScenarios = new List <ScenarioManifestItem>();

			scenarioManifest.Load(localFilename);

			foreach (XmlNode node in scenarioManifest.SelectNodes("/scenarios/scenario")){
				string name = XmlHelper.CheckAndSetString( node, "@name" );
				// The inner text of the scenario node is used as the description.
				string desc = node.InnerText;
				float version = XmlHelper.CheckAndSetFloat(node, "@version");
				string language	= XmlHelper.CheckAndSetString( node, "@language" );
				string region	= XmlHelper.CheckAndSetString( node, "@region" );
                string rating 	= XmlHelper.CheckAndSetString( node, "@rating" );
                string ratingCount = XmlHelper.CheckAndSetString( node, "@ratingCount" );
				string owner	= XmlHelper.CheckAndSetString( node, "@owner", true );
				string authors  = XmlHelper.CheckAndSetString( node, "@authors");
                string latest_simv_id = XmlHelper.CheckAndSetString( node, "@latest_simv_id");
                string sims_id  = XmlHelper.CheckAndSetString( node, "@sims_id");
                string latest_moderated_simv_id = XmlHelper.CheckAndSetString( node, "@latest_moderated_simv_id");
                string canPlay  = XmlHelper.CheckAndSetString( node, "@canPlay");
                // canEdit is true only for the exact string "1". Any other value, or a missing
                // attribute, gives false.
                bool canEdit    = XmlHelper.CheckAndSetString( node, "@canEdit", true) == "1";
                int difficulty = XmlHelper.CheckAndSetInt(node, "@difficulty", true);
                int role = XmlHelper.CheckAndSetInt(node, "@role", true);
                float timeLimit = XmlHelper.CheckAndSetFloat(node, "@timeLimit", true);
                bool enforceHandHygiene = XmlHelper.CheckAndSetBool(node, "@enforce_hand_hygiene", true, true);
                bool dispensingRobotEnabled = XmlHelper.CheckAndSetBool(node, "@dispensing_robot_enabled", true, true);
                bool busyness = XmlHelper.CheckAndSetBool(node, "@busyness", true, true);
				string narratorVoice = XmlHelper.CheckAndSetString(node, "@narrator_voice", true);

                if((!requiresModerated || latest_moderated_simv_id != "")) {

				    ScenarioManifestItem newItem = new ScenarioManifestItem();
				    // The argument order differs from the local names: region comes before
				    // language, and narratorVoice comes before busyness.
				    newItem.SetParameters(name, desc, version, region, language, rating, ratingCount, owner, authors, latest_simv_id, canPlay, canEdit, false, latest_moderated_simv_id, sims_id, difficulty, role, timeLimit, enforceHandHygiene, dispensingRobotEnabled, narratorVoice, busyness);
				    combinedScenarios.Add(newItem); // add /scenario with each parameter into list
                }
			}

			return combinedScenarios;
		}

		// Get all local (user-created) scenarios that have a scenario.xml file and are shown in the outer folders,
		// then update the manifest item to add it to the Load Menu dynamically
		public List<ScenarioManifestItem> FindLocalScenarios()
		{
		    // Every subfolder is read as a scenario. Folders without a parsed name are skipped.
		    List<ScenarioManifestItem> combinedLocalScenarios = new List<ScenarioManifestItem>();

		    String[] directories = System.IO.Directory.GetDirectories(localScenarioFolder);

			foreach (String dir in directories)
			{
				// This adds a Scenario component to this GameObject only to read metadata. It is
				// destroyed below whether or not the item is kept.
				Scenario scen = this.GetScenarioMetadataFromDirectory(dir);

                if (scen.scenarioManifestItem.scenarioName != null) { // if the scenario's parsed name is not empty, it means it exists in its folder
					// Local items are always playable and editable, and CheckVersion never compares them
					// against the server.
					scen.scenarioManifestItem.local = true;
					scen.scenarioManifestItem.canPlay = true;
					scen.scenarioManifestItem.canEdit = true;
				    combinedLocalScenarios.Add(scen.scenarioManifestItem);
				}

				Destroy(scen);
			}

			return combinedLocalScenarios;
		}

		/// <summary>
		/// Check if the given version for directoryName is available on the webserver.
		/// This sets a flag on the scenario manager, so it's only good for when you 
		/// request one specific scenario on app start.
		/// </summary>
		/// <returns>True if an updated version is available online.</returns>
		/// <param name="directoryName">Directory name.</param>
		/// <param name="version">Version.</param>
		public static bool CheckVersion(string directoryName, float version)
		{
			ScenarioManifestItem itemOnline = null;

			// Only the first non-local item whose fileName matches is used, for example
			// "Name_en_au".
			foreach (ScenarioManifestItem item in allScenarios)
			{
				if ( !item.local && item.fileName == directoryName )
				{
					itemOnline = item;
					break;
				}
			}

			// Both a lower and a higher local version count as needing a download. Equal versions,
			// or no match, return false.
			if ( itemOnline != null && version < itemOnline.version )
			{
				Debug.Log("ScenarioManager::CheckVersion:: You have an old version of scenario " + directoryName + ". You have " + version +
					" but latest available is " + itemOnline.version);
				return true;
			}else if( itemOnline != null && version > itemOnline.version ){
				Debug.LogError("ScenarioManager::CheckVersion:: Your version of scenario " + directoryName + "(" + version + ") EXCEEDS the current version on the server (" + itemOnline.version + "). This should never happen! Forcing download.");
				return true;
			}
			return false;
		}

		public IEnumerator DownloadManifest(Action Callback, bool forced = false)
		{
			bool doCallback = true;
			// If the file is missing, this returns a placeholder time. The File.Exists check below
			// covers that case.
			DateTime time = File.GetLastWriteTime (localFilename);

			// A cached manifest written within the last minute is reused unless forced. For
			// example, a file written at 10:00:30 is reused until 10:01:30.
			if (forced || !File.Exists(localFilename) || time.AddMinutes(1) < DateTime.Now) {
                GetManifestRequest manifestRequest = GetManifestRequest.Create(Globals.webserverManager.ApiCallBaseUrl, Globals.webserverManager.simulationID);
				WebserverManager.RunWebRequest(manifestRequest);

				// This polls until the request fills in scenarios. If it never does, the coroutine
				// waits forever.
				while(manifestRequest.scenarios == null)
                {
					yield return new WaitForSeconds(0.1f);
				}

				// Any non-2xx status keeps the cached file. The callback is skipped only when no
				// cached file exists.
				if (manifestRequest.status < 200 || manifestRequest.status >= 300)
                { // If there is an error retrieving the file then stay with current file
					Debug.Log("ScenarioManager::GetManifest Error downloading:  " + manifestRequest.responseMessage);
					Debug.Log("ScenarioManager::GetManifest Falling back on existing file.");
					if (!File.Exists(localFilename))
                    {
						Debug.LogError("ScenarioManager::GetManifest Couldn't fall back on existing file. File doesn't exist! " + localFilename);
						Menu.DisplayErrorMessage(I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Failed to read scenario manifest"), "Error");
						doCallback = false;
					}
				}else{
					// Replace the existing local file with the downloaded one
					if (File.Exists(localFilename)) {
						// The old file is deleted before writing, so an exception in WriteAllText
						// leaves no manifest at all.
						File.Delete (localFilename);
					}

					// The file has downloaded successfully and can be written into local format
					if(localFilename.Contains("/")){
						String path = localFilename.Substring(0, localFilename.LastIndexOf('/'));
						if (!Directory.Exists(path)) {
							Directory.CreateDirectory(path);
						}
					}
					File.WriteAllText(localFilename, manifestRequest.returnedXml);

					doCallback = true;
				}
			}

			if (doCallback)
			{
				Callback();
			}
		}

		/// <summary>
		/// Scenarios in the chosen language index sort first, and the rest sort by language code. A
		/// value of -1 means the current menu language is used.
		/// </summary>
		public static void SortScenariosByLanguage(int language = -1)
		{
			if (language == -1)
			{
				language = RegionSettingsMenu.language;
			}

			allScenarios.Sort(delegate( ScenarioManifestItem a, ScenarioManifestItem b )
			{
				int aIndex	= RegionSettingsMenu.allLanguagesCodes.IndexOf( a.language );
				int bIndex	= RegionSettingsMenu.allLanguagesCodes.IndexOf( b.language );

				// Languages that are not listed both get index -1, so they compare as equal here
				// rather than by code.
				if ( aIndex == bIndex )
				{
					return 0;
				}

				if ( aIndex == language )
				{
					return -1;
				}

				if ( bIndex == language)
				{
					return 1;
				}

				return a.language.CompareTo( b.language );
			});
		}

		/// <summary>
		/// Read the scenario metadata from a directory, doesn't load scenario.
		/// </summary>
		/// <returns>The scenario directory.</returns>
		/// <param name="directory">Directory.</param>
		public Scenario GetScenarioMetadataFromDirectory(string directory)
		{
			// fileNameShort keeps the leading slash, because Substring starts at the slash itself.
			int index = directory.LastIndexOf("/");
			String fileNameShort = directory.Substring(index);
			Scenario scenario = gameObject.AddComponent<Scenario>();

			scenario.LoadMetadata( fileNameShort, directory + "/scenario.xml" );

			return scenario;
		}

		/// <summary>
		/// This updates the countdown once a second. It ends when there is no scenario, the
		/// scenario has ended, or the time limit is 0 (meaning untimed).
		/// </summary>
		public IEnumerator DisplayTimeElapsed()
		{
		    timeElapsed.text = "";
			while (Globals.scenario != null &&  !Globals.scenario.scenarioEnded && Globals.scenario.scenarioManifestItem.timeLimit != 0.0f)
			{
    			if(Globals.scenario.scenarioManifestItem.timeLimit != 0.0f){
				    float elapsed = Time.time - Scenario.startTime;
				    // After the limit passes the span goes negative, and its Minutes and Seconds
				    // are shown negated by the format.
				    TimeSpan timeToDisplay = System.TimeSpan.FromSeconds(Globals.scenario.scenarioManifestItem.timeLimit - elapsed);
                    timeElapsed.text = string.Format("{0:D2}:{1:D2}", timeToDisplay.Minutes, timeToDisplay.Seconds);

					// In edit mode the timer keeps counting but never ends the scenario. Otherwise
					// DelayedEndScenario may be started again on each tick until scenarioEnded is
					// set.
					if (!Scenario.editMode && elapsed > Globals.scenario.scenarioManifestItem.timeLimit) {
						StartCoroutine(Globals.scenario.DelayedEndScenario(0.1f));
					}	
    			}
                yield return new WaitForSeconds(1);
			}
		}
	}

	[Serializable]
	public class ScenarioManifestItem
	{
		[XmlAttribute("name")]
		public string scenarioName;

		public string desc			 	= "";
		public string region		 	= "au";

		/// <summary>
		/// Language of the scenario. Used to sort in scenario list. Only set when the scenario was originally created.
		/// </summary>
		public string originalLanguage	= "";

		/// <summary>
		/// Current language of the scenario.
		/// </summary>
		public string language		 	= "en";

		/// <summary>
		/// Scenario version.
		/// </summary>
		public float version;

		/// <summary>
		/// User rating from the webserver. Pass along to the edit menu, doesn't get modified or used.
		/// </summary>
		public float rating			 	= 3;
		public int ratingCount;
		public string owner			 	= "";
		public string authors		 	= "";
		public string latest_simv_id 	= "";
		public string latest_moderated_simv_id 	= "";
		public string sims_id 		= "";
		public bool canPlay;
		public bool canEdit;
		public bool local;

		public bool enforceHandHygiene	= true;
		public bool dispensingRobotEnabled	= true;
		public bool busyness			= true;

		public int difficulty;
		public int role;
		public float timeLimit;
		public bool isModerated;
		public string narratorVoice 	= "en-AU-Wavenet-B";

		/// <summary>
		/// The name, language and region joined by underscores, used to match server entries
		/// against local folders.
		/// </summary>
		[XmlIgnore]
		public string fileName
		{
			get { return scenarioName + "_" + language + "_" + region; }
		}

		public void CloneFrom(ScenarioManifestItem i)
		{
			scenarioName		    = i.scenarioName;
			desc					= i.desc;
			version	 				= i.version;
			region	 				= i.region;
			language	 			= i.language;
			originalLanguage	 	= i.originalLanguage;
			rating					= i.rating;
			ratingCount 			= i.ratingCount;
			owner					= i.owner;
			authors					= i.authors;
			latest_simv_id			= i.latest_simv_id;
			canPlay					= i.canPlay;
			canEdit					= i.canEdit;
			local					= i.local;
			latest_moderated_simv_id	= i.latest_moderated_simv_id;
            isModerated				= (latest_simv_id == latest_moderated_simv_id);
			difficulty = i.difficulty;
			sims_id					= i.sims_id;
			role	= i.role;
			timeLimit = i.timeLimit;
			enforceHandHygiene	= i.enforceHandHygiene;
			dispensingRobotEnabled	= i.dispensingRobotEnabled;
			busyness = i.busyness;
			narratorVoice			= i.narratorVoice;
		}

		public void SetParameters(string scenarioName, string desc, float version, string region, string language, string rating, 
        			string ratingCount, string owner, string authors, string simv_id, string canPlay, bool canEdit, bool local, string latest_moderated_simv_id, string sims_id, int diff, int role, float timeLimit, bool enforceHandHygiene, bool dispensingRobotEnabled, string narratorVoice, bool busyness
			) 
		{
			this.scenarioName		    = scenarioName;
			this.desc					= desc;
			this.version	 			= version;
			this.region	 				= region;
			this.language	 			= language;
			this.originalLanguage	 	= language; // default the same

			float r;
			Single.TryParse(rating, out r);
			int rCount;
			Int32.TryParse(ratingCount, out rCount);
			// With no ratings the rating becomes 3, whatever was parsed. A parse failure gives 0
			// for both values.
			if (rCount <= 0)
			{
				r = 3; // default rating is 3 if rating count is 0
			}
			this.rating					= r;
			this.ratingCount			= rCount;

			this.owner					= owner;
			this.authors				= authors;
			latest_simv_id				= simv_id;
            this.latest_moderated_simv_id    = latest_moderated_simv_id;
			// canPlay is false only for the exact string "0". A missing or empty value counts as
			// playable.
			this.canPlay				= canPlay != "0";
			this.canEdit				= canEdit;
			this.local					= local;
			this.sims_id				= sims_id;
			this.difficulty = diff;
			this.role	= role;
			this.timeLimit = timeLimit;
			this.enforceHandHygiene	= enforceHandHygiene;
			this.dispensingRobotEnabled	= dispensingRobotEnabled;
			this.busyness = busyness;
			this.narratorVoice = narratorVoice;
            this.isModerated = (latest_simv_id == latest_moderated_simv_id);
		}
	}
}
