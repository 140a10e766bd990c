/*
 * Parses a top-level JSON array with JsonUtility by wrapping it as an object's array field, e.g.
 * [1,2] becomes { "array": [1,2]}.
 */
using UnityEngine;

namespace EvleNor.Helpers
{
    public class JsonHelper
    {
        public static T[] getJsonArray<T>(string json)
        {
            string newJson = "{ \"array\": " + json + "}";
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(newJson);
            return wrapper.array;
        }

        [System.Serializable]
        private class Wrapper<T>
        {
            public T[] array;
        }
    }
}
