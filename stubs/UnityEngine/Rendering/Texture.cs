// Stand-in for the engine's textures: Texture2D and RenderTexture keep their pixels (8 bits a channel) in memory; Graphics.Blit copies them.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		// Row by row from the bottom left, as the engine lays texels out.
		internal Color[] m_Pixels = new Color[0];

		public virtual int width { get { return m_Width; } }
		public virtual int height { get { return m_Height; } }

		internal void Allocate(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			m_Pixels = new Color[w * h];
		}

		// Texel at integer coordinates; outside the texture the coordinates wrap round (repeat mode).
		internal Color Texel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return Color.clear;
			x %= m_Width; if (x < 0) x += m_Width;
			y %= m_Height; if (y < 0) y += m_Height;
			return m_Pixels[y * m_Width + x];
		}

		// Bilinear sample at normalised coordinates, texel centres at (i + 0.5) / size.
		internal Color Sample(float u, float v)
		{
			float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
			int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
			float tx = fx - x, ty = fy - y;
			Color bottom = Color.Lerp(Texel(x, y), Texel(x + 1, y), tx);
			Color top = Color.Lerp(Texel(x, y + 1), Texel(x + 1, y + 1), tx);
			return Color.Lerp(bottom, top, ty);
		}

		// Stores as an 8-bit-per-channel texture does.
		internal static Color Quantize(Color c) { return (Color)(Color32)c; }
	}

	public class Texture2D : Texture
	{
		TextureFormat m_Format;
		bool m_MipMaps;

		Texture2D() { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Format = format;
			m_MipMaps = mipmap;
			Allocate(width, height);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			m_Pixels[y * m_Width + x] = Quantize(color);
		}
		public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
		public Color GetPixelBilinear(float u, float v) { return Sample(u, v); }

		// Uploading to a graphics card: nothing to do, the pixels are already where reads find them.
		public void Apply() { }

		// Copies a block from the active render target (RenderTexture.active) into this texture at (destX, destY).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y;
					bool inside = from != null && sx >= 0 && sy >= 0 && sx < from.width && sy < from.height;
					// With no render texture active the target is the screen, and there is no screen picture.
					SetPixel(destX + x, destY + y, inside ? from.Texel(sx, sy) : Color.clear);
				}
			}
		}
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_Free = new List<RenderTexture>();

		RenderTexture() { }
		public RenderTexture(int width, int height, int depth)
		{
			Allocate(width, height);
		}

		public static RenderTexture active { get; set; }

		public static RenderTexture GetTemporary(int width, int height)
		{
			RenderTexture rt = s_Free.Find(t => t.m_Width == width && t.m_Height == height);
			if (rt == null) return new RenderTexture(width, height, 0);
			s_Free.Remove(rt);
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_Free.Contains(temp)) s_Free.Add(temp);
		}

		static RenderTexture()
		{
			Engine.Resetting += () =>
			{
				s_Free.Clear();
				active = null;
			};
		}
	}

	public class Sprite : Object
	{
	}

	public static class Graphics
	{
		// Draws source over the whole of dest: each dest texel takes the bilinear sample at its centre.
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (source == null || dest == null) return;
			RenderTexture.active = dest;
			for (int y = 0; y < dest.height; y++)
			{
				for (int x = 0; x < dest.width; x++)
				{
					dest.m_Pixels[y * dest.width + x] = Texture.Quantize(source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height));
				}
			}
		}
	}
}
