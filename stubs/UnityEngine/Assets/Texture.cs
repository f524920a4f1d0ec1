// Stand-in for the Unity engine's Texture, Texture2D and RenderTexture: size and sampling settings only (no pixels are kept; every pixel reads white).
namespace UnityEngine
{
	public class Texture : Object
	{
		protected int mWidth;
		protected int mHeight;

		public virtual int width { get { return mWidth; } }
		public virtual int height { get { return mHeight; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		public TextureFormat format;

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			mWidth = width;
			mHeight = height;
			this.format = format;
		}

		public Color GetPixel(int x, int y)
		{
			return Color.white;
		}

		/// <summary>
		/// Reads only the width and height from a PNG or JPEG header. Unity also decodes and stores
		/// the pixels.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			if (!ReadPngSize(data, out w, out h) && !ReadJpegSize(data, out w, out h))
			{
				return false;
			}
			mWidth = w;
			mHeight = h;
			return true;
		}

		private static int ReadBigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | data[offset + i];
			}
			return value;
		}

		private static bool ReadPngSize(byte[] data, out int w, out int h)
		{
			w = 0;
			h = 0;
			byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (data == null || data.Length < 24)
			{
				return false;
			}
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			w = ReadBigEndian(data, 16, 4);
			h = ReadBigEndian(data, 20, 4);
			return w > 0 && h > 0;
		}

		private static bool ReadJpegSize(byte[] data, out int w, out int h)
		{
			w = 0;
			h = 0;
			if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
			{
				return false;
			}
			int pos = 2;
			while (pos + 9 < data.Length && data[pos] == 0xFF)
			{
				int marker = data[pos + 1];
				int length = ReadBigEndian(data, pos + 2, 2);
				bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
				if (startOfFrame)
				{
					h = ReadBigEndian(data, pos + 5, 2);
					w = ReadBigEndian(data, pos + 7, 2);
					return w > 0 && h > 0;
				}
				pos += 2 + length;
			}
			return false;
		}
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// A new render texture counts as created here. In Unity, IsCreated is false until Create
		/// is called or the texture is first used.
		/// </summary>
		private bool mCreated = true;

		public int depth;
		public RenderTextureFormat format;
		public bool useMipMap;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			mWidth = width;
			mHeight = height;
			this.depth = depth;
			this.format = format;
		}

		public bool Create()
		{
			mCreated = true;
			return true;
		}

		public bool IsCreated()
		{
			return mCreated;
		}

		public void Release()
		{
			mCreated = false;
		}

		public void DiscardContents()
		{
			// The contents are never drawn, so there is nothing to discard.
		}
	}
}
