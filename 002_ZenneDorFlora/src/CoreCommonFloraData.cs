/*
 * Shared helpers for flora placement: frustum plane extraction with sphere culling, and bilinear
 * sampling of terrain maps. CalculateFrustumPlanes fills a caller-owned array, which
 * FrustumSphereTest then tests bounding spheres against. The plane-extraction delegate is built by
 * reflection on first use and cached in a static field shared by every instance. The sampling
 * methods blend a cell with its +1 neighbours on both axes, and GetAlpha picks which terrain map
 * to sample, returned by reference.
 */
using System;
using System.Reflection;
using UnityEngine;
namespace ZenneDor.Flora
{
    public class CoreCommonFloraData : MonoBehaviour
    {
        /// <summary>
        /// Null until the first CalculateFrustumPlanes call builds it; later calls reuse it.
        /// </summary>
        static Action<Plane[], Matrix4x4> _calculateFrustumPlanes_Imp; //Faster version of GeometryUtility.CalculateFrustumPlanes

        public enum CellDensity { Two = 2, Four = 4, Eight = 8, Sixteen = 16, ThirtyTwo = 32, SixtyFour = 64 }
        public enum SourceDataType { Splat, Detail, Tree, TransformList }

        #region "Frustum Culling"
        public bool FrustumSphereTest(Plane[] planes, Vector3 point, float fRadius)
		{
			return SphereInsidePlanes(planes, point, fRadius);
		}
		public void CalculateFrustumPlanes(Plane[] planes, Matrix4x4 worldToProjectMatrix)
		{
			if (planes == null)
				throw new System.ArgumentNullException("planes");
			// Six planes are written, so a shorter array is rejected before any reflection work.
			if (planes.Length < 6)
				throw new System.ArgumentException("Output array must be at least 6 in length.", "planes");
			if (_calculateFrustumPlanes_Imp == null)
			{
				// Looks up the non-public static method by exact parameter types; an absent method
				// gives null and throws below.
				var method = typeof(GeometryUtility).GetMethod("Internal_ExtractPlanes", BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Plane[]), typeof(Matrix4x4) }, null);
				if(method == null)
					throw new Exception("Failed to reflect internal method. Your Unity version may not contain the presumed named method in GeometryUtility.");
				_calculateFrustumPlanes_Imp = Delegate.CreateDelegate(typeof(Action<Plane[], Matrix4x4>), method) as Action<Plane[], Matrix4x4>;
				if(_calculateFrustumPlanes_Imp == null)
					throw new Exception("Failed to reflect internal method. Your Unity version may not contain the presumed named method in GeometryUtility.");
			}
			_calculateFrustumPlanes_Imp(planes, worldToProjectMatrix);
		}
		public void CalculateFrustumPlanes(Plane[] planes, Camera camera)
		{
			// A null camera leaves the planes array untouched rather than throwing.
			if (camera != null)
				CalculateFrustumPlanes(planes, camera.projectionMatrix * camera.worldToCameraMatrix);
		}

        internal bool SphereInsidePlanes(Plane[] planes, Vector3 point, float fRadius)
		{
            // Only the first four planes are checked, which in Unity's order are left, right,
            // bottom and top. Near and far are skipped, so spheres beyond the far plane still
            // pass.
            for (int i = 0; i < 4; i++)
			{
				var val = planes[i].GetDistanceToPoint(point);
                // A sphere is rejected only when it lies fully behind a plane: distance -3 with
                // radius 2 fails, distance -1.5 passes.
                if ((double)val < -(double)fRadius)
                    return false;
            }
            return true;
        }
        #endregion
        #region "Data"
        /// <summary>
        /// Width and Height only mirror the texture size fields.
        /// </summary>
        public struct CustomTextureData
        {
            public Vector4 CustomTextureTransforms;
            public int CustomTextureWidth;
            public int CustomTextureHeight;
            public int CustomTargetChannel;
            public float[,] Custom;

            internal int Height
            {
                get { return CustomTextureHeight; }
            }

            internal int Width
            {
                get { return CustomTextureWidth; }
            }
        }
        public float BilinearSample(ref float[,] data, float fractionX, float fractionY, int integerX, int integerY)
		{
            return BilinearInterpolate(ref data, fractionX, fractionY, integerX, integerY);
		}

        public float BilinearSample(ref float[,,] data, float fractionX, float fractionY, int integerX, int integerY, int layer = 0)
		{
            return BilinearInterpolate(ref data, fractionX, fractionY, integerX, integerY, layer);
		}

        public ref float[,,] GetAlpha(ref CoreFloraTerrainData terrainData, CoreCommonFloraData.SourceDataType type)
        {
            return ref SelectAlphaMap(ref terrainData, type);
        }

        /// <summary>
        /// Example: fractionX 0.25 and fractionY 0.5 weight each left corner by 0.375 and each
        /// right corner by 0.125. There is no guard, so integerX+1 or integerY+1 past the array
        /// bounds throws.
        /// </summary>
        internal float BilinearInterpolate(ref float[,] data, float fractionX, float fractionY, int integerX, int integerY)
            => (1f - fractionX) * ((1f - fractionY) * data[integerX, integerY] + fractionY * data[integerX, integerY + 1]) + fractionX * ((1f - fractionY) * data[integerX + 1, integerY] + fractionY * data[integerX + 1, integerY + 1]);

        internal float BilinearInterpolate(ref float[,,] data, float fractionX, float fractionY, int integerX, int integerY, int layer = 0)
        {
            // Any failure, including an out-of-range index at the map edge, yields 0 instead of
            // throwing.
            try
            {
                return (1f - fractionX) * ((1f - fractionY) * data[integerX, integerY, layer] + fractionY * data[integerX, integerY + 1, layer]) + fractionX * ((1f - fractionY) * data[integerX + 1, integerY, layer] + fractionY * data[integerX + 1, integerY + 1, layer]);
            }
            catch (System.Exception)
            {
                return 0f;
            }
        }

        /// <summary>
        /// Every type except Detail, including Tree and TransformList, maps to Splat. Writes
        /// through the returned reference change the terrain data's field.
        /// </summary>
        internal ref float[,,] SelectAlphaMap(ref CoreFloraTerrainData terrainData, CoreCommonFloraData.SourceDataType type)
        {
            if (type == SourceDataType.Detail)
                return ref terrainData.Detail;
            return ref terrainData.Splat;
        }
        #endregion
    }
}
