using UnityEngine;
using System.Collections;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ZenneDor.Flora
{
    public struct CoreCameraCellData
    {
        // Grid Info
        [System.NonSerialized]
        public bool IsReady;
        [System.NonSerialized]
        public int Count;
        [System.NonSerialized]
        public float Size;
        [System.NonSerialized]
        public float Radius;
        [System.NonSerialized]
        public Vector3[,] CellCentres;
        [System.NonSerialized]
        public Bounds[] CellBounds;
        [System.NonSerialized]
        public BitArray ActiveCellsBool;
        [System.NonSerialized]
        public int ActiveCellsDataCounter;
        [System.NonSerialized]
        public CoreFloraCellData[] ActiveCellsData;
        [System.NonSerialized]
        public bool IsBuilt;
        [System.NonSerialized]
        public float CellRadius;
        [System.NonSerialized]
        public float ADCDPJEDDLM;
        [System.NonSerialized]
        public int CellsPerSide;
        [System.NonSerialized]
        public int VisibleCellsCounter;
        [System.NonSerialized]
        public BitArray VisibleCellsBool;
        [System.NonSerialized]
        public Vector3[,] CellCentrePoints;
        [System.NonSerialized]
        public CoreFloraCellData[] VisibleCellsData;
    }

    [System.Serializable]
    public class CoreCameraCellsObjectData : CoreCommonFloraData
    {
        public void CameraCellUpdate(Camera cam, Plane[] cFPlanes, ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData)
        {
            Vector3 relativeCameraPosition = cam.transform.position - pwTerrainData.Position;

            cellData.ActiveCellsDataCounter = -1;

            //We could also make the visual and physic cell proccess here
            //but the RAM cost might not worth it
            //Plus it would remove random in the system, making it harder to randomize assets the same
            for (int i = 0; i < cellData.Count; i++)
            {
                for (int j = 0; j < cellData.Count; j++)
                {
                    int cellLinearCoord = ((i * cellData.Count) + j);

                    float camToCell = (cellData.CellCentres[j, i] - relativeCameraPosition).sqrMagnitude;

                    if (camToCell < pwTerrainData.MAXDrawDistSqr)
                    {
                        if (FrustumSphereTest(cFPlanes, cellData.CellCentres[j, i] + pwTerrainData.Position, cellData.Radius))
                        {
                            cellData.ActiveCellsDataCounter++;
                            cellData.ActiveCellsData[cellData.ActiveCellsDataCounter].Index = cellLinearCoord;
                            cellData.ActiveCellsBool.Set(cellLinearCoord, true);
                            cellData.ActiveCellsData[cellData.ActiveCellsDataCounter].DistSqr = camToCell;
                        }
                        else
                        {
                            cellData.ActiveCellsBool.Set(cellLinearCoord, false);
                        }
                    }
                    else
                    {
                        cellData.ActiveCellsBool.Set(cellLinearCoord, false);
                    }
                }
            }
        }

        public void DrawDebug(ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData)
        {
            GUIStyle style = new GUIStyle();
            style.normal.textColor = Color.magenta;
            style.fontSize = 30;

            Vector3 cellSize = new Vector3(cellData.Size, cellData.Size, cellData.Size);

            for (int i = 0; i < cellData.Count; i++)
            {
                for (int j = 0; j < cellData.Count; j++)
                {
                    int cellLinearCoord = ((i * cellData.Count) + j);

                    Vector3 cellCentre = (cellData.CellCentres[j, i] + pwTerrainData.Position);

                    if (cellData.ActiveCellsBool[cellLinearCoord])
                    {
                        Gizmos.color = Color.magenta;
                    }
                    else
                    {
                        Gizmos.color = Color.black;
                    }

                    Gizmos.DrawWireCube(cellCentre, cellSize);
                }
            }
        }

        public void BuildCameraCells(ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData)
        {
            float strideX = (pwTerrainData.Size.x) / pwTerrainData.HeightmapResolution;
            float strideZ = (pwTerrainData.Size.z) / pwTerrainData.HeightmapResolution;

            for (int i = 0; i < cellData.Count; i++)
            {
                for (int j = 0; j < cellData.Count; j++)
                {
                    float calcX = ((j * cellData.Size) + (cellData.Size * 0.5f)) / strideX;
                    int px = (int)Mathf.Floor(calcX);
                    float tx = calcX - (float)px;

                    float calcZ = ((i * cellData.Size) + (cellData.Size * 0.5f)) / strideZ;
                    int pz = (int)Mathf.Floor(calcZ);
                    float tz = calcZ - (float)pz;

                    float h = BilinearSample(ref pwTerrainData.Height, tz, tx, pz, px);

                    cellData.CellCentres[j, i] = new Vector3((float)j * cellData.Size + (cellData.Size * 0.5f), h * pwTerrainData.Size.y, (float)i * cellData.Size + (cellData.Size * 0.5f));
                }
            }


            //Sizes determine how big each cell is on terms of world terrain data
            cellData.CellBounds = new Bounds[cellData.Count * cellData.Count];

            for (int k = 0; k < cellData.Count; k++)
            {
                for (int l = 0; l < cellData.Count; l++)
                {
                    cellData.CellBounds[((k) * cellData.Count) + l] = new Bounds(cellData.CellCentres[l, k] + pwTerrainData.Position, new Vector3(cellData.Size, cellData.Size, cellData.Size));
                }
            }
        }

        public void InitCells(ref CoreCameraCellData cellData, ref CoreFloraTerrainData pwTerrainData, int cellCount)
        {
            cellData.Count = cellCount;
            cellData.Size = pwTerrainData.Size.x / cellData.Count;
            cellData.Radius = (new Vector3(cellData.Size, cellData.Size, cellData.Size) * 0.5f).magnitude;
            cellData.ActiveCellsBool = new BitArray(cellData.Count * cellData.Count);
            cellData.CellCentres = new Vector3[cellData.Count, cellData.Count];
            cellData.ActiveCellsDataCounter = 0;
            cellData.ActiveCellsData = new CoreFloraCellData[cellData.Count * cellData.Count];
        }
    }
}
