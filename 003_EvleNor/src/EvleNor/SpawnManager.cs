using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System.Linq;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using EvleNor.Helpers;

namespace EvleNor
{
	/// <summary>
	/// Holds the NPC prefabs, both built-in and loaded through Addressables, along with spawn point
	/// lookups and unloading.
	/// </summary>
	public class SpawnManager : MonoBehaviour
	{
		/// <summary>
		/// All the spawn points found in the scene.
		/// </summary>
		public static SpawnPoint[] allSpawnPoints		= new SpawnPoint[0];

		/// <summary>
		/// The player prefabs that may spawn, e.g. different hair styles.
		/// </summary>
		public GameObject[] playerPrefabs;

		public GameObject[] androidAvailableNPCs;
		public GameObject[] availableNPCs;

		// addressable NPC arrays
		public string[] addressableLabels;
    	public AssetReferenceGameObject[] addressableNPCAssetRefs;

    	public Dictionary<string, AssetReferenceGameObject> addressableNPCs = new Dictionary<string, AssetReferenceGameObject>();

		// Limit parallel downloads to this number so we don't watchdog the client
		protected const int MAX_CONCURRENT_DOWNLOADS = 1;
		/// <summary>
		/// This counter is static, so the download limit applies across all SpawnManager instances.
		/// </summary>
		protected static int downloadingAvatarCount = 0;

		// Limit number of attempts to download an asset
		protected const int MAX_ATTEMPTS = 16;
		/// <summary>
		/// This counter is static and never reset, so all retries for every asset share the limit
		/// of 16.
		/// </summary>
		protected static int attempts = 0;

		public GameObject[] getAvailableNPCs() 
		{
			return availableNPCs;
		}

		void Start()
		{
    		// Labels and asset references are paired by index, so the arrays must be the same
    		// length. Otherwise no NPC is registered.
    		if( addressableLabels.Length != addressableNPCAssetRefs.Length ){
    		    Debug.LogError("SpawnManager::Awake::Trying to bundle addressableLabels and addressableNPCAssetRefs but they're not the same length!");
    		    return;
    		}

			int npcCount = 0;
			foreach(string label in addressableLabels){
			    // A duplicate label throws here and stops registering the labels after it.
			    addressableNPCs.Add( label, addressableNPCAssetRefs[npcCount] );
			    npcCount++;
			}
		}

		protected IEnumerator PreDownload(){
		    var handle = Addressables.DownloadDependenciesAsync("default", false);

		    var loadAvatarTask = ProgressBarHUD.AddTask("Download assets", "", true);

		    while (handle.Status == AsyncOperationStatus.None)
        	{
        	    loadAvatarTask.SetProgress( handle.PercentComplete );
        	    yield return new WaitForSeconds(0.1f);
        	}

        	AsyncOperationStatus status = handle.Status;
        	if (status == AsyncOperationStatus.Failed)
        	{
        	    Debug.LogError("SpawnManager::PreDownload::Failed to pre-download all the addressables data?");
        	}

        	ProgressBarHUD.CompleteTask(loadAvatarTask);
		}

		protected IEnumerator LoadAddressableNPC(AssetReferenceGameObject ar, string key){
		    var loadAvatarTask = ProgressBarHUD.AddTask("Load " + key, key, true, note: I2.Loc.LocalizationManager.GetTranslation("Menus/Loading avatars warning"));

            // This waits for a free slot. With a limit of 1, avatars load one at a time.
            while (downloadingAvatarCount >= MAX_CONCURRENT_DOWNLOADS)
            {
                yield return new WaitForSeconds(0.1f);
            }

		    downloadingAvatarCount += 1;

		    var handle = Addressables.LoadAssetAsync<GameObject>(ar);
		    bool slotReleased = false;

		    while (handle.Status == AsyncOperationStatus.None)
        	{
        	    loadAvatarTask.SetProgress( handle.PercentComplete );

        	    // On an exception the counter is decremented here, and the decrement after the
        	    // loop is skipped.
        	    if( handle.OperationException != null ){
        	        Debug.LogError("Encountered an OperationException while downloading " + key + ".");
        	        Debug.LogError( handle.OperationException.Message );
					ProgressBarHUD.CompleteTask(loadAvatarTask);
					downloadingAvatarCount -= 1;
					slotReleased = true;
        	        break;
        	    }

        	    yield return new WaitForSeconds(0.1f);
        	}

        	AsyncOperationStatus status = handle.Status;
        	if (status == AsyncOperationStatus.Succeeded)
        	{
				ProgressBarHUD.CompleteTask(loadAvatarTask);
        	    // Each success adds the loaded prefab to the array. A later call for the same
        	    // asset adds it again.
        	    List<GameObject> anMd = availableNPCs.ToList();
        	    anMd.Add(handle.Result);
        	    availableNPCs = anMd.ToArray();
        	}

			ProgressBarHUD.CompleteTask(loadAvatarTask);
			if (!slotReleased)
				downloadingAvatarCount -= 1;

            if (handle.Status == AsyncOperationStatus.Failed)
            {
				if (attempts < MAX_ATTEMPTS) {
					Debug.LogError ("SpawnManager::LoadAddressableNPC::Failed to load " + ar.ToString () + " but I'll re-attempt.");
					attempts++;
					// Retries start a new coroutine and queue for a download slot like any other
					// request.
					StartCoroutine(LoadAddressableNPC (ar, key));
				} else {
					Debug.LogError ("SpawnManager::LoadAddressableNPC::Failed to load " + ar.ToString () + " and RAN OUT OF RE-ATTEMPTS!");
				}
            }

		}

