/*
 * Keeps a packed byte payload for the Unity purchasing security library and hands out the unpacked
 * bytes through Data(), which passes the Base64-decoded bytes, the order table and the key to the
 * library's unpacking routine.
 */
using System;
using UnityEngine.Purchasing.Security;

namespace EvleNor {
	public class AppleTangle {
		
		/// <summary>
		/// Decoded from Base64 once, when the class is first used; the string must stay valid
		/// Base64 or the type's static initialization fails.
		/// </summary>
		private static byte[] data = System.Convert.FromBase64String("xxd8+1MA23FRlfwrDbRbgUNTA/8+jAq1PowNra4NDA8MDA8MPgMIB7s0o/oBAA6cBb8vGCB62zID1WwYemZhfGd6dz8YPhoIDVsKDR0DT34gTqj5SUNxBlA+EQgNWxMtChY+GH5iay5cYWF6Lk1PPhAZAz44Pjo8LmFoLnpmay56ZmtgLm9+fmJnbW8Rn9UQSV7lC+NQd4oj5TisWUJb4nFPppb338RokiplH96tteoVJM0RuRWznUwqHCTJARO4Q5JQbcZFjhkq7OXfuX7RAUvvKcT/Y3bj6bsZGQZQPowPHwgNWxMuCowPBj6MDwo+dy5vfX17Y2t9Lm9tbWt+em9gbWsoPioIDVsKBR0TT35+YmsuTWt8egMIBySIRoj5Aw8PCwsODYwPDw5SAZMz/SVHJhTG8MC7twDXUBLYxTMIPgEIDVsTHQ8P8QoLPg0PD/E+E85tPXn5NAkiWOXUAS8A1LR9F0G7eXkgb35+YmsgbWFjIW9+fmJrbW9+YmsuTWt8emdoZ21vemdhYC5Pe0twEUJlXphPh8p6bAUejU+JPYSPvz5W4lQKPIJmvYET0Gt98WlQa7IJ4nM3jYVdLt02yr+xlEEEZfEl8mxiay59em9gam98ai56a3xjfS5vhReH0PdFYvsJpSw+DOYWMPZeB90KCB0MW10/HT4fCA1bCgQdBE9+fi5NTz6MDyw+AwgHJIhGiPkDDw8Pjhol3mdJmngH8PplgyBOqPlJQ3F8b216Z21rLn16b3prY2tgen0gPgYlCA8LCwkMDxgQZnp6fn00ISF5XGtiZ29gbWsuYWAuemZnfS5ta3wkiEaI+QMPDwsLDj5sPwU+BwgNW6bScCw7xCvb1wHYZdqsKi0f+a+iajstG0UbVxO9mvn4kpDBXrTPVl6MDw4IBySIRoj5bWoLDz6P/D4kCBGLjYsVlzNJOfynlU6AItq/nhzWpa1/nEldW8+hIU+99vXtfsPorUIhPo/NCAYlCA8LCwkMDD6PuBSPvTs8Pzo+PThUGQM9Oz48Pjc8Pzo+gX2PbsgVVQchnLz2Skb+bjaQG/sub2BqLm1rfHpnaGdtb3pnYWAuflepCwdyGU5YHxB63bmFLTVJrdthR9Z4kT0aa695mscjDA0PDg+tjA+bkHQCqkmFVdoYOT3FygFDwBpn33Q+jA94PgAIDVsTAQ8P8QoKDQwPGD4aCA1bCg0dA09+fmJrLlxhYXrXOHHPiVvXqZe3PEz11tt/kHCvXGBqLm1hYGpnemdhYH0uYWgue31rMyhpLoQ9ZPkDjMHQ5a0h911kVWo9OFQ+bD8FPgcIDVsKCB0MW10/HWJrLkdgbSA/KD4qCA1bCgUdE09+Z2hnbW96Z2FgLk97emZhfGd6dz96Z2hnbW96ay5sdy5vYHcufm98ejiXQiN2ueOCldL9eZX8eNx5PkHPPh8IDVsKBB0ET35+YmsuR2BtID+w+n2V4NxqAcV3QTrWrDD3dvFlxiIubWt8emdoZ21vemsufmFiZ213CA1bEwAKGAoaJd5nSZp4B/D6ZYMLDg2MDwEOPowPBAyMDw8O6p+nB2mBBrou+cWiIi5hfrgxDz6CuU3BXqSE29Tq8t4HCTm+e3sv");
        /// <summary>
        /// Passed to the unpacking routine together with data and key, so the three values belong
        /// together and must be replaced as a set.
        /// </summary>
        private static int[] order = { 19,19,23,5,31,6,41,15,17,59,53,33,40,53,47,22,29,57,36,31,25,26,51,42,29,42,53,32,46,35,38,31,54,42,34,49,49,37,51,55,45,52,54,49,46,45,58,49,56,57,52,54,55,56,59,55,58,59,59,59,60 };
        private static int key = 14;

        public static readonly bool IsPopulated = true;

		/// <summary>
		/// Runs the unpacking again on every call instead of caching the result, so a caller that
		/// needs the bytes repeatedly should keep the returned array.
		/// </summary>
		public static byte[] Data() {
			if (IsPopulated == false)
				return null;
			return Obfuscator.DeObfuscate(data, order, key);
		}
    }


}
