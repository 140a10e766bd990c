using UnityEngine;
using System.Collections.Generic;
using EvleNor;
using System.Collections;
using I2.Loc;
using System;
using System.Xml;

namespace SydaNex
{
	/// <summary>
	/// Pharmacy variant of the scenario that resets pharmacy-wide static lists on load and places
	/// telephone callers on the scene's phone instead of a spawn point.
	/// </summary>
	public class PharmacyScenario : Scenario
	{
		public static List<Prescription> allPrescriptions = new List<Prescription>();
					
		public override void LoadSpecific()
		{
			// Static list outlives scenarios, so it is emptied before the base load refills it.
			allPrescriptions.Clear();

			base.LoadSpecific();

			// Region is defaulted after the base load because the product database and date
			// formats both key off it.
			if (string.IsNullOrEmpty(scenarioManifestItem.region))
			{
				scenarioManifestItem.region = "au";
			}
			if (PharmacyGlobals.productDatabaseManager) // this check stops the database from instantiating erroneously 
			{
				PharmacyGlobals.productDatabaseManager.Initialize(scenarioManifestItem.region); 
			}

			DispensingComputerMenu dispensingComputerMenu = EvleNor.Globals.MenuGameObject.GetComponent <DispensingComputerMenu>();
			if (dispensingComputerMenu != null) 
			{
				dispensingComputerMenu.Reset();
			}
		}

		public override LinkedList<GameObject> LoadNPCs(string xPath, string npcClass = null)
		{
			// Cleared before the base spawns NPCs, otherwise patients from an earlier scenario
			// would still be evaluated at scenario end.
			PharmacyPatientNPC.allPharmacyPatients.Clear();
			return base.LoadNPCs(xPath, npcClass);
		}

		public override GameObject SpawnNPC(string xPath)
		{
			XmlNode xmlNode = xmlDoc.SelectSingleNode(xPath);

			// Populate the scenario scriptable object from the xml data.
			string npcID = EvleNor.Helpers.XmlHelper.CheckAndSetString(xmlNode, "@id");
			string objectName = EvleNor.Helpers.XmlHelper.CheckAndSetString(xmlNode, "@name");
			string npcClass = EvleNor.Helpers.XmlHelper.CheckAndSetString(xmlNode, "@class");
			string savedAvatar = EvleNor.Helpers.XmlHelper.CheckAndSetString(xmlNode, "@avatar");
			string clothes = EvleNor.Helpers.XmlHelper.CheckAndSetString(xmlNode, "@clothes", true);
			bool spawnOnLoad = EvleNor.Helpers.XmlHelper.CheckAndSetBool(xmlNode, "spawn/@atLoad", true, true);
			string spawnPoint = EvleNor.Helpers.XmlHelper.CheckAndSetString(xmlNode, "spawn");
			
			/*This spawns all prescriber NPCs and attatches the conversationalist
			 * Creates or finds a singleton prescriber NPC from the scene and calls the class Conversationalist, 
			 * names the npcID and makes it true/ loads all the xml information. */ 			
			if (npcID == "telephone-prescriber") 
			{
				npcClass = "telephone-prescriber";
			}

			// Any of these markers routes the NPC to the phone; no avatar prefab is spawned for
			// it.
			if (spawnPoint == "telephone" || savedAvatar == "telephone" || npcClass == "telephone" || npcClass == "telephone-prescriber")
			{
				InteractivePhone interactivePhone = UnityEngine.Object.FindObjectOfType<InteractivePhone>();
				if (interactivePhone != null)
				{		
					Conversationalist conversationalist;
					if (npcClass == "telephone-prescriber")
					{
						// Prescribers get a full patient component so they can be handled like
						// patients; its Walker is removed because a phone does not move.
						conversationalist = interactivePhone.npcHolder.AddComponent<PharmacyPatientNPC>(); 
						// Add the phone as a conversationalist
						conversationalist.disembodied = true;
						conversationalist.GetComponent<PharmacyPatientNPC>().head = interactivePhone.npcHolder.transform;
						UnityEngine.Object.Destroy(conversationalist.GetComponent<Walker>());  // this is a walker subset
					}
					else
					{
						conversationalist = interactivePhone.npcHolder.AddComponent<Conversationalist>();  // Add the phone as a conversationalist
						conversationalist.disembodied = true;
						UnityEngine.Object.Destroy(conversationalist.GetComponent<Walker>());  // this is a walker subset
					}
					
					if (conversationalist != null)
					{
						conversationalist.objectName = objectName; 
						conversationalist.npcID = npcID;
						conversationalist.directory = directory;
						conversationalist.xPath = xPath; // Store the xpath so that NPCs can sync up themselves from different scenes.
						conversationalist.spawnOnLoad = spawnOnLoad;
						conversationalist.classType = npcClass;
						conversationalist.spawnPoint = spawnPoint;
						conversationalist.canBeAdministeredTo = false; // Be very safe about administering drugs to the telephone ;)
						conversationalist.disembodied = true;
						
						UnityEngine.Debug.Log("Scenario::SpawnNPC:: Conversationalist SyncVar values set for " + npcID + " @ " + spawnPoint);
						conversationalist.avatar = savedAvatar;
												
						//Populates Telephone list with NPCs
						InteractivePhone.AddNPC(conversationalist); 
					}
					else
					{
						UnityEngine.Debug.Log("Scenario::SpawnNPC::Telephone object had no Conversationalist with which to load data.");
					}
					// Every telephone NPC shares the phone's one npcHolder object as its
					// GameObject.
					return interactivePhone.npcHolder;
				}
				else
				{
					UnityEngine.Debug.LogError("Scenario::SpawnNPC:: Could not find InteractivePhone object in scene.");
				}
				return null;
			}
			
			// Get the prefab with the specified avatar from the spawnManager
			GameObject s = Globals.spawnManager.GetNPC(savedAvatar);
			// Stays null when the avatar prefab or spawn point is missing; the error below fires
			// only when the prefab was found.
			GameObject npc = null;
						
			// Spawn an instance of that prefab at the spawn point.
			if(s!=null)
			{
				SpawnPoint sp = Globals.spawnManager.GetSpawnPoint(spawnPoint);
				
				if(sp != null)
				if(s!=null)
					npc = sp.Spawn(s, false) as GameObject;
				
				// Attatch InteractiveNPC script with the correct xpath etc.
				if (npc != null) 
				{	
					InteractiveNPC interactiveNPC;
					// An existing component on the prefab is reused so a second one is never
					// added.
					if(npcClass == "pharmacy-patient")
					{						
						if(npc.GetComponent<PharmacyPatientNPC>() != null)
							interactiveNPC = npc.GetComponent<PharmacyPatientNPC>();
						else
							interactiveNPC = npc.AddComponent<PharmacyPatientNPC>(); 
					}
					else if(npcClass == "hospital-patient")
					{						
						if(npc.GetComponent<HospitalPatientNPC>() != null)
							interactiveNPC = npc.GetComponent<HospitalPatientNPC>();
						else
							interactiveNPC = npc.AddComponent<HospitalPatientNPC>(); 
					}
					else
					{
						if(npc.GetComponent<InteractiveNPC>() != null)
							interactiveNPC = npc.GetComponent<InteractiveNPC>();
						else
							interactiveNPC = npc.AddComponent<InteractiveNPC>(); 
					}

					if (interactiveNPC != null)
					{
						interactiveNPC.npcID = npcID;
						if (string.IsNullOrEmpty(objectName))
						{
							// An empty name is replaced so later lookups and messages always have
							// text.
							objectName = "no_name";
						}
						interactiveNPC.objectName = objectName;
						interactiveNPC.directory = directory;
						interactiveNPC.xPath = xPath; // Store the xpath so that NPCs can sync up themselves from different scenes.
						interactiveNPC.spawnOnLoad = spawnOnLoad;
						interactiveNPC.classType = npcClass;
						interactiveNPC.avatar = savedAvatar;
						interactiveNPC.spawnPoint = spawnPoint;
						
						interactiveNPC.Awake(); // Run Awake() directly so that NPC data is set up before LoadFromXml(). Call is safe idempotently
					}					
				}
				else
				{
					UnityEngine.Debug.LogError("PharmacyScenario::SpawnNPC::Was unable to spawn npc " + xPath);
					Menu.DisplayErrorMessage (LocalizationManager.GetTranslation ("ErrorMessage/Could not spawn NPC") + objectName, "Error");
				}
			}
			
			return npc;			
		}	
		
