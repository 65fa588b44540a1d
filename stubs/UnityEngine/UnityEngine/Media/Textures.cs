// Stand-in for Unity's textures, sprites and ImageConversion: hold size and pixels; PNG/JPG bytes are kept (size read from the header), not decoded.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, DefaultHDR = 9 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		Color32[] _pixels;
		byte[] _encoded;
		public TextureFormat format { get; private set; }
		public bool isReadable { get { return true; } }

		public Texture2D() : this(1, 1) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; format = textureFormat; }

		Color32[] pixels { get { if (_pixels == null || _pixels.Length != width * height) _pixels = new Color32[width * height]; return _pixels; } }
		/// <summary>
		/// Out-of-range coordinates are always clamped here. Unity clamps or repeats them according
		/// to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; _encoded = null; }
		public Color[] GetPixels() { Color32[] p = pixels; var r = new Color[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
		public void SetPixels(Color[] colors) { Color32[] p = pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; _encoded = null; }
		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); _encoded = null; }
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
		/// <summary>
		/// The format is left as it was here. Unity switches the texture to a compressed format.
		/// </summary>
		public void Compress(bool highQuality) { }
		/// <summary>
		/// No pixels change here. Unity copies them from the active render target.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { _encoded = null; }
		public bool Reinitialize(int width, int height) { this.width = width; this.height = height; _pixels = null; _encoded = null; return true; }

		/// <summary>
		/// The bytes are kept, not decoded, so after a load GetPixel and GetPixels return zeroed
		/// pixels. Unity fills them from the image.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			if (!ImageConversion.ReadSize(data, out int w, out int h)) return false;
			width = w; height = h; format = data[0] == 0x89 ? TextureFormat.RGBA32 : TextureFormat.RGB24;
			_pixels = null; _encoded = data;
			return true;
		}

		public byte[] EncodeToPNG()
		{
			if (_encoded != null && _encoded[0] == 0x89) return _encoded;
			Color32[] p = pixels;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < width; x++) { Color32 c = p[y * width + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
				}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var ihdr = new byte[13];
			ImageConversion.PutBE(ihdr, 0, width); ImageConversion.PutBE(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 6;
			ImageConversion.WriteChunk(png, "IHDR", ihdr);
			ImageConversion.WriteChunk(png, "IDAT", raw.ToArray());
			ImageConversion.WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
	}

	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false) { return tex.LoadImage(data, markNonReadable); }
		public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }

		internal static bool ReadSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19]; h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return w > 0 && h > 0;
			}
			if (d[0] != 0xFF || d[1] != 0xD8) return false;
			for (int i = 2; i + 9 < d.Length;)
			{
				if (d[i] != 0xFF) { i++; continue; }
				int m = d[i + 1];
				if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { i += m == 0xFF ? 1 : 2; continue; }
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8];
					return w > 0 && h > 0;
				}
				i += 2 + (d[i + 2] << 8 | d[i + 3]);
			}
			return false;
		}

		internal static void PutBE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

		static uint[] s_Crc;
		internal static void WriteChunk(Stream s, string type, byte[] data)
		{
			if (s_Crc == null)
			{
				s_Crc = new uint[256];
				for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; s_Crc[n] = c; }
			}
			var head = new byte[8];
			PutBE(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8); s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++) crc = s_Crc[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
			foreach (byte b in data) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
			var tail = new byte[4]; PutBE(tail, 0, (int)~crc); s.Write(tail, 0, 4);
		}
	}

	public class Texture2DArray : Texture
	{
		readonly Color32[][] _layers;
		public int depth { get; private set; }
		public TextureFormat format { get; private set; }
		public Texture2DArray(int width, int height, int depth, TextureFormat format, bool mipChain)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
			_layers = new Color32[depth][];
		}
		public void SetPixels32(Color32[] colors, int arrayElement) { _layers[arrayElement] = (Color32[])colors.Clone(); }
		public Color32[] GetPixels32(int arrayElement) { return _layers[arrayElement] ?? new Color32[width * height]; }
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
	}

	public struct RenderTextureDescriptor
	{
		public int width { get; set; }
		public int height { get; set; }
		public RenderTextureFormat colorFormat { get; set; }
		public int depthBufferBits { get; set; }
		public bool autoGenerateMips { get; set; }
		public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
		{
			this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; autoGenerateMips = true;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth;
		public RenderTextureFormat format;
		bool _created;
		public RenderTexture() : this(256, 256, 24, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
		public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { }
		public RenderTextureDescriptor descriptor { get { return new RenderTextureDescriptor(width, height, format, depth); } }
		public bool Create() { _created = true; return true; }
		public bool IsCreated() { return _created; }
		public void Release() { _created = false; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Sprite() { texture = new Texture2D(); rect = new Rect(0, 0, 1, 1); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}
	}
}
