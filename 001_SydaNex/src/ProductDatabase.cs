using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.IO.IsolatedStorage;
using UnityEngine;
using UnityEngine.UI;
using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{
    /// <summary>
    /// Loads one region's product catalogue from XML, re-downloading it when it is missing,
    /// unreadable or older than the server's copy, then fills the shelves and AllProducts.
    /// </summary>
    public class ProductDatabase : MonoBehaviour
    {
        /// <summary>
        /// Static, so the count is shared by every instance and survives reloads. Each download
        /// attempt raises it, and once it passes 3, both LoadDatabase and DownloadDatabase stop
        /// trying.
        /// </summary>
        public static int downloadAttempts = 0;

        public string fullFilename;
        public string region = "";
        public Dictionary<string, TakeableProduct> AllProducts = new Dictionary<string, TakeableProduct> ();
        public InteractiveInventory[] shelves; 
        protected XmlHelper xmlDoc; 
        public bool ready = false;

        /// <summary>
        /// This step will be called by the menu, so that the user may determine the location of the database XML file without having to change .initfiles (which is a file that they really shouldn't be touching!)
        /// </summary>
        public virtual void LoadDatabase()
        {
            // LoadDatabase and OnDatabaseDownloaded call each other, so this cap is what ends the
            // loop when every downloaded copy still fails to load or is still outdated.
            if (downloadAttempts > 3 ) //if there are too many attempts, prevent re-downloading to save users' bandwidth!
            {
                return;
            }
            xmlDoc = new XmlHelper();
            // Clears shelves and products before the file is read, so a failed load leaves nothing
            // stale behind and ready false.
            Unload();//Before we do anything, empty any existing data.
            
            try
            {
                string whichdatabase = region + "-database";
                string fileToLoad = region + "-database.xml";
                fullFilename = ProductDatabaseManager.folder + fileToLoad;

                Debug.Log("ProductDatabase::LoadDatabase:: Loading " + fullFilename);
                xmlDoc.Load(fullFilename);

                XmlNode rootNode = xmlDoc.SelectSingleNode("/product_database");

                // A missing root is only logged, and the code still goes on with a null rootNode
                // for the version read.
                if (rootNode == null) //Sanity check. The most likely reason for a null rootNode is if the /product_database portion of the xpath was incorrect.
                {
                    Debug.LogError("ProductDatabase::LoadDatabase::product_database node was missing from database file. Database file is corrupt?");
                }

                //Let's check for version. If it is earlier than the current version number, then let's see if we can download the more up to date one.
                float databaseVersion = XmlHelper.CheckAndSetFloat(rootNode, "@version");
                // When the server list has no entry for this database, the version stays at
                // negative infinity. Then the local copy counts as current and is loaded.
                float webserverVersion = Mathf.NegativeInfinity;

                if (ProductDatabaseManager.allDatabases.ContainsKey(whichdatabase))
                {
                    ProductDatabaseManager.allDatabases.TryGetValue(whichdatabase, out webserverVersion);
                }

                // Example: local 1.2 and server 1.3 starts a download. Equal versions load the
                // local products.
                if (databaseVersion < webserverVersion)
                {
                    Debug.Log("ProductDatabase::LoadDatabase:: Your " + fileToLoad + " is out of date ("+databaseVersion+" < "+webserverVersion+"). Attempting to get latest version.");
                    StartCoroutine(DownloadDatabase());
                }
                else
                {
                    StartCoroutine(LoadProducts("/product_database/products/product"));
                }

            }
            catch (DirectoryNotFoundException)
            {
                Debug.Log("ProductDatabase::LoadDatabase:: Directory does not exist. Could not load " + fullFilename);
                Debug.Log("ProductDatabase::LoadDatabase:: Attempting to download.");
                StartCoroutine(DownloadDatabase());
            }
            catch (FileNotFoundException)
            {
                Debug.Log("ProductDatabase::LoadDatabase:: Could not load " + fullFilename);
                Debug.Log("ProductDatabase::LoadDatabase:: Attempting to download.");
                StartCoroutine(DownloadDatabase());
            }
            catch (IsolatedStorageException)
            {
                Debug.Log("ProductDatabase::LoadDatabase:: Could not load " + fullFilename); 
                Debug.Log("ProductDatabase::LoadDatabase:: Attempting to download.");
                StartCoroutine(DownloadDatabase());
            }
            catch (XmlException e) //If the Xml was invalid
            {
                Debug.Log("ProductDatabase::LoadDatabase:: Invalid XML in " + fullFilename);
                Debug.Log("ProductDatabase::LoadDatabase:: Attempting to download fresh copy.");
                StartCoroutine(DownloadDatabase());
                // The download is started before the exception is logged, so the retry does not
                // depend on logging.
                Debug.LogException(e);
            }
            catch (Exception e) //If any other exception, just log it.
            {
                Debug.LogError("ProductDatabase::LoadDatabase:: Generic exception");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Downloads a fresh database. 
        /// </summary>
        /// <returns></returns>
        protected IEnumerator DownloadDatabase()
        {
            // Only used in the error message. The request itself comes from GetProductDatabase.
            string databaseURL = Globals.webserverManager.ApiCallBaseUrl + "products/database/" + region;
            
            // The count goes up before the check, so at most three downloads are attempted in
            // total: counts 1, 2 and 3 download, and count 4 gives up.
            downloadAttempts++;
            if (downloadAttempts > 3)
            {
                Debug.LogError("ProductDatabase::LoadDatabase:: Could not download product database " + databaseURL + ".");
                Menu.DisplayErrorMessage("Could not download product database for ["+region+"].", "Error", false);
                // This stops every coroutine on this component, including any product load that is
                // still running.
                StopAllCoroutines();
            }
            else
            {
                GetDatabaseRequest gdr = PharmacyGlobals.pharmacyWebserverManager.GetProductDatabase(region);
                // The file is written to fullFilename, so LoadDatabase must have set that first.
                // OnDatabaseDownloaded then starts the whole load again.
                StartCoroutine(DownloadHelper.DownloadFileViaSessionedRequest(gdr, fullFilename, OnDatabaseDownloaded));
            }

            yield return null;
        }

        protected void OnDatabaseDownloaded()
        { 
            LoadDatabase();
        }

        /// <summary>
        /// This will be called once we have the database file downloaded and in our ProductDatabase folder.
        /// </summary>
        protected virtual IEnumerator LoadProducts(string xPath)
        {
            // Clears again because this coroutine can run again on the same shelves and
            // dictionary.
            Unload(); //Ensures that if this funciton is called twice on the same instance of shelves and AllProducts, no duplicat entries are created.

            XmlNodeList xmlNodes = xmlDoc.SelectNodes(xPath);
            bool loadSuccess = true;

            LoadTask prodTask = ProgressBarHUD.AddTask("Load products", "", true, "", false);
            int prodsLoaded = 0;

            foreach (XmlNode node in xmlNodes)
            {
                // Every product gets a component on the shared database object, even one whose
                // shelf can't be found. Unload only destroys the ones that reached AllProducts.
                TakeableProduct tempTP = ProductDatabaseManager.databaseGameObject.AddComponent<TakeableProduct>();
                tempTP.LoadFromXml(node);

                // The shelf index from the XML must be below shelves.Length. Larger indices are
                // skipped with a log message.
                if (tempTP.shelf < shelves.Length)
                {
                    // An empty shelves slot is filled lazily by finding a scene object named
                    // "Shelf_<index>".
                    if (shelves[tempTP.shelf] == null)
                    {
                        GameObject foundShelf = GameObject.Find("Shelf_" + tempTP.shelf);
                        if (foundShelf == null)
                        {
                            Debug.LogError("ProductDatabase::LoadShelfData:: Couldn't find Shelf_" + tempTP.shelf + " in this scene! Cannot load this shelf.");
                            loadSuccess = false;
                            // A missing shelf marks the whole load as failed, but the remaining
                            // products still load.
                            continue;
                        }
                        shelves[tempTP.shelf] = foundShelf.GetComponent<InteractiveInventory>();
                        if (shelves[tempTP.shelf] == null)
                        {
                            Debug.LogError("ProductDatabase::LoadShelfData:: Couldn't find at InteractiveInventory component on Shelf_" + tempTP.shelf + " in this scene! Cannot load this shelf.");
                            loadSuccess = false;
                            continue;
                        }
                    }
                    if (shelves[tempTP.shelf] != null)
                    { 
                        // A shelf with shouldLoad off gets no products, and its products are not
                        // added to AllProducts either.
                        if (shelves[tempTP.shelf].shouldLoad)
                        {
                            // The product goes onto the shelf before the duplicate check, so a
                            // duplicate id still appears on the shelf but is not in AllProducts.
                            shelves[tempTP.shelf].contents.Add(tempTP);
                            if (!this.AllProducts.ContainsKey(tempTP.id))
                            {
                                AllProducts.Add(tempTP.id, tempTP);
                            }
                            else
                            {
                                Debug.LogError("ProductDatabase::LoadContents:: Attempting to re-load a product with the same ID? " + tempTP.id);
                            }
                        }
                    }
                }
                else
                {
                    Debug.Log("ProductDatabase::LoadShelfData:: Attempting to load a shelf ID that is too high? (" + tempTP.shelf + ")");
                }


                // Progress goes from 0 to 1 over the node count, one product per frame. Example:
                // the 3rd of 12 nodes gives 0.25.
                prodTask.SetProgress((float)(++prodsLoaded) / (float)xmlNodes.Count);
                yield return null;
            }

            //NEW: Manual Physical TPs.
            ManualPhysicalTakeableProduct[] tpManuals = UnityEngine.Object.FindObjectsOfType<ManualPhysicalTakeableProduct>();
            foreach (ManualPhysicalTakeableProduct tpMan in tpManuals)
            {
                tpMan.Setup();
            }
            ProgressBarHUD.CompleteTask(prodTask);
            // ready is set only when the coroutine reaches its end, and it stays false if any
            // shelf was missing.
            this.ready = loadSuccess;
        }

        /// <summary>
        /// Find a product in the database by their ATC code
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TakeableProduct FindById(string id)
        {
            TakeableProduct temp = null;
            AllProducts.TryGetValue(id, out temp);

            if (temp == null)
            {
                Debug.Log("ProductDatabase::FindById:: Could not find product id [" + id + "] in the product database.");
            }
            return temp;
        }

        /// <summary>
        /// This is ugly. I don't like it. It feels bad.
        /// </summary>
        public void Unload()
        {
            foreach (InteractiveInventory i in shelves)
            {
                if (i != null)
                    if (i.contents != null)
                        i.contents.Clear();
            }
            foreach (KeyValuePair<string, TakeableProduct> tkp in AllProducts)
            {
                MonoBehaviour.Destroy(tkp.Value);
            }
            AllProducts.Clear();
            ready = false;
        }
    }
}
