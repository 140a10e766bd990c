/*
 * Builds a small flat terrain with grass on every detail cell and four trees, then runs the flora
 * capture and camera-cell setup on it. It then checks which cells two cameras at opposite corners
 * see, and that the captured grass and trees match the terrain.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenneDor.Flora;

namespace Tests
{
    public class FloraTests
    {
        // A 64 m terrain at (10, 0, 20) with grass everywhere and trees on its diagonal, driven as a flora driver does.
        [Fact]
        public void MovingTheCameraChangesTheVisibleCellsAndInstancesLieInsideTheTerrain()
        {
            var terrainData = new TerrainData();
            terrainData.heightmapResolution = 33;
            terrainData.size = new Vector3(64f, 8f, 64f);
            terrainData.SetHeights(0, 0, new float[33, 33]);
            terrainData.SetDetailResolution(32, 8);
            terrainData.detailPrototypes = new[] { new DetailPrototype() };
            var grass = new int[32, 32];
            // Index i fills row i / 32 and column i % 32, so i = 33 sets [1, 1]; every cell gets
            // density 1.
            for (int i = 0; i < grass.Length; i++) grass[i / 32, i % 32] = 1;
            terrainData.SetDetailLayer(0, 0, 0, grass);
            terrainData.treePrototypes = new[] { new TreePrototype() };
            // Tree positions are normalised to the terrain, so 0 to 1 on x and z runs from (10,
            // 20) to (74, 84) in the world.
            terrainData.treeInstances = new[] { 0f, 0.3f, 0.7f, 1f }.Select(t => new TreeInstance { position = new Vector3(t, 0f, t), widthScale = 1f, heightScale = 1f }).ToArray();
            var terrain = new GameObject("Terrain").AddComponent<Terrain>();
            terrain.transform.position = new Vector3(10f, 0f, 20f);
            terrain.terrainData = terrainData;

            var flora = new GameObject("Flora");
            var cellTools = flora.AddComponent<CoreCameraCellsObjectData>();
            var tile = new GameObject("Tile").AddComponent<CoreFloraTerrainTileObjectData>();
            tile.transform.SetParent(flora.transform);
            tile.UnityTerrain = terrain;
            tile.BaselineCellDensity = CoreCommonFloraData.CellDensity.Eight;
            tile.MaximumDrawDistance = 40f;
            tile.DetailCamera = new GameObject("Camera").AddComponent<Camera>();
            tile.DetailCamera.aspect = 1.5f;

            CoreFloraTerrainData data = tile.CoreFloraTerrainData;
            tile.CaptureUnityTerrain(ref terrain, ref data);
            CoreCameraCellData cells = tile.CameraCellData;
            cellTools.InitCells(ref cells, ref data, 8);
            cellTools.BuildCameraCells(ref cells, ref data);

            int[] Visible(Vector3 position, Vector3 forward)
            {
                tile.DetailCamera.transform.position = position;
                tile.DetailCamera.transform.rotation = Quaternion.LookRotation(forward);
                GeometryUtility.CalculateFrustumPlanes(tile.DetailCamera, tile.cFPlanes);
                cellTools.CameraCellUpdate(tile.DetailCamera, tile.cFPlanes, ref cells, ref data);
                // Entries up to ActiveCellsDataCounter inclusive are taken, so the counter is read
                // as the last filled index.
                return cells.ActiveCellsData.Take(cells.ActiveCellsDataCounter + 1).Select(c => c.Index).ToArray();
            }

            // The first camera stands just west of the south-west corner looking north-east, and
            // the second at the far corner (74, 84) looking back. Cell 0 must be seen only from
            // the first, and cell 63 only from the second.
            int[] southWest = Visible(new Vector3(0f, 6f, 20f), new Vector3(1f, -0.2f, 1f));
            int[] northEast = Visible(new Vector3(74f, 10f, 84f), new Vector3(-1f, -0.3f, -1f));
            Assert.Contains(0, southWest);
            Assert.DoesNotContain(63, southWest);
            Assert.Contains(63, northEast);
            Assert.DoesNotContain(0, northEast);

            // A sum of 1024 means each of the 32 by 32 grass cells was captured once at density 1.
            Assert.Equal(32 * 32, data.Detail.Cast<float>().Sum());
            // Each tree matrix holds its position in the translation column m03, m13, m23; all
            // four must lie inside the captured bounds on x and z.
            var trees = data.Tree.Cast<Matrix4x4[]>().SelectMany(m => m).Select(m => new Vector3(m.m03, m.m13, m.m23)).ToArray();
            Assert.Equal(4, trees.Length);
            Assert.All(trees, p => Assert.True(p.x >= data.Bounds.min.x && p.x <= data.Bounds.max.x && p.z >= data.Bounds.min.z && p.z <= data.Bounds.max.z, p.ToString()));
        }
    }
}
