// Stand-in for the engine's Material, Shader, Mesh, MaterialPropertyBlock, ComputeBuffer and Graphics (Unity):
// they keep what is set; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		public static Shader Find(string name)
		{
			// Returns a new shader for any name and keeps it, so it is never null; Unity returns
			// null for a shader it cannot find.
			if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
			return s;
		}

		public static int PropertyToID(string name)
		{
			// Ids count up from 1 in first-request order, so the first name asked for gets 1 and
			// the next new name gets 2.
			lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
		}

		public static void SetGlobalVector(string name, Vector4 value) => globalVectors[name] = value;
		public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			props = new Dictionary<string, object>(source.props);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		T Get<T>(string name, T fallback) => props.TryGetValue(name, out object v) && v is T t ? t : fallback;
		public void SetColor(string name, Color value) => props[name] = value;
		public Color GetColor(string name) => Get(name, Color.white);
		public void SetVector(string name, Vector4 value) => props[name] = value;
	}

	public sealed class Mesh : Object
	{
		public int[] triangles { get; set; } = new int[0];
		public int blendShapeCount => 0;
		public uint GetIndexCount(int submesh) => submesh == 0 ? (uint)triangles.Length : 0u;
		public uint GetIndexStart(int submesh) => 0u;
		public uint GetBaseVertex(int submesh) => 0u;
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public void SetBuffer(string name, ComputeBuffer value) => props[name] = value;
	}

	[Flags]
	public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }

	public sealed class ComputeBuffer
	{
		byte[] data;

		public ComputeBuffer(int count, int stride, ComputeBufferType type)
		{
			if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive.");
			this.count = count;
			this.stride = stride;
			data = new byte[count * stride];
		}

		public int count { get; }
		public int stride { get; }
		public bool IsValid() => data != null;
		public void Release() => data = null;

		public void SetData(Array source) => SetData(source, 0, 0, source.Length);
		public void SetData(Array source, int managedBufferStartIndex, int computeBufferStartIndex, int count) =>
			Copy(source, managedBufferStartIndex, computeBufferStartIndex, count, true);
		public void GetData(Array target) => GetData(target, 0, 0, target.Length);
		public void GetData(Array target, int managedBufferStartIndex, int computeBufferStartIndex, int count) =>
			Copy(target, managedBufferStartIndex, computeBufferStartIndex, count, false);

		void Copy(Array managed, int managedStart, int computeStart, int n, bool toBuffer)
		{
			if (data == null) throw new InvalidOperationException("The ComputeBuffer was released.");
			int size = Marshal.SizeOf(managed.GetType().GetElementType());
			if (managedStart < 0 || n < 0 || managedStart + n > managed.Length || (computeStart + n) * size > data.Length)
				throw new ArgumentOutOfRangeException(nameof(n), "Bad indices/count arguments for the ComputeBuffer data copy.");
			GCHandle handle = GCHandle.Alloc(managed, GCHandleType.Pinned);
			try
			{
				IntPtr p = handle.AddrOfPinnedObject() + managedStart * size;
				if (toBuffer) Marshal.Copy(p, data, computeStart * size, n * size);
				else Marshal.Copy(data, computeStart * size, p, n * size);
			}
			finally { handle.Free(); }
		}
	}

	public static class Graphics
	{
		public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs,
			int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On,
			bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes) { }
	}
}
