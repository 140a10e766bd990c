/*
 * Holds the settings that tie flora rendering to one Unity terrain: terrain, camera, grid density,
 * draw distance and a frustum plane buffer. It also supplies helpers that cull the terrain against
 * a camera frustum, test squared distances, choose a camera, and copy the terrain's detail layers
 * and tree instances into arrays. Each public method only forwards to an internal method of the
 * same class. ReadTrees sorts trees into a square grid whose side length is the integer value of
 * BaselineCellDensity, with one bucket per cell and per tree prototype.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenneDor.Flora
{
    [Serializable]
    public partial class CoreFloraTerrainTileObjectData : CoreCommonFloraData
    {
        [SerializeField] protected bool m_drawDebugInfo;

        /// <summary>
        /// Cast to int in ReadTrees, where the enum's numeric value is the number of grid cells per
        /// side.
        /// </summary>
        [SerializeField] protected CellDensity m_baselineCellDensity = CellDensity.Sixteen;

        [SerializeField] protected FloraTerrainType m_terrainType;

        [SerializeField] protected Terrain m_unityTerrain;

        [SerializeField] protected CoreFloraTerrainData m_CoreFloraTerrainData;

        [SerializeField] protected float m_maximumDrawDistance = 100;

        protected Camera m_detailCamera;

        [SerializeField]
        protected CoreCameraCellData m_cameraCellData;
        
        /// <summary>
        /// Six entries match the six frustum planes that CalculateFrustumPlanes fills, so this
        /// buffer can be reused across BoundsTest calls instead of allocating each time.
        /// </summary>
        private Plane[] m_cFPlanes = new Plane[6];

        public CellDensity BaselineCellDensity
        {
            get { return m_baselineCellDensity;}
            set { m_baselineCellDensity = value;}
        }

        public Camera DetailCamera
        {
            get { return m_detailCamera;}
            set { m_detailCamera = value;}
        }

        public FloraTerrainType TerrainType
        {
            get { return m_terrainType;}
            set { m_terrainType = value;}
        }

        public Terrain UnityTerrain
        {
            get { return m_unityTerrain;}
            set { m_unityTerrain = value;}
        }

        public CoreCameraCellData CameraCellData
        {
            get { return m_cameraCellData;}
            set { m_cameraCellData = value;}
        }

        public bool DrawDebugInfo
        {
            get { return m_drawDebugInfo;}
            set { m_drawDebugInfo = value;}
        }

        public Plane[] cFPlanes
        {
            get { return m_cFPlanes; }
            set { m_cFPlanes = value; }
        }

        public CoreFloraTerrainData CoreFloraTerrainData
        {
            get { return m_CoreFloraTerrainData; }
            set { m_CoreFloraTerrainData = value; }
        }

        public float MaximumDrawDistance
        {
            get { return m_maximumDrawDistance; }
            set { m_maximumDrawDistance = value; }
        }
        public bool BoundsTest( Camera cam, Plane[] planes )
        {
            return TestTerrainBounds( cam, planes );
        }

        public bool DistanceTest( float distSqr, Vector3 posA, Vector3 posB )
        {
            return TestDistance( distSqr, posA, posB );
        }

        public bool FindCamera()
        {
            return LocateCamera();
        }

        public void CaptureUnityTerrain( ref Terrain terrain, ref CoreFloraTerrainData pwTerrainData )
        {
            CacheUnityTerrain( ref terrain, ref pwTerrainData );
        }

        public float[,,] GetDetailMaps( TerrainData terrainData )
        {
            return ReadDetailMaps(terrainData);
        }

        public Matrix4x4[,,][] GetTrees( Terrain terrain )
        {
            return ReadTrees( terrain );
        }

        internal bool TestTerrainBounds( Camera camera, Plane[] planes )
        {
            // Overwrites the caller's array in place, so it must hold six planes; the bounds
            // tested come from m_CoreFloraTerrainData, which must be assigned first.
            GeometryUtility.CalculateFrustumPlanes( camera, planes );
            return GeometryUtility.TestPlanesAABB( planes, m_CoreFloraTerrainData.CullingBounds );
        }

        internal bool TestDistance(float distSqr, Vector3 posA, Vector3 posB)
        {
            // Squared lengths avoid a square root, so callers must pass an already squared limit;
            // a 100 metre draw distance becomes 10000.
            return (posA - posB).sqrMagnitude <= distSqr;
        }

        internal bool LocateCamera()
        {
            // Lookup order is the camera already assigned, then Camera.main, then any Camera found
            // in the scene.
            bool flag = m_detailCamera != null;
            if ( m_detailCamera == null ) {
                m_detailCamera = Camera.main;
                flag = true;
            }
            if ( m_detailCamera == null ) {
                m_detailCamera = UnityEngine.Object.FindObjectOfType<Camera>();
            }
            return flag;
        }

        internal float[,,] ReadDetailMaps(TerrainData terrainDataParams)
        {
            // Laid out as [detailWidth, detailHeight, prototype], with each integer density copied
            // into a float.
            float[,,] detailMaps = new float[terrainDataParams.detailWidth, terrainDataParams.detailHeight, terrainDataParams.detailPrototypes.Length];
            for ( int num = 0; num < terrainDataParams.detailPrototypes.Length; num++ ) {
                // Reads the whole layer from the origin, once per detail prototype.
                int[,] detailLayer = terrainDataParams.GetDetailLayer( 0, 0, terrainDataParams.detailWidth, terrainDataParams.detailHeight, num );
                for ( int u = 0; u < terrainDataParams.detailHeight; u++ ) {
                    for ( int v = 0; v < terrainDataParams.detailWidth; v++ ) {
                        detailMaps[v, u, num] = detailLayer[v, u];
                    }
                }
            }
            return detailMaps;
        }

        internal Matrix4x4[,,][] ReadTrees( Terrain terrain )
        {
            TerrainData terrainData = terrain.terrainData;
            int baselineCellDensity = (int)m_baselineCellDensity;
            List<Matrix4x4>[,,] array = new List<Matrix4x4>[baselineCellDensity, baselineCellDensity, terrainData.treePrototypes.Length];
            // Every cell and prototype gets an empty list up front, so Add never meets null and
            // cells without trees end up as zero-length arrays.
            for ( int i = 0; i < array.GetLength( 2 ); i++ ) {
                for ( int j = 0; j < array.GetLength( 1 ); j++ ) {
                    for ( int k = 0; k < array.GetLength( 0 ); k++ ) {
                        array[k, j, i] = new List<Matrix4x4>();
                    }
                }
            }
            foreach ( TreeInstance treeInstance in terrainData.treeInstances ) {
                TreeInstance treeInstance2 = treeInstance;
                // Tree positions are normalised to 0..1, so scaling by the density gives a cell
                // coordinate; with 16 cells, x = 0.53 gives 8.48, which is cell 8.
                float num = treeInstance2.position.x * baselineCellDensity;
                float num2 = treeInstance2.position.z * baselineCellDensity;
                // The clamp keeps a tree at exactly 1.0 (16.0) inside the last cell, 15, rather
                // than one past the array.
                num = Mathf.Clamp( num, 0f, baselineCellDensity - 1 );
                num2 = Mathf.Clamp( num2, 0f, baselineCellDensity - 1 );
                // World position is the normalised position scaled by the terrain size, then
                // offset by the terrain's origin.
                Vector3 pos = Vector3.Scale( treeInstance2.position, terrainData.size ) + terrain.transform.position;
                // The tree rotation is in radians and turns about the Y axis only; 57.29578
                // converts it to the degrees that Euler expects.
                Quaternion quaternion = Quaternion.Euler( 0f, 57.29578f * treeInstance2.rotation, 0f );
                // Width scale drives both horizontal axes and height scale drives Y.
                Vector3 s = new Vector3( treeInstance2.widthScale, treeInstance2.heightScale, treeInstance2.widthScale );
                Matrix4x4 item = Matrix4x4.TRS( pos, quaternion, s );
                // prototypeIndex must lie below treePrototypes.Length, or this index throws.
                array[(int)num, (int)num2, treeInstance2.prototypeIndex].Add( item );
            }
            // Each cell and prototype becomes a fixed array of transform matrices, built from the
            // lists above.
            Matrix4x4[,,][] array2 = new Matrix4x4[baselineCellDensity, baselineCellDensity, terrainData.treePrototypes.Length][];
            for ( int l = 0; l < array.GetLength( 2 ); l++ ) {
                for ( int m = 0; m < array.GetLength( 1 ); m++ ) {
                    for ( int n = 0; n < array.GetLength( 0 ); n++ ) {
                        array2[n, m, l] = array[n, m, l].ToArray();
                    }
                }
            }
            return array2;
        }
    }
}
