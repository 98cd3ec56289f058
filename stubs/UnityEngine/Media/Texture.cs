// Stand-in for Unity's UnityEngine.Texture, Texture2D, Sprite and texture enums (engine host; not rebuilt):
// a real RGBA pixel buffer kept bottom row first like Unity; PNG/JPG decoding through StbImageSharp and
// PNG encoding through StbImageWriteSharp. Nothing is uploaded to a GPU.
using System;
using System.IO;

namespace UnityEngine
{
    public enum FilterMode
    {
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        BGRA32 = 14
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // The colour a renderer target holds after its last clear (used by ReadPixels); plain textures use their pixels.
        internal Color clearColor;
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;
        private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Format = textureFormat;
            Allocate(width, height);
        }

        private void Allocate(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color32[m_Width * m_Height];
            if (!HasAlpha(m_Format))
            {
                for (int i = 0; i < m_Pixels.Length; i++)
                {
                    m_Pixels[i].a = 255;
                }
            }
        }

        private static bool HasAlpha(TextureFormat f)
        {
            return f != TextureFormat.RGB24 && f != TextureFormat.RGB565;
        }

        private Color32 Store(Color32 c)
        {
            if (!HasAlpha(m_Format))
            {
                c.a = 255;
            }
            return c;
        }

        // Coordinates wrap round (Unity's default Repeat mode).
        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            x = ((x % m_Width) + m_Width) % m_Width;
            y = ((y % m_Height) + m_Height) % m_Height;
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = Store(color);
            }
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    // Unlike Unity, which rejects blocks outside the texture, there is no bounds
                    // check. A block running past the right edge reads into the next row, and one
                    // past the buffer throws IndexOutOfRangeException.
                    result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        public void SetPixels32(Color32[] colors) { SetPixels32(colors, 0); }

        /// <summary>
        /// The miplevel argument is ignored, unlike Unity: there is only the one full-size level,
        /// which is always written.
        /// </summary>
        public void SetPixels32(Color32[] colors, int miplevel)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = Store(colors[i]);
            }
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Unity leaves the content undefined after a resize; here it is cleared.
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        // Copies from the active render target (or the screen); the renderer stand-in draws nothing, so
        // the pixels read are the target's cleared colour.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture target = RenderTexture.active;
            Color colour = target != null ? target.clearColor : RenderTexture.screenColor;
            int w = (int)source.width;
            int h = (int)source.height;
            if (target != null)
            {
                w = Math.Min(w, target.width - (int)source.x);
                h = Math.Min(h, target.height - (int)source.y);
            }
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    SetPixel(destX + i, destY + j, colour);
                }
            }
        }

        public byte[] GetRawTextureData()
        {
            // RGB565 falls through to 4 bytes per pixel in RGBA order, unlike Unity's 2-byte
            // packed layout. For example, a 2x2 RGB565 texture gives 16 bytes here, not 8.
            int bpp = m_Format == TextureFormat.RGB24 ? 3 : m_Format == TextureFormat.Alpha8 ? 1 : 4;
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB24:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                        break;
                    case TextureFormat.Alpha8:
                        data[o] = c.a;
                        break;
                    case TextureFormat.ARGB32:
                        data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b;
                        break;
                    case TextureFormat.BGRA32:
                        data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a;
                        break;
                    default:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
                        break;
                }
            }
            return data;
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        // Like Unity: PNG gives RGBA32, JPG gives RGB24; undecodable data leaves an 8x8 placeholder and returns false.
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored: pixels stay readable afterwards, unlike Unity.
            StbImageSharp.ImageResult image = null;
            try
            {
                if (data != null && data.Length > 0)
                {
                    image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                }
            }
            catch (Exception)
            {
                image = null;
            }
            if (image == null || image.Width <= 0 || image.Height <= 0)
            {
                m_Format = TextureFormat.RGBA32;
                Allocate(8, 8);
                for (int i = 0; i < m_Pixels.Length; i++)
                {
                    m_Pixels[i] = new Color32(255, 0, 0, 255);
                }
                return false;
            }
            // StbImageSharp also decodes formats such as BMP, TGA and GIF, which Unity's LoadImage
            // rejects. Here they succeed and, lacking the JPEG marker, become RGBA32.
            bool jpeg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
            m_Format = jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            Allocate(image.Width, image.Height);
            for (int y = 0; y < m_Height; y++)
            {
                int src = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    int o = src + x * 4;
                    m_Pixels[y * m_Width + x] = Store(new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]));
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = HasAlpha(m_Format);
            int comps = alpha ? 4 : 3;
            var data = new byte[m_Width * m_Height * comps];
            for (int y = 0; y < m_Height; y++)
            {
                int dst = (m_Height - 1 - y) * m_Width * comps;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    int o = dst + x * comps;
                    data[o] = c.r;
                    data[o + 1] = c.g;
                    data[o + 2] = c.b;
                    if (alpha)
                    {
                        data[o + 3] = c.a;
                    }
                }
            }
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, m_Width, m_Height,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The texture, pivot and pixelsPerUnit are dropped, unlike Unity, whose sprite keeps
            // them. Only the rect is stored.
            return new Sprite { rect = rect };
        }
    }
}
