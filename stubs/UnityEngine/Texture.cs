// Stand-in for the Unity engine: Texture and Texture2D (sizes and pixels held in memory, never drawn).
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width = 4;
        protected int m_Height = 4;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }

        public virtual int height { get { return m_Height; } set { m_Height = value; } }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; }

        public Vector2 texelSize { get { return new Vector2(1f / m_Width, 1f / m_Height); } }
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        public Texture2D() : this(4, 4)
        {
        }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
            format = textureFormat;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height)
        {
            format = textureFormat;
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public static Texture2D whiteTexture { get { Texture2D t = new Texture2D(4, 4); t.SetPixels(Fill(Color.white, 16)); return t; } }

        public static Texture2D blackTexture { get { Texture2D t = new Texture2D(4, 4); t.SetPixels(Fill(Color.black, 16)); return t; } }

        private static Color[] Fill(Color c, int n)
        {
            Color[] result = new Color[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = c;
            }
            return result;
        }

        /// <summary>
        /// Clamps out-of-range coordinates whatever wrapMode says; Unity wraps them when wrapMode
        /// is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) { return m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)]; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = color;
            }
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public void SetPixels(Color[] colors) { m_Pixels = (Color[])colors.Clone(); }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_Pixels[i];
            }
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            m_Pixels = new Color[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
            return true;
        }

        /// <summary>
        /// These do nothing here; in Unity Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>
        /// Returns zeros sized at four bytes a pixel, whatever the pixels or format hold; Unity
        /// returns the texture's real data.
        /// </summary>
        public byte[] GetRawTextureData() { return new byte[m_Width * m_Height * 4]; }
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14
    }
}
