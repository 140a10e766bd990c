/*
 * Keeps one child canvas per region under canvasParentTransform and shows only the one for the
 * current region, passing its MenuPopulator on through populator. Awake takes the region from
 * RegionSettingsMenu when none is set. Start builds the region map if it is empty and registers
 * the menu in a global table keyed by its heading text. open and UpdateRegionData then switch
 * which canvas is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;

namespace EvleNor
{
    public class RegionBasedCanvasMenu : Menu
    {
        /// <summary>
        /// Maps each region code to its canvas object; regions with no own child share the "us"
        /// object.
        /// </summary>
        public Dictionary<string, GameObject> regionCanvasGameObjects;
        public string currentRegion;
        public Transform canvasParentTransform;
        public GameObject currentRegionCanvasUI;
        public MenuPopulator populator;
        
        protected override void Awake()
        {
            base.Awake();

            if (string.IsNullOrEmpty(currentRegion))
            {
                currentRegion = RegionSettingsMenu.region;
            }
        }
        protected override void Start()
        {
            if (regionCanvasGameObjects == null || regionCanvasGameObjects.Count == 0)
            {
                Repopulate();
            }

            foreach (string s in Globals.regionBasedCanvasMenus.Keys)
            {
                Debug.LogError("RegionBasedCanvasMenu::Awake sceneglobals regionbasedcanvasmenus: " + s);
            }

            // Only the first menu registered under a given heading is kept; later ones with the
            // same heading are not added.
            if (!Globals.regionBasedCanvasMenus.ContainsKey(heading.text))
            {
                Globals.regionBasedCanvasMenus.Add(heading.text, this);
            }

            base.Start();
        }
        public override void open(bool playSound = true)
        {

            // Without a canvasUI the menu closes itself, yet the region canvas switch below still
            // runs.
            if (canvasUI != null)
            {
                base.open();
            }
            else
            {
                close(true, false);
            }

            UpdateRegionData(currentRegion);
        }

        public void UpdateRegionData(string currentRegion)
        {
            // Every canvas is hidden first so at most one region's canvas is active afterwards.
            foreach (KeyValuePair<string, GameObject> kvp in regionCanvasGameObjects)
            {
                kvp.Value.SetActive(false);
            }

            this.currentRegion = currentRegion;

            GameObject newRegion = null;
            // TryGetValue leaves newRegion null for an unknown region, so every canvas stays
            // hidden and populator keeps its previous value.
            regionCanvasGameObjects.TryGetValue(currentRegion, out newRegion);

            currentRegionCanvasUI = newRegion;

            if(newRegion != null)
            {
                newRegion.SetActive(true);
                populator = newRegion.GetComponent<MenuPopulator>();
            }
            else
            {
                Debug.Log("RegionBasedCanvasMenu::open:: Couldn't find a canvas UI entry corresponding to " + currentRegion);
            }
        }

        public void Repopulate()
        {
            List<string> regions = RegionSettingsMenu.regions;

            regionCanvasGameObjects = new Dictionary<string, GameObject>();
            foreach (string region in regions)
            {
                // Each region's canvas is the child named exactly after the region code, such as
                // "au".
                GameObject thisRegionCanvasUI = canvasParentTransform.Find(region)?.gameObject;
                if (thisRegionCanvasUI != null)
                {
                    regionCanvasGameObjects.Add(region, thisRegionCanvasUI);
                    thisRegionCanvasUI.SetActive(false);
                }
                else
                {
                    Debug.LogWarning("RegionBasedCanvasMenu::Repopulate::Could not find canvas UI for " + region + ". Does the " +
                        region + "-prescription-Canvas gameobject exist inside the Game Manager? Defaulted to US");
                    // A region without its own child falls back to the child named "us", and this
                    // fallback object is not deactivated here.
                    thisRegionCanvasUI = canvasParentTransform.Find("us")?.gameObject;
                    regionCanvasGameObjects.Add(region, thisRegionCanvasUI);
                }

            }
        }
    }
}