		/// <summary>
		/// Save all the spawn points in the scene to local memory.
		/// </summary>
		public void RefreshSpawnPoints()
		{
			// Only active objects are found, so this must be called after a scene's spawn points
			// are enabled.
			allSpawnPoints = GameObject.FindObjectsOfType<SpawnPoint>();
			Debug.Log ("SpawnManager::RefreshSpawnPoints:: Updating spawn point list. Found " + allSpawnPoints.Length);
		}

		/// <summary>
		/// Get the NPC prefab matching the given name.
		/// </summary>
		/// <returns>The npc.</returns>
		/// <param name="name">Name.</param>
		public GameObject GetNPC(string name)
		{
			foreach ( GameObject p in availableNPCs )
			{
				if( p == null )
				{
					continue;
				}

				if ( p.name == name )
				{
					return p;
				}
			}

			Debug.LogError ("SpawnManager::GetNPC:: Couldn't find NPC " + name + " in availableNPCs list, do you need to add it? It may still be downloading.");
			Menu.DisplayErrorMessage(
				I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Could not find NPC")
				+ " " + name +
				". " + SafeLocalize.Localize("ErrorMessage/It may still be downloading"));

			string lowerName = name.ToLowerInvariant();
			// These two names are the fallbacks. If they are also missing, null is returned so the
			// recursion stops.
			if (name == "middle_aged_anglo_woman" || name == "middle_aged_man") {
				return null;
			} else if ((lowerName.Contains("man") || lowerName.Contains("male")) && !(lowerName.Contains("woman") || lowerName.Contains("female"))) {
				return GetNPC ("middle_aged_man");
			} else {
				return GetNPC ("middle_aged_anglo_woman");
			}
		}

		/// <summary>
		/// Get the names of the player prefabs filled into the Spawn Manager. Used for the 
		/// UI to display a list of player prefabs.
		/// </summary>
		/// <returns>The player prefab names.</returns>
		public string[] GetPlayerPrefabsArray()
		{
			string[] names	= new string[playerPrefabs.Length];

			int index		= 0;
			foreach ( GameObject p in playerPrefabs )
			{
				names[index] = p.name;
				index++;
			}

			return names;
		}

		/// <summary>
		/// Get the textures of the player prefabs filled into the Spawn Manager. Textures are pulled from PlayerNetworked (profilePic).
		/// </summary>
		/// <returns>The player prefab Textures.</returns>
		public Texture[] GetPlayerPrefabsArrayTexture()
		{
			Texture[] textures	= new Texture[playerPrefabs.Length];

			int index		= 0;
			foreach ( GameObject p in playerPrefabs )
			{
				textures[index] = p.GetComponent<PlayerNetworked>().profilePic;
				index++;
			}

			return textures;
		}

		/// <summary>
		/// Get the SpawnPoint instance for the given spawn point.
		/// </summary>
		/// <returns>The spawn point.</returns>
		/// <param name="name">Name.</param>
		public SpawnPoint GetSpawnPoint(string name)
		{
			// Spawn objects are found by name, for example "Counter" becomes "Counter Spawn
			// Point".
			string spawnName	= name + " Spawn Point";
			GameObject spawn	= GameObject.Find(spawnName);
			SpawnPoint sp = null;

			if (spawn != null)
			{
				sp				= spawn.GetComponent<SpawnPoint>();
				if (sp != null)
				{
					return sp;
				}else{
					Debug.LogError("SpawnManager::GetSpawnPoint:: Spawn Point '" + spawnName + "' didn't have a SpawnPoint component on it? It should.");
				}
			}

		    Debug.LogError ("SpawnManager::GetSpawnPoint:: Couldn't find Spawn Point '" + spawnName + "'! Has it been added to the scene? Returning default spawn point...!");
			// Falls back to "default" once. If that is also missing, it returns null.
			if (name != "default") {
				return GetSpawnPoint ("default");
			}

		    return null;
		}

		/// <summary>
		/// Destroy all objects spawned at all spawn points.
		/// </summary>
		public void UnloadSpawnedObjects(bool unloadPlayer = true)
		{
		    Debug.Log("SpawnManager::UnloadSpawnedObjects::Called for " + allSpawnPoints.Length + " spawn points");
			foreach ( SpawnPoint sp in allSpawnPoints )
			{
				sp.UnloadAll(unloadPlayer);
			}
		}

		public void UnloadSpawnedPlayers()
		{
		    Debug.Log("SpawnManager::UnloadSpawnedPlayers::Called for " + allSpawnPoints.Length + " spawn points");
			foreach ( SpawnPoint sp in allSpawnPoints )
			{
				sp.UnloadPlayer();
			}
		}
	}
}
