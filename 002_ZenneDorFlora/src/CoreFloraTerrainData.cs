using System;
using UnityEngine;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Defines a cached condition of a terrain Instance.
    /// </summary>
    public struct CoreFloraTerrainData
    {
        /// <summary>
        /// Flag indicating that the reference to Terrain Instance still valid and terrain can be edited.
        /// </summary>
        [NonSerialized]
        public bool IsReady;
        /// <summary>
        /// Flag indicating that the terrain Instance gameObject is in Scene.
        /// </summary>
        [NonSerialized]
        public bool IsVisible;
        /// <summary>
        /// Position of anchor in game world.
        /// </summary>
        [NonSerialized]
        public Vector3 Position;
        /// <summary>
        /// The AABB bound of the terrain.
        /// </summary>
        [NonSerialized]
        public Bounds Bounds;
        /// <summary>
        /// Terrain size { x, y, z } in game world.
        /// </summary>
        [NonSerialized]
        public Vector3 Size;
        /// <summary>
        /// Number of Splat prototypes in the terrain Instance.
        /// </summary>
        [NonSerialized]
        public int SplatPrototypesCount;
        /// <summary>
        /// Max draw distance of the terrain Instance.
        /// </summary>
        [NonSerialized]
        public float MAXDrawDistSqr;
        /// <summary>
        /// Bounds of the terrain minus the max draw distance.
        /// </summary>
        [NonSerialized]
        public float MAXDrawDistMinusExtentsSqr;
        /// <summary>
        /// Heightmap resolution of the Terrain.
        /// </summary>
        [NonSerialized]
        public int HeightmapResolution;
        /// <summary>
        /// Cached condition of the Terrain Height[x, z] values in the region.
        /// </summary>
        [NonSerialized]
        public float[,] Height;
        /// <summary>
        /// Cached condition of the Terrain Splat[x, z, l] values in the region.
        /// </summary>
        [NonSerialized]
        public float[,,] Splat;
        /// <summary>
        /// Cached condition of the Terrain Detail[x, z, l] values in the region.
        /// </summary>
        [NonSerialized]
        public float[,,] Detail;
        /// <summary>
        /// Cached condition of the Terrain Tree[x, z, l][i] values in the region.
        /// </summary>
        [NonSerialized]
        public Matrix4x4[,,][] Tree;
        [NonSerialized]
        public Vector3 Origin;
        [NonSerialized]
        public int HeightResolution;
        [NonSerialized]
        public Bounds CullingBounds;
        [NonSerialized]
        public Vector3 ADCDPJEDDLM;

        /// <summary>
        /// Several getters below return the same HeightmapResolution field. Changing the meaning of
        /// one changes them all.
        /// </summary>
        internal int GetHeightmapResolution()
        {
            return HeightmapResolution;
        }

        /// <summary>
        /// Stores the array reference as given. Later edits to the caller's array show through the
        /// cache.
        /// </summary>
        internal float[,] HeightValues
        {
            set
            {
                Height = value;
            }
        }

        internal bool Visible
        {
            set
            {
                IsVisible = value;
            }
        }

        /// <summary>
        /// Same value as GetHeightmapResolution and Resolution.
        /// </summary>
        internal int GetResolution()
        {
            return HeightmapResolution;
        }

        internal int Resolution
        {
            get
            {
                return HeightmapResolution;
            }
            set
            {
                HeightmapResolution = value;
            }
        }

        internal void SetSize(Vector3 value)
        {
            Size = value;
        }

        /// <summary>
        /// GetBounds, GetTerrainBounds and TerrainBounds all read the single Bounds field.
        /// </summary>
        internal Bounds GetBounds()
        {
            return Bounds;
        }

        internal void SetSplatPrototypesCount(int value)
        {
            SplatPrototypesCount = value;
        }

        internal Bounds GetTerrainBounds()
        {
            return Bounds;
        }

        internal void SetMaxDrawDistSqr(float value)
        {
            MAXDrawDistSqr = value;
        }

        /// <summary>
        /// GetSize, GetTerrainSize, GetWorldSize and TerrainSize all share the Size field. Setting
        /// any of them overwrites the value the others return.
        /// </summary>
        internal Vector3 GetSize()
        {
            return Size;
        }

        internal Vector3 TerrainSize
        {
            get
            {
                return Size;
            }
            set
            {
                Size = value;
            }
        }

        /// <summary>
        /// SplatValues, SetSplat and the public Splat field are one slot. The last write wins.
        /// </summary>
        internal float[,,] SplatValues
        {
            set
            {
                Splat = value;
            }
        }

        internal Bounds TerrainBounds
        {
            get
            {
                return Bounds;
            }
            set
            {
                Bounds = value;
            }
        }

        internal int SplatCount
        {
            set
            {
                SplatPrototypesCount = value;
            }
        }

        /// <summary>
        /// Each [x, z, l] entry holds its own array of instance matrices. Entries may differ in
        /// length or be null until filled.
        /// </summary>
        internal Matrix4x4[,,][] TreeValues
        {
            set
            {
                Tree = value;
            }
        }

        /// <summary>
        /// Detail and Splat use [x, z, l] indexing, so the layer index comes last.
        /// </summary>
        internal void SetDetail(float[,,] value)
        {
            Detail = value;
        }

        internal Vector3 GetTerrainSize()
        {
            return Size;
        }

        internal float MaxDrawDistanceSqr
        {
            get
            {
                return MAXDrawDistSqr;
            }
            set
            {
                MAXDrawDistSqr = value;
            }
        }

        internal int GetTerrainResolution()
        {
            return HeightmapResolution;
        }

        internal void SetSplat(float[,,] value)
        {
            Splat = value;
        }

        /// <summary>
        /// SetHeight, SetHeights and HeightValues all replace the same Height reference without
        /// copying it.
        /// </summary>
        internal void SetHeight(float[,] value)
        {
            Height = value;
        }

        /// <summary>
        /// Write-only. Reads go through the MAXDrawDistMinusExtentsSqr field directly.
        /// </summary>
        internal float MaxDrawDistanceMinusExtentsSqr
        {
            set
            {
                MAXDrawDistMinusExtentsSqr = value;
            }
        }

        internal void SetTerrainSize(Vector3 value)
        {
            Size = value;
        }

        /// <summary>
        /// SetHeightmapResolution, SetResolution and Resolution all write one field. Nothing checks
        /// it against the dimensions of Height.
        /// </summary>
        internal void SetHeightmapResolution(int value)
        {
            HeightmapResolution = value;
        }

        internal Vector3 GetWorldSize()
        {
            return Size;
        }

        internal void SetMaxDrawDistMinusExtentsSqr(float value)
        {
            MAXDrawDistMinusExtentsSqr = value;
        }

        internal void SetResolution(int value)
        {
            HeightmapResolution = value;
        }

        /// <summary>
        /// Visible and SetVisible both write IsVisible. Neither one touches IsReady.
        /// </summary>
        internal void SetVisible(bool value)
        {
            IsVisible = value;
        }

        /// <summary>
        /// Anchor of the terrain in world space. It is kept separately from Bounds, and nothing
        /// here keeps the two in sync.
        /// </summary>
        internal Vector3 AnchorPosition
        {
            get
            {
                return Position;
            }
            set
            {
                Position = value;
            }
        }

        internal void SetHeights(float[,] value)
        {
            Height = value;
        }

        internal float[,,] DetailValues
        {
            set
            {
                Detail = value;
            }
        }
    }
}
