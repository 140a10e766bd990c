using System;

using UnityEngine;

namespace EvleNor.Helpers
{
    public static class TransformEx
    {
        /// <summary>
        /// Pre-order depth-first search that checks the node itself first and returns the first
        /// match, or null if nothing matches.
        /// </summary>
        public static Transform FindRecursively(this Transform transform, Func<Transform, bool> query)
        {
            // this is a test in the depth-first search of the transform tree
            if (query(transform))
                return transform;

            for (int i = 0; i < transform.childCount; i++)
            {
                var result = transform.GetChild(i).FindRecursively(query);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
