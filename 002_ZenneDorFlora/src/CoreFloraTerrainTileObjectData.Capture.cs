/*
 * Copies a Unity terrain's placement, size, heights, alphamaps, detail maps and trees into a
 * terrain data record, along with squared draw distances derived from the tile's maximum draw
 * distance and a global modifier. The record is passed by reference and filled in place, and
 * ReadDetailMaps and ReadTrees supply its detail and tree parts.
 */
using System;
using UnityEngine;

namespace ZenneDor.Flora
{
    public partial class CoreFloraTerrainTileObjectData
    {
        [NonSerialized]
        public CoreCameraCellData CameraCells;
        [NonSerialized]
        public Camera ViewCamera;
        [NonSerialized]
        public CoreFloraTerrainData CachedTerrainData;
        [NonSerialized]
        public Plane[] FrustumPlanes;

        /// <summary>
        /// Caches the terrain's placement, size, heights, splat, detail and tree data in pwTerrainData.
        /// </summary>
        internal void CacheUnityTerrain( ref Terrain terrain, ref CoreFloraTerrainData pwTerrainData )
        {
            // With no terrain or no terrain data, only IsReady is set (to false), and every other
            // field keeps its earlier value.
            pwTerrainData.IsReady = terrain != null && terrain.terrainData != null;
            if ( !pwTerrainData.IsReady ) {
                return;
            }
            TerrainData terrainData = terrain.terrainData;
            pwTerrainData.IsVisible = terrain.gameObject.activeInHierarchy;
            pwTerrainData.Position = terrain.transform.position;
            pwTerrainData.Size = terrainData.size;
            // Bounds centres the box on the terrain: size (64, 8, 64) at (10, 0, 20) gives centre
            // (42, 4, 52).
            pwTerrainData.Bounds = new Bounds( pwTerrainData.Position + pwTerrainData.Size * 0.5f, pwTerrainData.Size );
            pwTerrainData.SplatPrototypesCount = terrainData.alphamapLayers;
            float maxDrawDistance = m_maximumDrawDistance * FloraGlobals.Settings.TerrainTileGlobalDistanceModifier;
            pwTerrainData.MAXDrawDistSqr = maxDrawDistance * maxDrawDistance;
            // Clamped at zero: a draw distance of 40 against extents (32, 4, 32), of magnitude
            // about 45.4, gives 0 rather than a negative value.
            float minusExtents = Mathf.Max( maxDrawDistance - pwTerrainData.Bounds.extents.magnitude, 0f );
            pwTerrainData.MAXDrawDistMinusExtentsSqr = minusExtents * minusExtents;
            pwTerrainData.HeightmapResolution = terrainData.heightmapResolution;
            pwTerrainData.Height = terrainData.GetHeights( 0, 0, terrainData.heightmapResolution, terrainData.heightmapResolution );
            pwTerrainData.Splat = terrainData.GetAlphamaps( 0, 0, terrainData.alphamapWidth, terrainData.alphamapHeight );
            pwTerrainData.Detail = ReadDetailMaps( terrainData );
            pwTerrainData.Tree = ReadTrees( terrain );
        }
    }
}
