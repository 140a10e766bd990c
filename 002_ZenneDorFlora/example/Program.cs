// Example of the flora library: a small terrain with a detail layer and trees, a camera and one tile
// with camera cells. It captures the terrain, culls the cells as the camera moves and prints the cells,
// the detail and the tree instances that fall in the visible ones.
using System;
using System.Linq;
using UnityEngine;
using ZenneDor.Flora;

static class Program
{
    static void Main()
    {
        // 64 x 8 x 64 m at (10, 0, 20), rising to the east; grass (3 per patch) painted on the eastern half; six trees.
        var terrainData = new TerrainData();
        terrainData.heightmapResolution = 33;
        terrainData.size = new Vector3(64f, 8f, 64f);
        var heights = new float[33, 33];
        for (int z = 0; z < 33; z++)
            for (int x = 0; x < 33; x++)
                heights[z, x] = x / 64f;
        terrainData.SetHeights(0, 0, heights);
        terrainData.SetDetailResolution(32, 8);
        terrainData.detailPrototypes = new[] { new DetailPrototype() };
        var grass = new int[32, 32];
        for (int z = 0; z < 32; z++)
            for (int x = 16; x < 32; x++)
                grass[z, x] = 3;
        terrainData.SetDetailLayer(0, 0, 0, grass);
        terrainData.treePrototypes = new[] { new TreePrototype() };
        terrainData.treeInstances = new[] { 0.1f, 0.3f, 0.45f, 0.6f, 0.8f, 0.95f }
            .Select((t, i) => new TreeInstance { position = new Vector3(t, 0f, t), rotation = i, widthScale = 1f, heightScale = 1f + t })
            .ToArray();
        var terrainObject = new GameObject("Terrain");
        terrainObject.transform.position = new Vector3(10f, 0f, 20f);
        var terrain = terrainObject.AddComponent<Terrain>();
        terrain.terrainData = terrainData;
        Console.WriteLine("Terrain: " + terrainData.size + " at " + terrainObject.transform.position + ", heightmap " + terrainData.heightmapResolution
            + ", detail " + terrainData.detailWidth + "x" + terrainData.detailHeight + ", " + terrainData.treeInstances.Length + " trees");

        // The driver's part: a flora root with the camera-cell tools, one terrain tile under it, a camera.
        var flora = new GameObject("Flora");
        var cellTools = flora.AddComponent<CoreCameraCellsObjectData>();
        var tile = new GameObject("Tile").AddComponent<CoreFloraTerrainTileObjectData>();
        tile.transform.SetParent(flora.transform);
        tile.UnityTerrain = terrain;
        tile.BaselineCellDensity = CoreCommonFloraData.CellDensity.Eight;
        tile.MaximumDrawDistance = 40f;
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.aspect = 1.5f;
        tile.FindCamera();

        CoreFloraTerrainData data = tile.CoreFloraTerrainData;
        Terrain unityTerrain = tile.UnityTerrain;
        tile.CaptureUnityTerrain(ref unityTerrain, ref data);
        tile.CoreFloraTerrainData = data;
        Console.WriteLine("Captured: ready " + data.IsReady + ", bounds " + data.Bounds + ", draw distance² " + data.MAXDrawDistSqr
            + ", detail instances " + data.Detail.Cast<float>().Sum());

        CoreCameraCellData cells = tile.CameraCellData;
        cellTools.InitCells(ref cells, ref data, (int)tile.BaselineCellDensity);
        cellTools.BuildCameraCells(ref cells, ref data);
        tile.CameraCellData = cells;
        Console.WriteLine("Camera cells: " + cells.Count + "x" + cells.Count + " = " + cells.CellBounds.Length + " of " + cells.Size + " m, first at "
            + cells.CellBounds[0].center + ", last at " + cells.CellBounds[cells.CellBounds.Length - 1].center);

        var poses = new[] { (new Vector3(0f, 6f, 20f), new Vector3(1f, -0.2f, 1f)), (new Vector3(74f, 10f, 84f), new Vector3(-1f, -0.3f, -1f)) };
        foreach (var (position, forward) in poses)
        {
            tile.DetailCamera.transform.position = position;
            tile.DetailCamera.transform.rotation = Quaternion.LookRotation(forward);
            GeometryUtility.CalculateFrustumPlanes(tile.DetailCamera, tile.cFPlanes);
            cellTools.CameraCellUpdate(tile.DetailCamera, tile.cFPlanes, ref cells, ref data);
            tile.CameraCellData = cells;

            var visible = cells.ActiveCellsData.Take(cells.ActiveCellsDataCounter + 1).ToArray();
            int detail = visible.Sum(c => DetailInCell(data, cells, c.Index));
            var trees = visible.SelectMany(c => data.Tree[c.Index % cells.Count, c.Index / cells.Count, 0]).ToArray();
            Console.WriteLine("Camera at " + position + ": " + visible.Length + " visible cells [" + string.Join(" ", visible.Select(c => c.Index)) + "], "
                + detail + " detail instances, " + trees.Length + " trees at " + string.Join(" ", trees.Select(m => new Vector3(m.m03, m.m13, m.m23).ToString())));
        }
    }

    // Detail instances of the captured map ([z, x, layer] patches) inside one camera cell.
    static int DetailInCell(CoreFloraTerrainData data, CoreCameraCellData cells, int index)
    {
        int per = data.Detail.GetLength(0) / cells.Count, cx = index % cells.Count, cz = index / cells.Count, sum = 0;
        for (int z = cz * per; z < (cz + 1) * per; z++)
            for (int x = cx * per; x < (cx + 1) * per; x++)
                sum += (int)data.Detail[z, x, 0];
        return sum;
    }
}