		/// <summary>
		/// Region changes also reload the product database for the new region.
		/// </summary>
		public override void SetRegion(int i)
		{
			base.SetRegion(i);
			
			if (PharmacyGlobals.productDatabaseManager) // this check stops the database from instantiating erroneously 
			{
				PharmacyGlobals.productDatabaseManager.Initialize(scenarioManifestItem.region); 
			}
		}
		
		/// <summary>
		/// Patients are scored before the delay so results exist when the base end runs; nothing
		/// happens if the scenario already ended.
		/// </summary>
		public override IEnumerator DelayedEndScenario(float delay)
		{
			if(!scenarioEnded)
			{
				foreach(PharmacyPatientNPC pharmPatient in PharmacyPatientNPC.allPharmacyPatients)
				{					
					pharmPatient.EvaluateProvidedProducts();
				}
				yield return new WaitForSeconds(delay);
				StartCoroutine(base.DelayedEndScenario(0f));
			}
		}

		public override void NotifyEvents(string id)
		{
			// Ids are lower-cased so event matching is case-insensitive.
			id = id.ToLower();

			// Dependencies are told of an event only the first time it fires; later repeats still
			// pick responses.
			if(!usedEvents.ContainsKey(id))
			{
				usedEvents.Add(id, 0);
				foreach(Expression dependency in Globals.scenario.allDependencies)
				{
					dependency.EventFired(id);
				}
				UnityEngine.Debug.Log("Event fired: " + id);
			}

			if(interactResponses.ContainsKey(id))
			{
				EvleNor.Response r = interactResponses[id].SelectResponse();
				if(r != null)
				{
					UnityEngine.Debug.Log("Response:" + id+"."+r.id);
					// The chosen response is itself fired as "id.responseId", so dependencies can
					// react to which response was picked.
					NotifyEvents (id+"."+r.id);

					// Turns "player.x" into "x" to name the subject the response acts on.
					string subjectID = id.Replace('.',' ');
					subjectID = subjectID.Replace("player ", "");
					r.Fire(subjectID);
				}
			}

			if(DialogMenuPopulator.instance != null)
				DialogMenuPopulator.instance.SetupDialogOptions();
		}
			
		public override void BeforeSceneChange ()
		{			
			// Product data is unloaded before the base scene-change work runs.
			PharmacyGlobals.productDatabase.Unload ();
			base.BeforeSceneChange();
		}
	}
}
