// Stand-in for Unity's Texture2D (UnityEngine), for running the game outside Unity: pixels kept, PNG read and written.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		byte[] px;   // RGBA, rows from the bottom as Unity's
		int w, h;

		public Texture2D(int width, int height) { SetSize(width, height); }
		Texture2D() : this(2, 2) { }

		/// <summary>
		/// Assigning width or height is ignored in this stub, unlike Unity, which throws for a
		/// Texture2D; the size changes only through the constructor or LoadImage.
		/// </summary>
		public override int width { get { return w; } set { } }
		public override int height { get { return h; } set { } }

		void SetSize(int width, int height) { w = width; h = height; px = new byte[width * height * 4]; }

		// PNG (8 bits a channel, not interlaced) is decoded; a JPEG gives its size with blank pixels.
		// Anything else fails and leaves Unity's 8x8 red error image.
		public bool LoadImage(byte[] data)
		{
			if (data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && DecodePng(data)) return true;
			if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
				for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;)
				{
					int m = data[i + 1], len = data[i + 2] << 8 | data[i + 3];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						SetSize(data[i + 7] << 8 | data[i + 8], data[i + 5] << 8 | data[i + 6]);
						return true;
					}
					i += 2 + len;
				}
			SetSize(8, 8);
			for (int i = 0; i < px.Length; i += 4) { px[i] = 255; px[i + 3] = 255; }
			return false;
		}

		static int Be32(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }

		bool DecodePng(byte[] d)
		{
			int pw = 0, ph = 0, type = 0, depth = 0, interlace = 0;
			byte[] pal = null, trns = null;
			MemoryStream idat = new MemoryStream();
			for (int i = 8; i + 8 <= d.Length;)
			{
				int len = Be32(d, i);
				string kind = System.Text.Encoding.ASCII.GetString(d, i + 4, 4);
				if (kind == "IHDR") { pw = Be32(d, i + 8); ph = Be32(d, i + 12); depth = d[i + 16]; type = d[i + 17]; interlace = d[i + 20]; }
				else if (kind == "PLTE") pal = new ArraySegment<byte>(d, i + 8, len).ToArray();
				else if (kind == "tRNS") trns = new ArraySegment<byte>(d, i + 8, len).ToArray();
				else if (kind == "IDAT") idat.Write(d, i + 8, len);
				else if (kind == "IEND") break;
				i += 12 + len;
			}
			int ch = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
			if (depth != 8 || ch == 0 || interlace != 0 || pw <= 0 || ph <= 0 || (type == 3 && pal == null)) return false;
			byte[] raw;
			using (ZLibStream z = new ZLibStream(new MemoryStream(idat.ToArray()), CompressionMode.Decompress))
			using (MemoryStream o = new MemoryStream()) { z.CopyTo(o); raw = o.ToArray(); }
			int stride = pw * ch;
			if (raw.Length < (stride + 1) * ph) return false;
			byte[] prev = new byte[stride], cur = new byte[stride];
			SetSize(pw, ph);
			for (int y = 0; y < ph; y++)
			{
				int f = raw[y * (stride + 1)];
				for (int x = 0; x < stride; x++)
				{
					int a = x >= ch ? cur[x - ch] : 0, b = prev[x], c = x >= ch ? prev[x - ch] : 0, r = raw[y * (stride + 1) + 1 + x];
					int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
					cur[x] = (byte)(f == 1 ? r + a : f == 2 ? r + b : f == 3 ? r + (a + b) / 2 : f == 4 ? r + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : r);
				}
				for (int x = 0; x < pw; x++)
				{
					int o = x * ch;
					byte[] c;
					if (type == 0) c = new[] { cur[o], cur[o], cur[o], (byte)255 };
					else if (type == 2) c = new[] { cur[o], cur[o + 1], cur[o + 2], (byte)255 };
					else if (type == 3) { int k = cur[o]; c = new[] { pal[3 * k], pal[3 * k + 1], pal[3 * k + 2], trns != null && k < trns.Length ? trns[k] : (byte)255 }; }
					else if (type == 4) c = new[] { cur[o], cur[o], cur[o], cur[o + 1] };
					else c = new[] { cur[o], cur[o + 1], cur[o + 2], cur[o + 3] };
					Buffer.BlockCopy(c, 0, px, ((ph - 1 - y) * pw + x) * 4, 4);
				}
				byte[] t = prev; prev = cur; cur = t;
			}
			return true;
		}

		// RGBA, 8 bits a channel, no filtering.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
				for (int y = h - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					z.Write(px, y * w * 4, w * 4);
				}
			MemoryStream o = new MemoryStream();
			o.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			Chunk(o, "IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 6, 0, 0, 0 });
			Chunk(o, "IDAT", raw.ToArray());
			Chunk(o, "IEND", new byte[0]);
			return o.ToArray();
		}

		static void Chunk(Stream o, string kind, byte[] body)
		{
			byte[] k = System.Text.Encoding.ASCII.GetBytes(kind);
			uint crc = 0xFFFFFFFF;
			foreach (byte[] part in new[] { k, body })
				foreach (byte b in part)
				{
					crc ^= b;
					for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			crc ^= 0xFFFFFFFF;
			int n = body.Length;
			o.Write(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }, 0, 4);
			o.Write(k, 0, 4); o.Write(body, 0, n);
			o.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
		}
	}
}
