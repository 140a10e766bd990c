using System;
using UnityEngine;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Defines the state of a cell in the voronoi diagram.
    /// </summary>
    public struct CoreFloraCellData
    {
        /// <summary>
        /// Index of the terrain data handler in the data list.
        /// </summary>
        public int Index;
        /// <summary>
        /// Euclidian distance from a cell to the closest terrain.
        /// </summary>
        public float DistSqr;
        /// <summary>
        /// Flag indicating if a cell is on the edge of the terrain.
        /// </summary>
        public bool BoarderCell;
        public int CellIndex;

        /// <summary>
        /// Same storage as the public Index field, so writes through either one are seen by both.
        /// </summary>
        internal int TerrainIndex
        {
            get
            {
                return Index;
            }
            set
            {
                Index = value;
            }
        }

        /// <summary>
        /// Write-only alias for DistSqr. The value is expected to be a squared distance, so compare
        /// it against other squared values and never take a root first.
        /// </summary>
        internal float DistanceSqr
        {
            set
            {
                DistSqr = value;
            }
        }
    }
}
