/*
 * SimSceneManager loads a Unity scene by name in a coroutine and then prepares the current
 * scenario inside it. LoadScene starts DoLoad on Globals.sceneManager. If the requested scene is
 * already loaded and active, DoLoad only resets interactive objects. Otherwise it calls
 * BeforeSceneChange, loads asynchronously while reporting progress to a HUD task, waits three
 * end-of-frame yields and refreshes spawn points. Both paths end in OnSceneReady, which registers
 * the narrator, loads NPCs and scenario data, spawns the player and starts the simulation. The
 * static fields are shared by every call, and instance must be set by Awake before OnSceneReady
 * runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvleNor
{
	public class SimSceneManager : MonoBehaviour
	{
        /// <summary>
        /// Stays false until an async load completes, and is cleared again at the start of each new
        /// load.
        /// </summary>
        public static bool sceneIsLoaded = false;
        public static LoadTask loadTask;
        public static SimSceneManager instance;

        public Conversationalist narrator;

        protected static IEnumerator DoLoad(string sceneName)
        {
            if (sceneIsLoaded)
            {
                // Asking for the scene that is already active skips reloading it. Only bed and
                // chair style objects are reset so they can be reused.
                if (SceneManager.GetActiveScene().name == sceneName)
                {
                    // reset state for "interactive" NPCs e.g.beds, chairs, so they can be reused
                    foreach (var kvp in InteractiveObject.interactiveObjectIndex)
                    {
                        foreach (var interactive in kvp.Value)
                        {
                            interactive.ResetState();
                        }
                    }

                    // Waits three frames, the same as after a fresh load.
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();

                    OnSceneReady();
                    yield break;
                }
            }

            sceneIsLoaded = false;
            Globals.scenario.BeforeSceneChange();

            // A scene not in the build shows an error message instead. No HUD task is created, and
            // sceneIsLoaded stays false.
            if (Application.CanStreamedLevelBeLoaded(sceneName))
            {
                loadTask = ProgressBarHUD.AddTask("Load scene", sceneName);

                var asyncLoad = SceneManager.LoadSceneAsync(sceneName);

                while (!asyncLoad.isDone)
                {
                    // The HUD task takes the loader's progress once per frame until the load
                    // reports isDone.
                    loadTask.SetProgress(asyncLoad.progress);
                    yield return null;
                }

                sceneIsLoaded = true;

                // give pharmacy scene a chance to fire off its awake, start, etc. methods
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                // Refreshed before OnSceneReady, because SpawnPlayer looks up spawn points by
                // name.
                Globals.spawnManager.RefreshSpawnPoints();

                OnSceneReady();

                // The task is marked complete only after all scenario setup in OnSceneReady has
                // returned.
                ProgressBarHUD.CompleteTask(loadTask);
            }
            else
            {
                Menu.DisplayErrorMessage("Sorry, the scene " + sceneName + " cannot be loaded at this time. It does not exist in this version.");
            }
        }

        public static void LoadScene(string sceneName)
        {
            Globals.sceneManager.StartCoroutine(DoLoad(sceneName));
        }

        public static void OnSceneReady()
        {
            Debug.Log("SimSceneManager::OnSceneReady called at " + DateTime.Now.ToString());

            LightsManager.instance.OnSceneReady();

            // Indexer assignment replaces "narrator" if it is already registered.
            Conversationalist.allConversationalists["narrator"] = instance.narrator;
            instance.narrator.ready = true;

            Globals.scenario.npcs = Globals.scenario.LoadNPCs("/scenario/NPCs/NPC");
            Globals.scenario.LoadSpecific();

            var errors = EvleNor.Helpers.XmlHelper.errorCount;

            // Spawn player where spawn marker is in the scene
            SpawnPlayer();
            // The spawned pedestrian counter restarts at zero for each ready scene.
            PedestrianSpawner.SPAWNED_PEDESTRIANS = 0;

            if (Globals.playerManager != null)
                Globals.playerManager.role = (Role.roles) Role.IndexToEnum(PlayerProfileSettingsMenu.playerDefaultRole);

            foreach (var staffSpawner in FindObjectsOfType<StaffSpawner>())
            {
                // Staff spawning follows the busyness value of the scenario's manifest entry.
                staffSpawner.SetSpawningEnabled(Globals.scenario.scenarioManifestItem.busyness);
            }

            if (Globals.playerManager != null)
                Globals.playerManager.SimulationStarted();
        }

		private static void SpawnPlayer()
		{
			// location
            SpawnPoint sp = null;
            // A non-empty scenario spawn name wins. Otherwise the spawn point named after the
            // player's default role is used.
            if(Globals.scenario.playerSpawn != null && Globals.scenario.playerSpawn != "")
            {
                sp = Globals.spawnManager.GetSpawnPoint(Globals.scenario.playerSpawn);
            }
            else
            {
                sp = Globals.spawnManager.GetSpawnPoint(Role.ToString(PlayerProfileSettingsMenu.playerDefaultRole));
            }

            // profile
            var prefab = Globals.spawnManager.playerPrefabs[PlayerProfileSettingsMenu.playerAvatar];

            // The avatar prefab is chosen by the profile's avatar index and spawned at the chosen
            // point.
            var avatar = sp.Spawn(prefab);

            if (Globals.playerManager != null)
			{
				Debug.Log("SimNetworkManager::SpawnPlayer Setting playerManager avatar");
                Globals.playerManager.playerName = PlayerProfileSettingsMenu.playerName;
				Globals.playerManager.avatar = avatar;
			}

			// The spawn point's name is recorded in the session log.
			Globals.sessionManager.LogAction("player spawned", sp.name);
		}

        private void Awake()
        {
            // The most recent Awake sets the static instance that OnSceneReady reads for the
            // narrator.
            instance = this;
        }
    }
}
