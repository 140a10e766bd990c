using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;
using I2.Loc;

namespace SydaNex;

/// <summary>
/// Script that downloads manifest file from web server, then from there downloads appropriate product database
/// </summary>
public class ProductDatabaseManager : MonoBehaviour
{
	public static string               folder;
	protected     string               localFilename = "";
	protected     XmlHelper            xmlDoc;
	/// <summary>
	/// Maps each database name to its version from the manifest; it is static, so all instances
	/// share it.
	/// </summary>
	public static Dictionary<string, float> allDatabases = new Dictionary<string, float>();
	public static GameObject databaseGameObject;

	protected static bool downloadedManifest = false;

	protected virtual void Awake()
	{
		folder = Application.persistentDataPath + "/SydaNexulator/ProductDatabase/";
		localFilename = folder + "database_manifest.xml";
	}

	public void FetchManifest()
	{
		GetDatabaseManifestRequest request = PharmacyGlobals.pharmacyWebserverManager.GetDatabaseManifest();
		// LoadDatabaseManifest runs as the download callback, after the file has been written to
		// localFilename.
		StartCoroutine(DownloadHelper.DownloadFileViaSessionedRequest(request, localFilename, LoadDatabaseManifest));
	}

	protected virtual void LoadDatabaseManifest()
	{
		// This is set before parsing, so it is true even when the load below fails.
		downloadedManifest = true;
		XmlHelper manifestDoc = new XmlHelper();
		try
		{
			manifestDoc.Load(localFilename);
			XmlNodeList databaseList = manifestDoc.SelectNodes("/databases/database");
			allDatabases.Clear();
			foreach (XmlNode database in databaseList)
			{
				String filename = XmlHelper.CheckAndSetString(database, "@databaseName", false);
				float  version  = XmlHelper.CheckAndSetFloat(database, "@version", false);
				EvleNor.RegionSettingsMenu.AddRegion(XmlHelper.CheckAndSetString(database, "@region", false));
				// A duplicate databaseName throws ArgumentException, which the catch blocks below
				// do not handle.
				allDatabases.Add(filename, version);
				Debug.Log(
					$"{nameof(ProductDatabaseManager)}::{nameof(LoadDatabaseManifest)}::Added to list of databases: {filename} version {version}");
			}

			Globals.MenuGameObject.GetComponent<PrescriptionMenu>().Repopulate();
		}
		catch (FileNotFoundException exc)
		{
			Debug.Log($"{nameof(ProductDatabase)}::{nameof(LoadDatabaseManifest)}:: Could not load {localFilename}");
			Debug.LogException(exc);
		}
		catch (XmlException exc)
		{
			Debug.Log($"{nameof(ProductDatabase)}::{nameof(LoadDatabaseManifest)}:: Invalid XML in {localFilename}");
			Debug.LogException(exc);
		}
	}

	public void Initialize(string region)
	{
		//check we already loaded a scenario (not from a fresh start)
		//and see if that scenario matches what we're about to load
		if (Globals.scenario != null && Globals.scenario.filename != "")
		{
			if (Globals.scenario.scenarioManifestItem.region != region)
			{
				//if we have a mismatch - warn the player and deload the scenario
				Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Warning incompatible region"), "Error");
				Globals.scenario.UnloadScenario();
			}
		}

		// A reload happens only when the region changes or the current database is empty.
		if (PharmacyGlobals.productDatabase.region != region ||
		    PharmacyGlobals.productDatabase.AllProducts == null ||
		    PharmacyGlobals.productDatabase.AllProducts.Count == 0)
		{
			PharmacyGlobals.productDatabase.region = region;
			//Get rid of the old GameObject if they're doing a switch
			if (databaseGameObject != null)
			{
				Destroy(databaseGameObject);
			}
			//Create a new GameObject that holds the new products
			databaseGameObject = new GameObject("ProductsContainer");
			databaseGameObject.AddComponent<DontDestroyOnLoad>();
			databaseGameObject.transform.SetParent(transform, false);
			//Reset the product counter now that all the old products are wiped
			ProductDatabase.downloadAttempts = 0;
			PharmacyGlobals.productDatabase.LoadDatabase();
		}
	}

	public void Initialize(int regionsIndex)
	{
		// A negative index is not rejected here.
		if (regionsIndex < EvleNor.RegionSettingsMenu.regions.Count)
		{
			Initialize(EvleNor.RegionSettingsMenu.regions[regionsIndex]);
		}
	}
}
