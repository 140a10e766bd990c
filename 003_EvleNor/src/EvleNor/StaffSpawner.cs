using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System.Linq;

namespace EvleNor
{
    public class StaffSpawner : PedestrianSpawner
    {
        public string[] availableAvatarNames;

        /// <summary>
        /// Shared by all StaffSpawner instances and checked against "(Clone)" names to avoid
        /// spawning duplicates.
        /// </summary>
        public static List<GameObject> spawned = new List<GameObject>();

        protected List<GameObject> availableAvatars = new List<GameObject>();

        public Transform[] waypoints;
        public Transform[] despawnWaypoints;

        private void Start()
        {
            foreach (GameObject a in Globals.spawnManager.availableNPCs)
            {
                // The match is case-sensitive, so names ending in "(Clone)" keep that suffix after
                // this replacement.
                string strippedName = a.name.Replace("(clone)", "");
                
                // Using Contains below, because sometimes avatar.name has strange characters in it
                if (availableAvatarNames.Contains(strippedName))
                {
                    availableAvatars.Add(a);
                }
            }
        }

        protected override IEnumerator RollForSpawn()
        {
            while (spawningEnabled)
            {
                yield return new WaitForSeconds(rollFrequency);
                // Each roll happens only while below the graphics setting's NPC cap, and then with
                // probability spawnChance.
                if (SPAWNED_PEDESTRIANS < GraphicsSettingsMenu.maxNonCriticalNPCs && Random.value <= spawnChance)
                {
                    GameObject selectedAvatar = SelectUnusedAvatar();
                    if (selectedAvatar != null && !selectedAvatar.name.Contains("PlayerAvatar"))
                    {
                        spawnedModel = spawnPoint.Spawn(selectedAvatar, false);
                        if (spawnedModel == null)
                        {
                            // A failed spawn skips this roll; the loop tries again after the next
                            // wait.
                            continue; // if we still haven't found a model, stop this spawn try and move onto the next one
                        }

                        NavMeshAgent agent = spawnedModel.GetComponent<NavMeshAgent>();
						agent.enabled = true;

						// hide a smaller NavMeshAgent within the model to get 'good' collision avoidance.
						// an avatar's head is 0.1 diameter
						agent.radius = 0.1f;
						agent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;

						PushScript ps = spawnedModel.GetComponent<PushScript>();
						if (ps == null)
						{
							ps = spawnedModel.AddComponent<PushScript>();
						}
						ps.pushPower = Random.Range(10.0f, 30.0f);

                        BackgroundStaffer staffer = spawnedModel.AddComponent<BackgroundStaffer>();

						Walker w = spawnedModel.GetComponent<Walker>();
						if (w == null)
						{
							w = spawnedModel.AddComponent<Walker>();
						}
						w.enabled = true;


                        staffer.SetDestinationQueue(waypoints, despawnWaypoints);

                        staffer.StartBehaviour();
                    }
                }
            }
        }

        protected GameObject SelectUnusedAvatar()
        {
            bool alreadySpawned = true;
            int attempts = 0;
            // Returns null when the list is empty, because the loop below never runs.
            int index = Random.Range(0, availableAvatars.Count);
            GameObject selection = null;
            // sometimes there are already a whole bunch of NPCs so always finish out the loop
            while (alreadySpawned && attempts < 4 && availableAvatars.Count > 0)
            {
                alreadySpawned = false;
                index = Random.Range(0, availableAvatars.Count);
                selection = availableAvatars[index];
				// Check for the selected avatar in the spawned array
				foreach (GameObject go in spawned)
				{
					if (go != null && go.name == selection.name + "(Clone)")
					{
						alreadySpawned = true;
						break;
					}
				}

				// Check for the selected avatar in the conversationalist array
				foreach (KeyValuePair<string, Conversationalist> entry in Conversationalist.allConversationalists)
				{
					// Avatars already used by a conversationalist are excluded so the same
					// character is not shown twice.
					if (entry.Value.avatar == selection.name)
					{
						alreadySpawned = true;
						break;
					}
				}

                attempts++;
            }

            // if there is a pile up and we really failed to spawn someone just return 
            return alreadySpawned ? null : selection;
        }
    }
}
