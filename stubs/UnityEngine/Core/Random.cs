// Stand-in for the engine's UnityEngine.Random (Unity): a xorshift128 generator whose state can be saved and restored.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Steps a xorshift128 state seeded from the tick count; value spans 0 to 1 inclusive in 23-bit
	/// steps, and Range either scales value or takes a modulus.
	/// </summary>
	public static class Random
	{
		[Serializable]
		public struct State { internal uint s0, s1, s2, s3; }

		static State s = Seeded(Environment.TickCount);

		static State Seeded(int seed)
		{
			var st = new State { s0 = (uint)seed };
			st.s1 = st.s0 * 1812433253u + 1u;
			st.s2 = st.s1 * 1812433253u + 1u;
			st.s3 = st.s2 * 1812433253u + 1u;
			return st;
		}

		static uint Next()
		{
			uint t = s.s0 ^ (s.s0 << 11);
			s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
			return s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
		}

		public static State state { get => s; set => s = value; }
		public static void InitState(int seed) => s = Seeded(seed);
		public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
		public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = value * 2.0 * Math.PI, r = Math.Sqrt(value);
				return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
			}
		}
	}
}
