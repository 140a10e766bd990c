/*
 * Scatters a detail mesh over terrain cells and draws the instances with GPU indirect instancing.
 * InitGpuPool builds a finer local cell grid through the parent CoreCameraCellsObjectData, then
 * creates a fixed ring of GPU slots, each with its own instance buffer, argument buffer, bounds
 * and property block, plus per-material copies of the detail materials. UpdateLocalCameraCells
 * picks the sub-cells that lie inside a distance ring and the camera frustum. CalculateCellItems
 * hands each active cell a slot in round-robin order and calls FillGpuCell, which seeds Random per
 * cell, samples splat weights, heights and noise, and uploads the instance matrices. DrawCellData
 * then issues one indirect draw per material and per cell whose slot still holds that cell.
 * InitPool has to run first; ReleaseGpuCells frees the buffers and clears the pool so it can be
 * built again.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using UnityEngine.Rendering;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Only m_detailScriptableObject is serialized. All runtime state is marked NonSerialized and
    /// is rebuilt by InitGpuPool.
    /// </summary>
    [Serializable]
    public class CoreDetailObjectData : CoreCommonFloraData
    {
        /// <summary>
        /// CPU staging entry for one instance. Two 4x4 float matrices take 64 bytes each, so an
        /// entry is 128 bytes, the stride the instance buffer uses in InitGpuPool.
        /// </summary>
        public struct CPUTempTRS
        {
            /// <summary>
            /// Holds the instance TRS, except that FillGpuCell overwrites its m30 entry with a
            /// per-instance value after the inverse has been taken.
            /// </summary>
            public Matrix4x4 Obj2World;
            /// <summary>
            /// Inverse of the unmodified TRS, stored next to it so the shader does not have to
            /// invert it.
            /// </summary>
            public Matrix4x4 World2Obj;

            /// <summary>
            /// Write-only alias of Obj2World. WorldToObject below works the same way for World2Obj.
            /// </summary>
            internal Matrix4x4 ObjectToWorld
            {
                set
                {
                    Obj2World = value;
                }
            }

            internal Matrix4x4 WorldToObject
            {
                set
                {
                    World2Obj = value;
                }
            }
        }

        /// <summary>
        /// One slot of the GPU pool. Index is the camera cell the slot currently holds, or -1
        /// before the slot is first filled. Count is the instance count, or -1 when the last fill
        /// produced no instances.
        /// </summary>
        public struct GPUCellData
        {
            public int Index;
            /// <summary>
            /// Holds up to m_density squared CPUTempTRS entries. Only the first Count entries are
            /// written by each fill.
            /// </summary>
            public ComputeBuffer DetailBuffer;
            /// <summary>
            /// Indirect-argument buffer that receives the whole m_indirectArgs array. Each draw
            /// reads its own five values at a byte offset.
            /// </summary>
            public ComputeBuffer ArgsBuffer;
            /// <summary>
            /// Culling bounds for the draw. The size is fixed at creation, and FillGpuCell moves
            /// the centre onto the cell in world space.
            /// </summary>
            public Bounds Bounds;
            public int Count;
            public MaterialPropertyBlock PropertyBlock;

            internal MaterialPropertyBlock MaterialProperties
            {
                get
                {
                    return PropertyBlock;
                }
                set
                {
                    PropertyBlock = value;
                }
            }

            internal int CellIndex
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

            internal Bounds CellBounds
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

            internal ComputeBuffer DetailComputeBuffer
            {
                get
                {
                    return DetailBuffer;
                }
                set
                {
                    DetailBuffer = value;
                }
            }

            internal ComputeBuffer ArgsComputeBuffer
            {
                get
                {
                    return ArgsBuffer;
                }
                set
                {
                    ArgsBuffer = value;
                }
            }

            /// <summary>
            /// Write-only. FillGpuCell uses it to mark a slot empty with -1.
            /// </summary>
            internal int CellCount
            {
                set
                {
                    Count = value;
                }
            }
        }

        /// <summary>
        /// SubIndex lists consecutive integers, built by BuildIndexTable.
        /// </summary>
        public struct IndexTable
        {
            public Int32[] SubIndex;
        }

        /// <summary>
        /// Selects what drives the downhill direction when SlopeRotationEnabled is set. Height has
        /// no case of its own and takes the default branch, which uses the terrain height normal.
        /// </summary>
        public enum SlopeType
        {
            Height = 0,
            Splat = 1,
            Noise = 2
        }

        /// <summary>
        /// The finer grid of sub-cells. AssignReferences sets it up with the tile's CellsPerSide
        /// times SubCellsPerSide passed to InitCells, and marks it built.
        /// </summary>
        private CoreCameraCellData m_localCameraCells;
        private CoreCameraCellsObjectData m_CoreCameraCellsObjectData;
        [SerializeField]
        protected CoreDetailScriptableObject m_detailScriptableObject;
        /// <summary>
        /// True only after InitGpuPool has finished. Failed or repeated pool builds set it to
        /// false.
        /// </summary>
        [NonSerialized]
        public bool m_initSuccessful;
        /// <summary>
        /// Global Random state saved before per-cell seeding and restored at the end of
        /// FillGpuCell, so other users of UnityEngine.Random keep their sequence.
        /// </summary>
        [NonSerialized]
        private Random.State m_previousRandomState;
        /// <summary>
        /// Counts every slot assignment. It starts at -1 so that the first increment gives slot 0,
        /// and it is reduced modulo m_gpuCellCount to pick a slot.
        /// </summary>
        [NonSerialized]
        private int m_gpuCellCounter;
        [NonSerialized]
        private int m_gpuCellCount;
        /// <summary>
        /// Maps a local camera-cell index to a pool slot, with -1 for a cell that has never had
        /// one. Slots get reused, so an entry can be stale; callers compare it with the slot's
        /// Index.
        /// </summary>
        [NonSerialized]
        private int[] m_cellToGpuIndex;
        [NonSerialized]
        private GPUCellData[] m_gpuCells;
        /// <summary>
        /// Scratch array shared by every fill. It is sized for the most instances a cell can hold,
        /// m_density squared.
        /// </summary>
        [NonSerialized]
        private CPUTempTRS[] m_cpuTempTRS;
        /// <summary>
        /// Five uints per material, in the order of DrawMeshInstancedIndirect arguments: index
        /// count, instance count, index start, base vertex, and start instance (left at 0).
        /// </summary>
        [NonSerialized]
        internal uint[] m_indirectArgs;
        [NonSerialized]
        internal CoreFloraTerrainTileObjectData m_terrainTileData;
        /// <summary>
        /// Squared MaxCellDistance plus the half-diagonal of a cell's bounds.
        /// </summary>
        [NonSerialized]
        private float m_maxDistSqr;
        /// <summary>
        /// Squared cutoff for the z-prime pass. DrawCellData compares it with each active cell's
        /// DistSqr.
        /// </summary>
        [NonSerialized]
        private float m_maxZprimeDistSqr;
        /// <summary>
        /// Null unless the z-prime pass was enabled at init. Indexed in step with m_mat.
        /// </summary>
        [NonSerialized]
        private Material[] m_zPrimeMat;
        [NonSerialized]
        private Material[] m_mat;
        /// <summary>
        /// Instances per side of one cell. At least 2.
        /// </summary>
        [NonSerialized]
        private int m_density;
        /// <summary>
        /// Built by AssignReferences from the tile cells per side and SubCellsPerSide.
        /// </summary>
        [NonSerialized]
        private IndexTable[] m_camToGpuIndexTable;

        /// <summary>
        /// Public wrapper that reads and writes the same serialized field as DetailData.
        /// </summary>
        public CoreDetailScriptableObject DetailScriptableObject
        {
            get
            {
                return DetailData;
            }
            set
            {
                DetailData = value;
            }
        }

        internal CoreDetailScriptableObject DetailData
        {
            get
            {
                return m_detailScriptableObject;
            }
            set
            {
                m_detailScriptableObject = value;
            }
        }

        public CoreFloraTerrainTileObjectData TerrainTileData
        {
            get
            {
                return m_terrainTileData;
            }
            set
            {
                m_terrainTileData = value;
            }
        }

        /// <summary>
        /// Builds the pool on the local sub-cell grid. Returns false if the parent cell object is
        /// missing, the grid is not built, or a pool already exists.
        /// </summary>
        public virtual bool InitPool()
        {
            return InitGpuPool(ref m_localCameraCells);
        }

        public void RefreshMaterials()
        {
            UpdateMaterials();
        }

        public void CleanReleaseData()
        {
            ReleaseGpuCells();
        }

        public void SetInitSuccessful(bool value)
        {
            m_initSuccessful = value;
        }

        /// <summary>
        /// Draws the active cells of the local grid with the normal passes.
        /// </summary>
        public void Draw()
        {
            CoreCameraCellData cameraCells = m_localCameraCells;
            DrawCellData(ref cameraCells.ActiveCellsDataCounter, ref cameraCells.ActiveCellsData, false);
        }

        /// <summary>
        /// Draws wire cubes for the same cells instead of meshes.
        /// </summary>
        public void DebugDraw()
        {
            CoreCameraCellData cameraCells = m_localCameraCells;
            DrawCellData(ref cameraCells.ActiveCellsDataCounter, ref cameraCells.ActiveCellsData, true);
        }

        /// <summary>
        /// An overrideIndex of -1 makes cells that have never had a slot use DetailData.LayerIndex.
        /// Any other value replaces the layer for those cells.
        /// </summary>
        public void UpdateGPUCells(int overrideIndex)
        {
            CoreCameraCellData cameraCells = m_localCameraCells;
            CalculateCellItems(ref cameraCells.ActiveCellsDataCounter, ref cameraCells.ActiveCellsData, overrideIndex);
        }

        /// <summary>
        /// Sets up everything the other methods rely on: the local grid, a pool sized from the ring
        /// of cells around MaxCellDistance, the indirect-argument template, per-slot buffers,
        /// material copies and the squared distance cutoffs. The pool is built only when m_gpuCells
        /// is null, so ReleaseGpuCells has to run before the pool can be rebuilt.
        /// </summary>
        internal bool InitGpuPool(ref CoreCameraCellData cameraCells)
        {
            if (!AssignReferences())
            {
                return false;
            }

            // All three distances are scaled by the same global distance modifier before use.
            Single viewDistance = DetailData.ViewDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
            Single maxCellDistance = DetailData.MaxCellDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
            Single zPrimeDistance = DetailData.ZprimeDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;

            if (m_gpuCells == null)
            {
                if (cameraCells.IsBuilt)
                {
                    // Estimates how many cells touch the circle at maxCellDistance from the area
                    // of the ring, one cell radius wide on each side, divided by the square of
                    // ADCDPJEDDLM. For example, 50 and 5 give radii 55 and 45 and an area of
                    // π·1000 ≈ 3141.6. Divided by 10² that is 31.4, rounded up to 32.
                    Single outerRadius = maxCellDistance + cameraCells.CellRadius;
                    // Clamped at zero so that a short MaxCellDistance turns the ring into a full
                    // disc rather than a negative radius.
                    Single innerRadius = Mathf.Max(maxCellDistance - cameraCells.CellRadius, 0f);
                    Single outerArea = outerRadius * outerRadius * Mathf.PI;
                    Single innerArea = innerRadius * innerRadius * Mathf.PI;
                    Int32 cellsInRing = (Int32)Mathf.Ceil((outerArea - innerArea) /
                                                          (cameraCells.ADCDPJEDDLM * cameraCells.ADCDPJEDDLM));
                    // The pool never exceeds the number of cells in the grid, but allows 4 when
                    // the grid is smaller than 2x2. Continuing the example, 32 × CellMultiplier 2
                    // = 64, capped at 64 for an 8x8 grid.
                    Int32 maxCells = Mathf.Max(cameraCells.CellsPerSide * cameraCells.CellsPerSide, 4);
                    Int32 cellMultiplier = m_detailScriptableObject.CellMultiplier;
                    Int32 gpuCellCount = Mathf.Min(cellsInRing * cellMultiplier, maxCells);

                    m_gpuCells = new GPUCellData[gpuCellCount];
                    m_gpuCellCount = m_gpuCells.Length;
                }
                else
                {
                    m_initSuccessful = false;
                    return false;
                }
            }
            else
            {
                m_initSuccessful = false;
                return false;
            }

            // Truncated to an integer and floored at 2 per side. For example, InstanceDensity 20
            // with modifier 1 and ADCDPJEDDLM 50 gives 20 × 0.5 = 10, so 100 instances per cell at
            // most.
            m_density = System.Math.Max(
                (Int32)(DetailData.InstanceDensity * FloraGlobals.Settings.ObjectGlobalDensityModifier *
                        (cameraCells.ADCDPJEDDLM / 100f)), 2);
            // -1 so that the first IncrementGpuCellCount selects slot 0.
            m_gpuCellCounter = -1;
            m_cellToGpuIndex = new Int32[cameraCells.CellsPerSide * cameraCells.CellsPerSide];

            m_cpuTempTRS = new CPUTempTRS[m_density * m_density];
            // Material i draws submesh i, so each material has a five-value block taken from the
            // matching submesh.
            m_indirectArgs = new UInt32[5 * DetailData.Materials.Length];

            for (Int32 subMesh = 0; subMesh < DetailData.Materials.Length; subMesh++)
            {
                m_indirectArgs[subMesh * 5] = DetailData.DetailMesh.GetIndexCount(subMesh);
                // Instance count starts at zero. FillGpuCell writes the real count before each
                // upload.
                m_indirectArgs[1 + subMesh * 5] = 0;
                m_indirectArgs[2 + subMesh * 5] = DetailData.DetailMesh.GetIndexStart(subMesh);
                m_indirectArgs[3 + subMesh * 5] = DetailData.DetailMesh.GetBaseVertex(subMesh);
            }

            for (Int32 i = 0; i < m_cpuTempTRS.Length; i++)
            {
                m_cpuTempTRS[i].ObjectToWorld = Matrix4x4.identity;
                m_cpuTempTRS[i].WorldToObject = Matrix4x4.identity;
            }

            // Marks every cell as having no slot.
            for (Int32 i = 0; i < m_cellToGpuIndex.Length; i++)
            {
                m_cellToGpuIndex[i] = -1;
            }

            for (Int32 i = 0; i < m_gpuCells.Length; i++)
            {
                m_gpuCells[i].CellIndex = -1;
                // The element count is m_density squared, and the stride of 128 bytes matches one
                // CPUTempTRS.
                m_gpuCells[i].DetailComputeBuffer = new ComputeBuffer(m_density * m_density, 128, ComputeBufferType.Default);
                // Stride is the whole argument array in bytes. With 2 materials that is 10 uints,
                // so 40 bytes per element and 2 elements.
                m_gpuCells[i].ArgsComputeBuffer = new ComputeBuffer(DetailData.Materials.Length, m_indirectArgs.Length * 4, ComputeBufferType.IndirectArguments);
                // A cube whose side is ADCDPJEDDLM times CellBoundsScale, centred at the origin
                // until FillGpuCell moves it to the cell.
                m_gpuCells[i].CellBounds = new Bounds(Vector3.zero, Vector3.one * cameraCells.ADCDPJEDDLM * DetailData.CellBoundsScale);
                m_gpuCells[i].MaterialProperties = new MaterialPropertyBlock();
            }

            m_mat = new Material[m_detailScriptableObject.Materials.Length];
            for (Int32 matIndex = 0; matIndex < m_detailScriptableObject.Materials.Length; matIndex++)
            {
                // A null material is logged and its m_mat entry left null. DrawCellData skips null
                // entries.
                if (m_detailScriptableObject.Materials[matIndex] == null)
                {
                    Debug.Log("Flora: " + m_detailScriptableObject.name + " attempted to render with null material");
                }
                else
                {
                    // Works on a copy so that the colour and queue changes below do not alter the
                    // asset's own material.
                    m_mat[matIndex] = new Material(m_detailScriptableObject.Materials[matIndex]);
                    m_mat[matIndex].shader = m_detailScriptableObject.Materials[matIndex].shader;
                    // RGB is doubled and alpha kept, so (0.5, 0.25, 0.1, 1) becomes (1, 0.5, 0.2,
                    // 1). DetailData and m_detailScriptableObject are the same object.
                    m_mat[matIndex].SetColor("_ColorA", new Color(
                        DetailData.MaterialColorA.r * 2f,
                        m_detailScriptableObject.MaterialColorA.g * 2f,
                        m_detailScriptableObject.MaterialColorA.b * 2f,
                        m_detailScriptableObject.MaterialColorA.a));
                    m_mat[matIndex].SetColor("_ColorB", new Color(
                        DetailData.MaterialColorB.r * 2f,
                        m_detailScriptableObject.MaterialColorB.g * 2f,
                        m_detailScriptableObject.MaterialColorB.b * 2f,
                        m_detailScriptableObject.MaterialColorB.a));
                    // Packs the scaled max cell distance into x and the scaled view distance into
                    // z. y and w come straight from the asset.
                    m_mat[matIndex].SetVector("_detailBehaviorData", new Vector4(maxCellDistance,
                        m_detailScriptableObject.OCGJFONKLBJ, viewDistance, m_detailScriptableObject.NKLKDOEPOHG));
                    m_mat[matIndex].renderQueue = m_detailScriptableObject.Materials[matIndex].renderQueue + m_detailScriptableObject.RenderQueueOffset;
                }
            }

            // The z-prime copies use ZprimeShader and sort after the main copies by
            // ZprimeDrawBias.
            if (m_detailScriptableObject.Zprime && m_detailScriptableObject.FNGGHKNMCHH != null)
            {
                m_zPrimeMat = new Material[m_detailScriptableObject.Materials.Length];
                for (Int32 matIndex = 0; matIndex < m_detailScriptableObject.Materials.Length; matIndex++)
                {
                    if (m_detailScriptableObject.Materials[matIndex] != null)
                    {
                        m_zPrimeMat[matIndex] = new Material(m_detailScriptableObject.Materials[matIndex]);
                        m_zPrimeMat[matIndex].shader = DetailData.ZprimeShader;
                        m_zPrimeMat[matIndex].SetColor("_ColorA", new Color(
                            DetailData.MaterialColorA.r * 2f,
                            m_detailScriptableObject.MaterialColorA.g * 2f,
                            m_detailScriptableObject.MaterialColorA.b * 2f,
                            m_detailScriptableObject.MaterialColorA.a));
                        m_zPrimeMat[matIndex].SetColor("_ColorB", new Color(
                            DetailData.MaterialColorB.r * 2f,
                            m_detailScriptableObject.MaterialColorB.g * 2f,
                            m_detailScriptableObject.MaterialColorB.b * 2f,
                            m_detailScriptableObject.MaterialColorB.a));
                        m_zPrimeMat[matIndex].SetVector("_detailBehaviorData", new Vector4(maxCellDistance,
                            m_detailScriptableObject.OCGJFONKLBJ, viewDistance, m_detailScriptableObject.NKLKDOEPOHG));
                        m_zPrimeMat[matIndex].renderQueue = m_zPrimeMat[matIndex].renderQueue +
                                                            m_detailScriptableObject.RenderQueueOffset +
                                                            m_detailScriptableObject.ZprimeDrawBias;
                    }
                }
            }
            else
            {
                // Clears the flag on the asset itself when z-prime cannot be set up. DrawCellData
                // reads this flag to decide whether to run the z-prime pass.
                m_detailScriptableObject.Zprime = false;
            }

            // A pure black debug colour is replaced by a random direction in RGB space scaled to
            // unit length, so (0.3, 0.4, 0) becomes (0.6, 0.8, 0).
            if (m_detailScriptableObject.DebugRayColor.r == 0f && m_detailScriptableObject.DebugRayColor.g == 0f &&
                m_detailScriptableObject.DebugRayColor.b == 0f)
            {
                Vector3 randomColor = new Vector3(Random.value, Random.value, Random.value);
                Vector3 normalizedColor = randomColor.normalized;
                m_detailScriptableObject.DebugRayColor = new Color(normalizedColor.x, normalizedColor.y, normalizedColor.z, 1f);
            }

            // When the value is zero, it is seeded with a random fraction between a quarter and a
            // half of the half-diagonal of a cell's bounds.
            if (m_detailScriptableObject.LCOMPCMDLPM == 0f)
            {
                float magnitude = m_gpuCells[0].CellBounds.extents.magnitude;
                m_detailScriptableObject.LCOMPCMDLPM = magnitude * (Random.value * 0.5f + 0.5f) * 0.5f;
            }

            // The squared length of (0, 0, d) is d². For a 10-unit cube the half-diagonal is about
            // 8.66, so a distance of 50 gives 58.66² ≈ 3441.
            m_maxDistSqr = new Vector3(0f, 0f, maxCellDistance + m_gpuCells[0].CellBounds.extents.magnitude).sqrMagnitude;
            m_maxZprimeDistSqr = new Vector3(0f, 0f, zPrimeDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier + m_gpuCells[0].CellBounds.extents.magnitude).sqrMagnitude;
            m_initSuccessful = true;
            return true;
        }

        /// <summary>
        /// Rebuilds the material copies from the asset, but only in Play mode inside the Editor and
        /// once the tile grid has cells. The z-prime copies are written into the m_zPrimeMat array
        /// allocated by InitGpuPool. In this method, x of _detailBehaviorData is the z-prime
        /// distance and ZprimeDrawBias is subtracted from the queue.
        /// </summary>
        internal void UpdateMaterials()
        {
            if (Application.isPlaying && Application.isEditor)
            {
                if (m_terrainTileData.CameraCells.CellsPerSide != 0)
                {
                    if (m_detailScriptableObject.Materials == null)
                    {
                        return;
                    }

                    Single viewDistance = DetailData.ViewDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
                    Single maxCellDistance = DetailData.MaxCellDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
                    Single zPrimeDistance = DetailData.ZprimeDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;

                    m_mat = new Material[m_detailScriptableObject.Materials.Length];
                    for (Int32 matIndex = 0; matIndex < m_detailScriptableObject.Materials.Length; matIndex++)
                    {
                        if (m_detailScriptableObject.Materials[matIndex] == null)
                        {
                            // Stops at the first null material. Later m_mat entries stay null, and
                            // the z-prime rebuild does not run.
                            return;
                        }

                        m_mat[matIndex] = new Material(m_detailScriptableObject.Materials[matIndex]);
                        m_mat[matIndex].shader = m_detailScriptableObject.Materials[matIndex].shader;
                        m_mat[matIndex].SetColor("_ColorA", new Color(
                            DetailData.MaterialColorA.r * 2f,
                            m_detailScriptableObject.MaterialColorA.g * 2f,
                            m_detailScriptableObject.MaterialColorA.b * 2f,
                            m_detailScriptableObject.MaterialColorA.a));
                        m_mat[matIndex].SetColor("_ColorB", new Color(
                            DetailData.MaterialColorB.r * 2f,
                            m_detailScriptableObject.MaterialColorB.g * 2f,
                            m_detailScriptableObject.MaterialColorB.b * 2f,
                            m_detailScriptableObject.MaterialColorB.a));
                        m_mat[matIndex].SetVector("_detailBehaviorData", new Vector4(maxCellDistance,
                            m_detailScriptableObject.OCGJFONKLBJ, viewDistance, m_detailScriptableObject.NKLKDOEPOHG));
                        m_mat[matIndex].renderQueue = m_detailScriptableObject.Materials[matIndex].renderQueue + m_detailScriptableObject.RenderQueueOffset;
                    }

                    if (m_detailScriptableObject.Zprime && m_detailScriptableObject.FNGGHKNMCHH != null)
                    {
                        for (Int32 matIndex = 0; matIndex < m_detailScriptableObject.Materials.Length; matIndex++)
                        {
                            m_zPrimeMat[matIndex] = new Material(m_detailScriptableObject.Materials[matIndex]);
                            m_zPrimeMat[matIndex].shader = DetailData.ZprimeShader;
                            m_zPrimeMat[matIndex].SetColor("_ColorA", new Color(
                                DetailData.MaterialColorA.r * 2f,
                                m_detailScriptableObject.MaterialColorA.g * 2f,
                                m_detailScriptableObject.MaterialColorA.b * 2f,
                                m_detailScriptableObject.MaterialColorA.a));
                            m_zPrimeMat[matIndex].SetColor("_ColorB", new Color(
                                DetailData.MaterialColorB.r * 2f,
                                m_detailScriptableObject.MaterialColorB.g * 2f,
                                m_detailScriptableObject.MaterialColorB.b * 2f,
                                m_detailScriptableObject.MaterialColorB.a));
                            m_zPrimeMat[matIndex].SetVector("_detailBehaviorData", new Vector4(zPrimeDistance,
                                m_detailScriptableObject.OCGJFONKLBJ, viewDistance, m_detailScriptableObject.NKLKDOEPOHG));
                            m_zPrimeMat[matIndex].renderQueue = m_zPrimeMat[matIndex].renderQueue +
                                                                m_detailScriptableObject.RenderQueueOffset -
                                                                m_detailScriptableObject.ZprimeDrawBias;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the visible sub-cell list. For each active tile cell within range, it walks
        /// that cell's SubCellsPerSide² block of sub-cells and keeps those that lie between the two
        /// distance limits and intersect the frustum.
        /// </summary>
        public void UpdateLocalCameraCells()
        {
            m_localCameraCells.VisibleCellsCounter = -1;
            m_localCameraCells.VisibleCellsBool.SetAll(false);
            CoreCameraCellData tileCells = m_terrainTileData.CameraCells;
            // Cell centres are stored relative to the terrain origin, so the camera is moved into
            // the same space. The origin is added back only for the frustum test.
            Vector3 cameraPosition = m_terrainTileData.ViewCamera.transform.position - m_terrainTileData.CachedTerrainData.Origin;
            Single viewDistance = DetailData.ViewDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
            Single maxCellDistance = DetailData.MaxCellDistance * FloraGlobals.Settings.ObjectGlobalDistanceModifier;
            // The squared length of (x, 0) is just x², the outer limit for a sub-cell centre.
            Single maxDistSqr = new Vector2(maxCellDistance + m_localCameraCells.CellRadius, 0f).sqrMagnitude;
            // If viewDistance is less than CellRadius, the sign makes the inner limit negative, so
            // the lower test always passes. For example, 3 and 5 give (-2)² × -1 = -4.
            Single minDistSign = Mathf.Sign(viewDistance - m_localCameraCells.CellRadius);
            Single minDistSqr = new Vector2(viewDistance - m_localCameraCells.CellRadius, 0f).sqrMagnitude * minDistSign;
            Single tileMaxDistSqr = new Vector2(maxCellDistance + tileCells.CellRadius, 0f).sqrMagnitude;

            // The counters hold the last valid index, not a length, so the bound is inclusive and
            // -1 means empty.
            for (Int32 i = 0; i <= tileCells.ActiveCellsDataCounter; i++)
            {
                // rowIndex equals cellZ, and rowFraction is cellX / CellsPerSide. The first
                // sub-cell below uses both.
                Single cellRow = (float)tileCells.ActiveCellsData[i].CellIndex / (float)tileCells.CellsPerSide;
                Int32 rowIndex = Mathf.FloorToInt(cellRow);
                Single rowFraction = cellRow - rowIndex;
                Int32 cellZ = tileCells.ActiveCellsData[i].CellIndex / tileCells.CellsPerSide;
                Int32 cellX = tileCells.ActiveCellsData[i].CellIndex - cellZ * tileCells.CellsPerSide;

                if ((tileCells.CellCentrePoints[cellX, cellZ] - cameraPosition).sqrMagnitude < tileMaxDistSqr)
                {
                    // The top-left sub-cell of the tile cell, when the local grid has tile
                    // CellsPerSide × SubCellsPerSide cells per side. For a 4-cell tile grid with 2
                    // sub-cells per side, tile cell 6 gives 1·8·2 + 0.5·8 = 20, so its block is
                    // 20, 21, 28 and 29.
                    Int32 firstSubCell = rowIndex * m_localCameraCells.CellsPerSide * DetailData.SubCellsPerSide +
                                         (Int32)(rowFraction * m_localCameraCells.CellsPerSide);
                    for (Int32 subZ = 0; subZ < DetailData.SubCellsPerSide; subZ++)
                    {
                        for (Int32 subX = 0; subX < DetailData.SubCellsPerSide; subX++)
                        {
                            Int32 subCell = firstSubCell + subX + subZ * m_localCameraCells.CellsPerSide;
                            cellZ = subCell / m_localCameraCells.CellsPerSide;
                            cellX = subCell - cellZ * m_localCameraCells.CellsPerSide;
                            Single distSqr = (m_localCameraCells.CellCentrePoints[cellX, cellZ] - cameraPosition).sqrMagnitude;

                            // Both limits are strict and compared as squares, so no square root is
                            // needed.
                            if (distSqr < maxDistSqr && distSqr > minDistSqr)
                            {
                                // The test runs in world space with a sphere of CellRadius scaled
                                // by CellBoundsScale, the same scale used for the draw bounds.
                                if (FrustumSphereTest(m_terrainTileData.FrustumPlanes,
                                        m_localCameraCells.CellCentrePoints[cellX, cellZ] + m_terrainTileData.CachedTerrainData.Origin,
                                        m_localCameraCells.CellRadius * DetailData.CellBoundsScale))
                                {
                                    // Pre-increment, because the counter starts at -1 and ends on
                                    // the last written index.
                                    m_localCameraCells.VisibleCellsCounter++;
                                    m_localCameraCells.VisibleCellsData[m_localCameraCells.VisibleCellsCounter].CellIndex = subCell;
                                    m_localCameraCells.VisibleCellsData[m_localCameraCells.VisibleCellsCounter].DistSqr = distSqr;
                                    m_localCameraCells.VisibleCellsBool.Set(subCell, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure each active cell has a filled slot. A cell is filled when it has never had a
        /// slot, or when its slot now holds another cell. New slots are taken round-robin, so the
        /// oldest fill is overwritten. If there are more active cells than slots, cells filled
        /// earlier in the same call are evicted again.
        /// </summary>
        public void CalculateCellItems(ref int activeCellsLength, ref CoreFloraCellData[] activeCellsData, int overrideIndex = -1)
        {
            if (m_gpuCells == null || activeCellsData == null)
            {
                return;
            }

            for (Int32 i = 0; i <= activeCellsLength; i++)
            {
                // A cell with no slot gets the next one. Its layer comes from overrideIndex unless
                // that is -1.
                if (m_cellToGpuIndex[activeCellsData[i].CellIndex] == -1)
                {
                    IncrementGpuCellCounter();
                    Int32 layer = overrideIndex == -1 ? DetailData.LayerIndex : overrideIndex;
                    FillGpuCell(ref m_localCameraCells, layer, activeCellsData[i].CellIndex, CurrentGpuCellIndex(), false);
                    m_cellToGpuIndex[activeCellsData[i].CellIndex] = CurrentGpuCellIndex();
                    m_gpuCells[CurrentGpuCellIndex()].CellIndex = activeCellsData[i].CellIndex;
                }
                else if (m_gpuCells[m_cellToGpuIndex[activeCellsData[i].CellIndex]].CellIndex != activeCellsData[i].CellIndex)
                {
                    IncrementGpuCellCounter();
                    FillGpuCell(ref m_localCameraCells, DetailData.LayerIndex, activeCellsData[i].CellIndex, CurrentGpuCellIndex(), false);
                    m_cellToGpuIndex[activeCellsData[i].CellIndex] = CurrentGpuCellIndex();
                    m_gpuCells[CurrentGpuCellIndex()].CellIndex = activeCellsData[i].CellIndex;
                }
            }
        }

        /// <summary>
        /// Expects CalculateCellItems to have mapped every active cell first, since the mapping is
        /// used as an array index. A cell is skipped when its slot was reused (Index differs) or
        /// produced no instances (Count is -1).
        /// </summary>
        public void DrawCellData(ref int activeCellsLength, ref CoreFloraCellData[] activeCellsData, bool debugDraw = false)
        {
            if (m_gpuCells == null || activeCellsData == null)
            {
                return;
            }

            if (debugDraw)
            {
                // Debug mode outlines each valid cell's culling bounds and returns without drawing
                // any meshes.
                for (Int32 i = 0; i <= activeCellsLength; i++)
                {
                    Int32 gpuIndex = m_cellToGpuIndex[activeCellsData[i].CellIndex];
                    if (m_gpuCells[gpuIndex].Index == activeCellsData[i].CellIndex && m_gpuCells[gpuIndex].Count != -1)
                    {
                        Gizmos.DrawWireCube(m_gpuCells[gpuIndex].Bounds.center, m_gpuCells[gpuIndex].Bounds.size);
                    }
                }
                return;
            }

            // Loops over materials first and cells second. For each material, the z-prime draws of
            // every cell are issued before its normal draws.
            for (Int32 matIndex = 0; matIndex < m_mat.Length; matIndex++)
            {
                if (m_mat[matIndex] != null)
                {
                    if (DetailData.Zprime)
                    {
                        for (Int32 i = 0; i <= activeCellsLength; i++)
                        {
                            Int32 gpuIndex = m_cellToGpuIndex[activeCellsData[i].CellIndex];
                            if (m_gpuCells[gpuIndex].Index == activeCellsData[i].CellIndex && m_gpuCells[gpuIndex].Count != -1)
                            {
                                // The z-prime pass only covers cells nearer than the squared
                                // z-prime cutoff, and it never casts shadows.
                                if (activeCellsData[i].DistSqr < m_maxZprimeDistSqr)
                                {
                                    // The byte offset matIndex·5·4 picks that material's five
                                    // uints, so material 1 starts at byte 20. A null camera lets
                                    // the draw render in every camera.
                                    Graphics.DrawMeshInstancedIndirect(DetailData.DetailMesh, matIndex, m_zPrimeMat[matIndex],
                                        m_gpuCells[gpuIndex].Bounds, m_gpuCells[gpuIndex].ArgsBuffer, matIndex * 5 * 4,
                                        m_gpuCells[gpuIndex].MaterialProperties, ShadowCastingMode.Off, true, 0, null,
                                        LightProbeUsage.BlendProbes);
                                }
                            }
                        }
                    }

                    for (Int32 i = 0; i <= activeCellsLength; i++)
                    {
                        Int32 gpuIndex = m_cellToGpuIndex[activeCellsData[i].CellIndex];
                        if (m_gpuCells[gpuIndex].Index == activeCellsData[i].CellIndex && m_gpuCells[gpuIndex].Count != -1)
                        {
                            // The normal pass covers every valid cell and uses the asset's shadow
                            // casting mode.
                            Graphics.DrawMeshInstancedIndirect(DetailData.DetailMesh, matIndex, m_mat[matIndex],
                                m_gpuCells[gpuIndex].Bounds, m_gpuCells[gpuIndex].ArgsBuffer, matIndex * 5 * 4,
                                m_gpuCells[gpuIndex].MaterialProperties, DetailData.ShadowCasting, true, 0, null,
                                LightProbeUsage.BlendProbes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Frees both compute buffers of every slot and nulls them, then drops the pool array so
        /// that InitGpuPool can build it again.
        /// </summary>
        internal void ReleaseGpuCells()
        {
            if (m_gpuCells != null && m_gpuCells.Length != 0)
            {
                for (Int32 i = 0; i < m_gpuCells.Length; i++)
                {
                    if (m_gpuCells[i].DetailComputeBuffer != null && m_gpuCells[i].DetailComputeBuffer.IsValid())
                    {
                        m_gpuCells[i].DetailComputeBuffer.Release();
                        m_gpuCells[i].DetailComputeBuffer = null;
                    }

                    if (m_gpuCells[i].ArgsComputeBuffer != null && m_gpuCells[i].ArgsComputeBuffer.IsValid())
                    {
                        m_gpuCells[i].ArgsComputeBuffer.Release();
                        m_gpuCells[i].ArgsComputeBuffer = null;
                    }
                }
            }
            m_gpuCells = null;
        }

        /// <summary>
        /// Finds CoreCameraCellsObjectData on this object or a parent and builds the local grid
        /// from it. Returns false when none is found, which stops InitGpuPool before any
        /// allocation.
        /// </summary>
        private Boolean AssignReferences()
        {
            m_CoreCameraCellsObjectData = GetComponentInParent<CoreCameraCellsObjectData>();
            if (m_CoreCameraCellsObjectData != null)
            {
                CoreFloraTerrainData terrainData = m_terrainTileData.CoreFloraTerrainData;

                // The local grid is initialised with the tile grid's cells per side multiplied by
                // SubCellsPerSide, which is the sizing UpdateLocalCameraCells relies on.
                m_CoreCameraCellsObjectData.InitCells(ref m_localCameraCells,
                    ref terrainData,
                    m_terrainTileData.CameraCells.CellsPerSide * DetailData.SubCellsPerSide);

                m_CoreCameraCellsObjectData.BuildCameraCells(ref m_localCameraCells, ref terrainData);

                m_camToGpuIndexTable = BuildIndexTable(m_terrainTileData.CameraCells.CellsPerSide, DetailData.SubCellsPerSide);
                m_localCameraCells.IsBuilt = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives every one of cellsPerSide² entries subCellCount consecutive integers, starting at
        /// subCellCount times the entry index. With subCellCount 2, entry 3 holds {6, 7}.
        /// </summary>
        private IndexTable[] BuildIndexTable(Int32 cellsPerSide, Int32 subCellCount)
        {
            IndexTable[] table = new IndexTable[cellsPerSide * cellsPerSide];
            for (Int32 i = 0; i < table.Length; i++)
            {
                Int32 firstIndex = subCellCount * i;
                table[i].SubIndex = new Int32[subCellCount];
                for (Int32 j = 0; j < subCellCount; j++)
                {
                    table[i].SubIndex[j] = firstIndex + j;
                }
            }
            return table;
        }

        private void IncrementGpuCellCounter()
        {
            m_gpuCellCounter++;
        }

        /// <summary>
        /// Reduces the running counter modulo the pool size. With 3 slots, counter values 0, 1, 2
        /// and 3 map to slots 0, 1, 2 and 0.
        /// </summary>
        private Int32 CurrentGpuCellIndex()
        {
            return m_gpuCellCounter % m_gpuCellCount;
        }

        /// <summary>
        /// Generates every instance of one cell into m_cpuTempTRS and uploads them to the slot's
        /// buffers. The seed is fixed by BaseSeed, layer and cell index, so refilling a cell with
        /// the same data gives the same layout. Each candidate point on a jittered m_density ×
        /// m_density grid must pass the splat weight test, then MinScale after each of the scale,
        /// noise, height and slope factors.
        /// </summary>
        private void FillGpuCell(ref CoreCameraCellData cameraCells, Int32 layer, Int32 cellIndex, Int32 gpuIndex,
            Boolean forceUpdate = false)
        {
            Int32 lastInstance = -1;
            Vector3 terrainOrigin = m_terrainTileData.CachedTerrainData.Origin;
            Int32 seed = m_detailScriptableObject.BaseSeed + layer + cellIndex;
            m_previousRandomState = Random.state;
            Random.InitState(seed);

            // Only Splat and Detail sources generate instances. Tree and TransformList leave
            // lastInstance at -1, so the slot is marked empty.
            switch (m_detailScriptableObject.SourceDataType)
            {
                case CoreCommonFloraData.SourceDataType.Splat:
                case CoreCommonFloraData.SourceDataType.Detail:

                    // The three components of the terrain's ADCDPJEDDLM are used as its extent
                    // along x, y and z.
                    Single sizeX = m_terrainTileData.CachedTerrainData.ADCDPJEDDLM.x;
                    Single sizeY = m_terrainTileData.CachedTerrainData.ADCDPJEDDLM.y;
                    Single sizeZ = m_terrainTileData.CachedTerrainData.ADCDPJEDDLM.z;
                    Single invSizeX = 1f / sizeX;
                    Single invSizeZ = 1f / sizeZ;

                    // Maps the cell into normalised terrain coordinates as an offset plus a width.
                    // With 8 cells per side, ADCDPJEDDLM 10, sizeX 80 and cellIndex 19, the column
                    // is 3, so uOffset is 0.375 and uScale 0.125. The row is 19/8 = 2, so vOffset
                    // is 0.25.
                    Single uOffset = cellIndex % cameraCells.CellsPerSide * cameraCells.ADCDPJEDDLM * invSizeX;
                    Single uScale = cameraCells.ADCDPJEDDLM * invSizeX;
                    Single vOffset = cellIndex / cameraCells.CellsPerSide * cameraCells.ADCDPJEDDLM * invSizeZ;
                    Single vScale = cameraCells.ADCDPJEDDLM * invSizeZ;

                    // World distance between height samples. A size of 128 with resolution 129
                    // gives 1.
                    Single heightStepX = sizeX / (m_terrainTileData.CachedTerrainData.HeightResolution - 1);
                    Single heightStepZ = sizeZ / (m_terrainTileData.CachedTerrainData.HeightResolution - 1);

                    // First height sample of the cell and how many samples it spans. Column 3 × 10
                    // / 1 gives offset 30, and ceil(10 / 1) gives a count of 10.
                    Int32 heightOffsetX = (Int32)(cellIndex % cameraCells.CellsPerSide * cameraCells.ADCDPJEDDLM / heightStepX);
                    Int32 heightCountX = (Int32)Mathf.Ceil(cameraCells.ADCDPJEDDLM / heightStepX);
                    Int32 heightOffsetZ = (Int32)(cellIndex / cameraCells.CellsPerSide * cameraCells.ADCDPJEDDLM / heightStepZ);
                    Int32 heightCountZ = (Int32)Mathf.Ceil(cameraCells.ADCDPJEDDLM / heightStepZ);

                    CoreCommonFloraData.SourceDataType alphaSource = m_detailScriptableObject.AlphaSource;
                    CoreFloraTerrainData terrainData = m_terrainTileData.CachedTerrainData;
                    // A ref to the weight array picked by AlphaSource. The SplatNormal calls below
                    // read the same array.
                    ref Single[,,] alpha = ref GetAlpha(ref terrainData, alphaSource);
                    Single step = 1f / m_density;

                    for (Int32 row = 0; row < m_density; row++)
                    {
                        for (Int32 column = 0; column < m_density; column++)
                        {
                            // Random offset of up to half a grid step, scaled by JitterScale, so
                            // points do not form a visible lattice.
                            Vector2 jitter = m_detailScriptableObject.JitterScale * step * 0.5f * Random.insideUnitCircle;
                            // Keeps the jittered point inside the cell and just off its exact
                            // edges.
                            Single u = Mathf.Clamp(column * step + jitter.x, 0.00001f, 0.99999f);
                            Single v = Mathf.Clamp(row * step + jitter.y, 0.00001f, 0.99999f);

                            // Converts to the weight map's grid. With u 0.5 in the example cell
                            // and a 513-wide map, (0.5·0.125 + 0.375)·512 = 224, so index 224 with
                            // lerp 0.
                            Single alphaX = (u * uScale + uOffset) * (alpha.GetLength(0) - 1);
                            Int32 alphaIndexX = (Int32)alphaX;
                            Single alphaLerpX = alphaX - alphaIndexX;

                            Single alphaZ = (v * vScale + vOffset) * (alpha.GetLength(1) - 1);
                            Int32 alphaIndexZ = (Int32)alphaZ;
                            Single alphaLerpZ = alphaZ - alphaIndexZ;

                            Single weight = BilinearSample(ref alpha, alphaLerpZ, alphaLerpX, alphaIndexZ, alphaIndexX, layer);

                            // Points whose weight for this layer is below 0.01 get no instance and
                            // use no further random numbers.
                            if (!(weight < 0.01))
                            {
                                // Base scale is the curve at the weight times a random factor,
                                // floored at zero. Points below MinScale are dropped.
                                Single curveScale = m_detailScriptableObject.WeightScaleCurve.Evaluate(weight);
                                Single randomScale = Random.Range(m_detailScriptableObject.RandomScaleMin, m_detailScriptableObject.RandomScaleMax);
                                Single scale = Mathf.Max(curveScale * randomScale, 0f);

                                if (!(scale < m_detailScriptableObject.MinScale))
                                {
                                    // Position in the cell's height samples. With u 0.55 and 10
                                    // samples, the index is 5 and the lerp 0.5, plus the offset of
                                    // 30, giving 35.
                                    Int32 heightX = (Int32)(u * heightCountX);
                                    Single heightLerpX = u * heightCountX - heightX;
                                    heightX += heightOffsetX;

                                    Int32 heightZ = (Int32)(v * heightCountZ);
                                    Single heightLerpZ = v * heightCountZ - heightZ;
                                    heightZ += heightOffsetZ;

                                    Single noise = 0f;

                                    if (m_detailScriptableObject.NoiseEnabled)
                                    {
                                        // Samples Perlin noise at the terrain-local position times
                                        // NoiseFrequency. The raw noise value is kept for
                                        // NoiseNormal.
                                        Single noiseX = (heightX + heightLerpX) * heightStepX * m_detailScriptableObject.NoiseFrequency;
                                        Single noiseZ = (heightZ + heightLerpZ) * heightStepZ * m_detailScriptableObject.NoiseFrequency;
                                        noise = Mathf.PerlinNoise(noiseX, noiseZ);

                                        // Remaps the noise into 0..1. Noise 0.6 with multiplier 2
                                        // and offset -0.5 gives 0.7.
                                        Single noiseFactor = Mathf.Clamp01(noise * m_detailScriptableObject.NoiseFactorMultiplier + m_detailScriptableObject.NoiseFactorOffset);

                                        if (m_detailScriptableObject.FlipNoise)
                                        {
                                            noiseFactor = 1f - noiseFactor;
                                        }

                                        scale *= noiseFactor;

                                        if (scale < m_detailScriptableObject.MinScale)
                                        {
                                            continue;
                                        }
                                    }

                                    // Height stays normalised here. It is multiplied by sizeY only
                                    // for the position and the normals.
                                    Single height = BilinearSample(ref terrainData.Height, heightLerpZ, heightLerpX, heightZ, heightX);

                                    if (m_detailScriptableObject.HeightScaleEnabled)
                                    {
                                        scale *= m_detailScriptableObject.HeightScaleCurve.Evaluate(height);

                                        if (scale < m_detailScriptableObject.MinScale)
                                        {
                                            continue;
                                        }
                                    }

                                    // The normal is not normalised, so its length depends on the
                                    // slope scale.
                                    Vector3 normal = HeightNormal(u, heightCountX, heightOffsetX, heightX, heightLerpX,
                                        v, heightCountZ, heightOffsetZ, heightZ, heightLerpZ, height, sizeX,
                                        sizeY, sizeZ, ref terrainData.Height);

                                    if (m_detailScriptableObject.SlopeScaleEnabled)
                                    {
                                        // The curve takes the cosine of the tilt: 1 on flat
                                        // ground, 0 on a vertical face.
                                        scale *= m_detailScriptableObject.SlopeScaleCurve.Evaluate(Vector3.Dot(normal.normalized, Vector3.up));
                                        if (scale < m_detailScriptableObject.MinScale)
                                        {
                                            continue;
                                        }
                                    }

                                    // Local offset in the cell plus the cell's start, rounded down
                                    // to whole height steps. In the example, 0.55·10 + 30·1 =
                                    // 35.5, before the terrain origin is added.
                                    Vector3 position = new Vector3(u * cameraCells.ADCDPJEDDLM + heightOffsetX * heightStepX, height * sizeY, v * cameraCells.ADCDPJEDDLM + heightOffsetZ * heightStepZ);
                                    position += terrainOrigin;

                                    Quaternion rotation;

                                    // Builds a downhill direction by removing from straight down
                                    // its component along the chosen slope vector. The slope is
                                    // scaled by 1 / (0.001 × ADCDPJEDDLM).
                                    if (m_detailScriptableObject.SlopeRotationEnabled)
                                    {
                                        Vector3 slope;
                                        Vector3 downhill = Vector3.down;

                                        switch (m_detailScriptableObject.SlopeSource)
                                        {
                                            case SlopeType.Splat:
                                                slope = SplatNormal(u, uScale, uOffset, alphaIndexX, alphaLerpX, v,
                                                    vScale, vOffset, alphaIndexZ, alphaLerpZ, weight, sizeX,
                                                    sizeY, ref alpha, layer) * (1f / (0.001f * cameraCells.ADCDPJEDDLM));

                                                downhill = Vector3.down - Vector3.Dot(Vector3.down, slope) * slope;
                                                break;
                                            case SlopeType.Noise:
                                                if (m_detailScriptableObject.NoiseEnabled)
                                                {
                                                    slope = NoiseNormal(heightStepX, heightX, heightLerpX, heightStepZ, heightZ,
                                                        heightLerpZ, noise, sizeX, sizeY) * (1f / (0.001f * cameraCells.ADCDPJEDDLM));
                                                    downhill = Vector3.down - Vector3.Dot(Vector3.down, slope) * slope;
                                                }
                                                else
                                                {
                                                    slope = normal * (1f / (0.001f * cameraCells.ADCDPJEDDLM));
                                                    downhill = Vector3.down - Vector3.Dot(Vector3.down, slope) * slope;
                                                }
                                                break;
                                            default:
                                                slope = normal * (1f / (0.001f * cameraCells.ADCDPJEDDLM));
                                                downhill = Vector3.down - Vector3.Dot(Vector3.down, slope) * slope;
                                                break;
                                        }

                                        // Tilts the instance toward the normal, blended toward
                                        // upright by NormalToUpBlend, where 0 means fully along
                                        // the normal. It then turns it from forward toward the
                                        // horizontal downhill direction by ForwardToDownhillBlend,
                                        // and finally adds the yaw.
                                        rotation = Quaternion.FromToRotation(Vector3.up, Vector3.Slerp(normal, Vector3.up, m_detailScriptableObject.NormalToUpBlend));
                                        rotation *= Quaternion.LookRotation(Vector3.Slerp(Vector3.forward, new Vector3(downhill.x, 0f, downhill.z), m_detailScriptableObject.ForwardToDownhillBlend), Vector3.up);
                                        // Random yaw in -180..180 times RandomYawScale plus
                                        // YawOffset. A scale of 0.5 limits the yaw to ±90.
                                        rotation *= Quaternion.Euler(0f, Random.Range(-180f, 180f) * m_detailScriptableObject.RandomYawScale + m_detailScriptableObject.YawOffset, 0f);
                                    }
                                    else
                                    {
                                        // Without slope rotation the instance is aligned fully to
                                        // the normal, with the same yaw term.
                                        rotation = Quaternion.FromToRotation(Vector3.up, normal)
                                                   * Quaternion.Euler(0f, Random.Range(-180f, 180f) * m_detailScriptableObject.RandomYawScale + m_detailScriptableObject.YawOffset, 0f);
                                    }

                                    Vector3 scaleVector = Vector3.one * scale;

                                    // Pre-increment from -1. At most m_density² points exist, so
                                    // the index stays inside the scratch array.
                                    lastInstance++;

                                    m_cpuTempTRS[lastInstance].ObjectToWorld = Matrix4x4.TRS(position, rotation, scaleVector);
                                    // The inverse is taken before m30 is changed below, so it
                                    // belongs to the true TRS.
                                    m_cpuTempTRS[lastInstance].WorldToObject = m_cpuTempTRS[lastInstance].Obj2World.inverse;

                                    // Stores a 0..1 value in the bottom-row slot of the matrix.
                                    // The curve reads the scale with the random factor divided
                                    // out, then noise is added. A curve scale of 0.8 and a random
                                    // factor of 1.2 give 0.96 / 1.2 = 0.8.
                                    m_cpuTempTRS[lastInstance].Obj2World.m30 = Mathf.Clamp01(m_detailScriptableObject.InstanceValueCurve.Evaluate(
                                        scale * (1f / randomScale)) + Random.Range(-m_detailScriptableObject.InstanceValueNoise, m_detailScriptableObject.InstanceValueNoise));

                                    // Draws normals only during Play mode in the Editor, with rays
                                    // that last 10 seconds.
                                    if (Application.isPlaying && Application.isEditor && cameraCells.CellsPerSide != 0 && m_detailScriptableObject.DrawDebugRays)
                                    {
                                        Debug.DrawRay(position, normal.normalized * scale, m_detailScriptableObject.DebugRayColor, 10f);
                                    }
                                }
                            }
                        }

                        // The local copy, whose arrays were used by ref, is stored back to
                        // CachedTerrainData after every row.
                        m_terrainTileData.CachedTerrainData = terrainData;
                    }
                    break;
                case CoreCommonFloraData.SourceDataType.Tree:
                    break;
                case CoreCommonFloraData.SourceDataType.TransformList:
                    break;
            }

            if (lastInstance > -1)
            {
                // The same instance count goes into every material's block before the shared
                // argument array is uploaded. For 37 instances, entries 1 and 6 both become 37.
                m_gpuCells[gpuIndex].Count = lastInstance + 1;

                for (Int32 matIndex = 0; matIndex < m_mat.Length; matIndex++)
                {
                    m_indirectArgs[1 + matIndex * 5] = (UInt32)(lastInstance + 1);
                }

                Int32 cellX = cellIndex % cameraCells.CellsPerSide;
                Int32 cellZ = cellIndex / cameraCells.CellsPerSide;

                // Centres the fixed-size culling bounds on the cell in world space.
                m_gpuCells[gpuIndex].Bounds.center = cameraCells.CellCentrePoints[cellX, cellZ] + terrainOrigin;
                m_gpuCells[gpuIndex].ArgsComputeBuffer.SetData(m_indirectArgs);
                // Copies only the first lastInstance + 1 entries, so entries left over from
                // earlier, larger fills are not drawn.
                m_gpuCells[gpuIndex].DetailComputeBuffer.SetData(m_cpuTempTRS, 0, 0, lastInstance + 1);
                // Binds the instance buffer under the name detailBuffer in the slot's own property
                // block, which DrawCellData passes with each draw.
                m_gpuCells[gpuIndex].MaterialProperties.SetBuffer("detailBuffer", m_gpuCells[gpuIndex].DetailComputeBuffer);
            }
            else
            {
                // Marks the slot empty so DrawCellData skips it. Its buffers keep their old
                // contents.
                m_gpuCells[gpuIndex].CellCount = -1;
            }
            // Puts back the Random state saved before seeding.
            Random.state = m_previousRandomState;
        }

        /// <summary>
        /// Finite-difference normal of the Perlin noise field, treating noise as height. The noise
        /// is sampled a step of 0.001 × ADCDPJEDDLM further along x and along z, and the rises are
        /// scaled by multiplierX and multiplierZ. For a flat field the tangents are (d, 0, 0) and
        /// (0, 0, d), and their cross product is (0, d², 0), pointing up.
        /// </summary>
        private Vector3 NoiseNormal(float stepX, int heightX, float heightLerpX, float stepZ, int heightZ,
            float heightLerpZ, float noise, float multiplierX, float multiplierZ)
        {
            Single px = (heightX + heightLerpX) * stepX * m_detailScriptableObject.NoiseFrequency;
            Single pz = (heightZ + heightLerpZ) * stepZ * m_detailScriptableObject.NoiseFrequency;

            Single heightLeftRight = Mathf.PerlinNoise(px + 0.001f * m_localCameraCells.ADCDPJEDDLM, pz);
            Single heightFrontBack = Mathf.PerlinNoise(px, pz + 0.001f * m_localCameraCells.ADCDPJEDDLM);

            Vector3 tangentX = new Vector3(0.001f * m_localCameraCells.ADCDPJEDDLM, (heightLeftRight - noise) * multiplierX, 0f);
            Vector3 tangentZ = new Vector3(0f, (heightFrontBack - noise) * multiplierZ, 0.001f * m_localCameraCells.ADCDPJEDDLM);
            Vector3 normal = Vector3.Cross(tangentZ, tangentX);

            // FlipNoise reverses the whole normal, in step with the inverted noise factor used for
            // scale.
            if (m_detailScriptableObject.FlipNoise)
            {
                normal = -normal;
            }

            return normal;
        }

        /// <summary>
        /// Height normal from forward differences. u and v move by 0.001 of the cell, are mapped
        /// back onto the height grid, and are sampled with the same lerp on the other axis. With u
        /// 0.55, 10 samples and offset 30, this gives 0.551·10 + 30 = 35.51, so index 35 and lerp
        /// 0.51.
        /// </summary>
        private Vector3 HeightNormal(float u, float cellsX, int offsetX, int heightX, float heightLerpX, float v, float cellsZ,
            int offsetZ, int heightZ, float heightLerpZ, float height, float sizeX, float sizeY, float sizeZ, ref Single[,] heights)
        {
            Single px = (u + 0.001f) * cellsX + offsetX;
            Int32 i = (Int32)px;
            Single xLerp = px - i;
            Single heightLeftRight = BilinearSample(ref heights, heightLerpZ, xLerp, heightZ, i);

            Single pz = (v + 0.001f) * cellsZ + offsetZ;
            Int32 j = (Int32)pz;
            Single zLerp = pz - j;
            Single heightFrontBack = BilinearSample(ref heights, zLerp, heightLerpX, j, heightX);

            // Rises are in world units through sizeY, and the run is 0.001 × the local grid's
            // ADCDPJEDDLM. The cross product order gives an upward normal on flat ground.
            Vector3 tangentX = new Vector3(0.001f * m_localCameraCells.ADCDPJEDDLM, (heightLeftRight - height) * sizeY, 0f);
            Vector3 tangentZ = new Vector3(0f, (heightFrontBack - height) * sizeY, 0.001f * m_localCameraCells.ADCDPJEDDLM);
            return Vector3.Cross(tangentZ, tangentX);
        }

        /// <summary>
        /// Same construction as HeightNormal, but on the layer's splat weights: the weight is
        /// treated as height, and the rises are scaled by multiplierX and multiplierZ.
        /// </summary>
        private Vector3 SplatNormal(float u, float uScale, float uOffset, int alphaIndexX, float alphaLerpX, float v, float vScale,
            float vOffset, int alphaIndexZ, float alphaLerpZ, float weight, float multiplierX, float multiplierZ, ref Single[,,] alpha, int layer)
        {
            Single px = ((u + 0.001f) * uScale + uOffset) * (alpha.GetLength(0) - 1);
            Int32 i = (Int32)px;
            Single xLerp = px - i;
            Single weightLeftRight = BilinearSample(ref alpha, alphaLerpZ, xLerp, alphaIndexZ, i, layer);

            Single pz = ((v + 0.001f) * vScale + vOffset) * (alpha.GetLength(1) - 1);
            Int32 j = (Int32)pz;
            Single zLerp = pz - j;
            Single weightFrontBack = BilinearSample(ref alpha, zLerp, alphaLerpX, j, alphaIndexX, layer);

            Vector3 tangentX = new Vector3(0.001f * m_localCameraCells.ADCDPJEDDLM, (weightLeftRight - weight) * multiplierX, 0f);
            Vector3 tangentZ = new Vector3(0f, (weightFrontBack - weight) * multiplierZ, 0.001f * m_localCameraCells.ADCDPJEDDLM);
            return Vector3.Cross(tangentZ, tangentX);
        }
    }
}
