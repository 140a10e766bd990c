// Stand-in for the engine's Terrain and TerrainData (Unity): they keep the heights, splat maps, detail layers
// and trees set on them; nothing is drawn.
using System;

namespace UnityEngine
{
	public sealed class TreePrototype { }
	public sealed class DetailPrototype { }

	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public float rotation;
		public int prototypeIndex;
	}

	public sealed class TerrainData : Object
	{
		float[,] heights = new float[33, 33];
		float[,,] alphamaps = new float[16, 16, 0];
		int[][,] detailLayers = new int[0][,];
		DetailPrototype[] m_detailPrototypes = new DetailPrototype[0];

		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
		public int heightmapResolution
		{
			get => heights.GetLength(0);
			// Any value is kept as given, clearing the heights; Unity rounds it to a power of two
			// plus one.
			set => heights = new float[value, value];
		}
		public int alphamapWidth => alphamaps.GetLength(1);
		public int alphamapHeight => alphamaps.GetLength(0);
		public int alphamapLayers => alphamaps.GetLength(2);
		public int detailWidth { get; private set; } = 1024;
		public int detailHeight { get; private set; } = 1024;
		public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
		public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
		public DetailPrototype[] detailPrototypes
		{
			get => m_detailPrototypes;
			set
			{
				m_detailPrototypes = value ?? new DetailPrototype[0];
				Array.Resize(ref detailLayers, m_detailPrototypes.Length);
				for (int i = 0; i < detailLayers.Length; i++) detailLayers[i] ??= new int[detailHeight, detailWidth];
			}
		}

		/// <summary>
		/// resolutionPerPatch is ignored; the detail layers are rebuilt empty at the new size.
		/// </summary>
		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			detailWidth = detailHeight = detailResolution;
			detailLayers = new int[m_detailPrototypes.Length][,];
			detailPrototypes = m_detailPrototypes;
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			var r = new float[height, width];
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = heights[yBase + y, xBase + x];
			return r;
		}

		public void SetHeights(int xBase, int yBase, float[,] values)
		{
			for (int y = 0; y < values.GetLength(0); y++) for (int x = 0; x < values.GetLength(1); x++) heights[yBase + y, xBase + x] = values[y, x];
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			var r = new float[height, width, alphamapLayers];
			for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) for (int l = 0; l < alphamapLayers; l++) r[j, i, l] = alphamaps[y + j, x + i, l];
			return r;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			// A write at the origin with another layer count or a larger size replaces the whole
			// map, which Unity does not do.
			if (x == 0 && y == 0 && (map.GetLength(2) != alphamapLayers || map.GetLength(0) > alphamapHeight || map.GetLength(1) > alphamapWidth))
				alphamaps = new float[map.GetLength(0), map.GetLength(1), map.GetLength(2)];
			for (int j = 0; j < map.GetLength(0); j++) for (int i = 0; i < map.GetLength(1); i++) for (int l = 0; l < map.GetLength(2); l++) alphamaps[y + j, x + i, l] = map[j, i, l];
		}

		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
		{
			var r = new int[height, width];
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = detailLayers[layer][yBase + y, xBase + x];
			return r;
		}

		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
		{
			for (int y = 0; y < details.GetLength(0); y++) for (int x = 0; x < details.GetLength(1); x++) detailLayers[layer][yBase + y, xBase + x] = details[y, x];
		}
	}

	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
	}
}
