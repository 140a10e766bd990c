/*
 * Data() passes a stored byte blob, an index table and an integer key to the Unity Purchasing
 * security helper and returns the bytes it rebuilds. IsPopulated is fixed at true, so the null
 * branch is not taken.
 */
using System;
using UnityEngine.Purchasing.Security;

namespace EvleNor
{
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("UExBQ0VIT0xERVI=");
        private static int[] order = new int[] { 5,13,13,3,9,13,7,7,11,13,10,13,13,13,14 };
        private static int key = 63;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	if (!IsPopulated) {
        		return null;
        	}
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
