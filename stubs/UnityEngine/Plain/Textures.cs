// Stand-in for the engine's Texture, Texture2D, RenderTexture, Sprite and TextAsset (Unity): they keep
// their sizes and bytes; no pixels are decoded or drawn.
using System;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		readonly TextureFormat format;
		byte[] encoded;
		byte[] raw;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			Resize(width, height);
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			raw = new byte[Math.Max(0, w * h) * (format == TextureFormat.RGB24 ? 3 : 4)];
		}

		/// <summary>
		/// Only the PNG or JPEG header is read, for the size; the pixels stay zero, where Unity
		/// decodes them.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || !ImageSize(data, out int w, out int h)) return false;
			encoded = (byte[])data.Clone();
			Resize(w, h);
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return true;
			}
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
			for (int i = 2; i + 8 < d.Length;)
			{
				if (d[i] != 0xFF) return false;
				byte marker = d[i + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = d[i + 5] << 8 | d[i + 6];
					w = d[i + 7] << 8 | d[i + 8];
					return true;
				}
				i += 2 + (d[i + 2] << 8 | d[i + 3]);
			}
			return false;
		}

		public void Apply() { }
		/// <summary>
		/// Nothing is copied from the screen, unlike Unity; the loaded bytes are dropped, so
		/// EncodeToPNG then gives a blank image.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) => encoded = null;
		public byte[] GetRawTextureData() => (byte[])raw.Clone();
		public byte[] EncodeToPNG() => encoded != null && encoded[0] == 0x89 ? (byte[])encoded.Clone() : BlankPng(width, height);

		// A black PNG of the given size (8-bit RGB, no filter), as a blank capture or an undrawn texture encodes.
		internal static byte[] BlankPng(int w, int h)
		{
			var png = new System.IO.MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			void Chunk(string type, byte[] data)
			{
				var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
				png.Write(BigEndian((uint)data.Length));
				png.Write(body);
				png.Write(BigEndian(Crc32(body)));
			}
			Chunk("IHDR", BigEndian((uint)w).Concat(BigEndian((uint)h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
			var pixels = new System.IO.MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(pixels, System.IO.Compression.CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + w * 3];
				for (int y = 0; y < h; y++) z.Write(row);
			}
			Chunk("IDAT", pixels.ToArray());
			Chunk("IEND", new byte[0]);
			return png.ToArray();
		}

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}

		static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		/// <summary>
		/// Gives the loaded JPEG bytes unchanged, else an empty array; Unity encodes the current
		/// pixels.
		/// </summary>
		public byte[] EncodeToJPG() => encoded != null && encoded[0] == 0xFF ? (byte[])encoded.Clone() : new byte[0];
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

		public static RenderTexture active { get; set; }
	}

	public sealed class Sprite : Object { }

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }

		public string text => Encoding.UTF8.GetString(m_bytes);
	}
}
