using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace EvleNor
{
    //Manages visibility of spot (non-baked) lights
    //Contains collections of spot lights and point lights, and culls them based on the camera's location
    public class LightsManager : MonoBehaviour
    {
        /// <summary>
        /// Holds the first LightsManager to wake. Later ones do not replace it.
        /// </summary>
        public static LightsManager instance;

        /// <summary>
        /// Jagged arrays of lists, so rows and cells are created only where lights exist. Unused
        /// cells stay null.
        /// </summary>
        private List<Light>[][] spotLightGrid = new List<Light>[MAX_GRID_X][];
        private List<Light>[][] areaLightGrid = new List<Light>[MAX_GRID_X][];

        public static int MAX_GRID_X = 128;
        public static int MAX_GRID_Y = 128;
        public static List<Light> spotLights = new List<Light>();
        public static List<Light> areaLights = new List<Light>();
        //size of a grid cell
        private static int gridSize = 20;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        /// <summary>
        /// Rebuilds everything from scratch on each scene, so lights from a previous scene do not
        /// linger.
        /// </summary>
        public void OnSceneReady()
        {

            //init grid
            spotLights = new List<Light>();
            spotLightGrid = new List<Light>[MAX_GRID_X][];
            areaLights = new List<Light>();
            areaLightGrid = new List<Light>[MAX_GRID_X][];

            foreach (Light l in FindObjectsOfType<Light>())
            {
                Vector3 lightMapspace = l.transform.position;
                //convert to grid space
                int lightMapspaceX = Mathf.RoundToInt((lightMapspace.x / gridSize));
                int lightMapspaceY = Mathf.RoundToInt((lightMapspace.z / gridSize));

                //assume all lights are off to start
                l.enabled = false;

                // Negative coordinates or those at or beyond 128 * 20 units fall outside the grid.
                // Such lights stay off for good.
                if (lightMapspaceX < 0 || lightMapspaceX >= MAX_GRID_X)
                {
                    Debug.LogError("Light out of range of grid " + lightMapspace);
                    continue;
                }

                if (lightMapspaceY < 0 || lightMapspaceY >= MAX_GRID_Y)
                {
                    Debug.LogError("Light out of range of grid " + lightMapspace);
                    continue;
                }


                // Point lights are treated as area lights here. Other light types are disabled and
                // never culled back on.
                if (l.type == LightType.Point)
                {
                    areaLights.Add(l);
                    if(areaLightGrid[lightMapspaceX] == null)
                    {
                        areaLightGrid[lightMapspaceX] = new List<Light>[MAX_GRID_Y];
                    }
                    if(areaLightGrid[lightMapspaceX][lightMapspaceY] == null)
                    {
                        areaLightGrid[lightMapspaceX][lightMapspaceY] = new List<Light>();
                    }
                    areaLightGrid[lightMapspaceX][lightMapspaceY].Add(l);
                }

                if (l.type == LightType.Spot)
                {
                    spotLights.Add(l);
                    //create the grid row if it doesn't exist
                    if (spotLightGrid[lightMapspaceX] == null)
                    {
                        spotLightGrid[lightMapspaceX] = new List<Light>[MAX_GRID_Y];
                    }
                    //create the grid cell if it doesn't exist
                    if (spotLightGrid[lightMapspaceX][lightMapspaceY] == null)
                    {
                        spotLightGrid[lightMapspaceX][lightMapspaceY] = new List<Light>();
                    }
                    //add to the grid
                    spotLightGrid[lightMapspaceX][lightMapspaceY].Add(l);
                }

            }

            //run LightsChecker, checks lights based on distance to camera
            StartCoroutine(CheckLights());
        }

        //LightsChecker:
        //checks active area around camera and toggles spotLights based on:
        //distances to camera - turn off if too far
        IEnumerator CheckLights()
        {
            // Runs for the life of this object and re-checks every 0.6 seconds, not every frame.
            // It needs Camera.main to exist on each pass.
            while (true)
            {
                yield return new WaitForSeconds(0.6f);
                //get camera position in mapspace
                int camMapspaceX = Mathf.RoundToInt(Camera.main.transform.position.x / gridSize);
                int camMapspaceY = Mathf.RoundToInt(Camera.main.transform.position.z / gridSize);


                //disable/enable relevant lights
                EnableLightsRadius(camMapspaceX, camMapspaceY, RADIUS);

                yield return new WaitForEndOfFrame();
            }
        }

        private const int RADIUS = 2;
        /// <summary>
        /// Enables a square of (2*radius+1)^2 cells, 5x5 for a radius of 2, around the camera's
        /// cell. Cells off the grid are skipped.
        /// </summary>
        private void EnableLightsRadius(int xLoc, int yLoc, int radius)
        {

            //first, disable all lights
            foreach (Light l in spotLights)
            {
                l.enabled = false;
            }
            foreach (Light l in areaLights)
            {
                l.enabled = false;
            }

            int lightcount = 0;
            int aLightcount = 0;
            //then, iterate through surrounding grid cells and enable all spot and point lights
            for (int x = xLoc - radius; x <= xLoc + radius; x++)
            {
                for (int y = yLoc - radius; y <= yLoc + radius; y++)
                {
                    if (x < 0 || x >= MAX_GRID_X || y < 0 || y >= MAX_GRID_Y)
                    {
                        continue;
                    }

                    if(spotLightGrid[x] != null && spotLightGrid[x][y] != null)
                    {
                        foreach(Light l in spotLightGrid[x][y])
                        {
                            l.enabled = true;
                            lightcount++;
                        }
                    }

                    if ( areaLightGrid[x] != null && areaLightGrid[x][y] != null)
                    {
                        foreach (Light l in areaLightGrid[x][y])
                        {
                            l.enabled = true;
                            aLightcount++;
                        }
                    }
                }
            }
        }
    }
}
