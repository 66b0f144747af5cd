// Stand-in for Unity's Texture, Texture2D and RenderTexture (stubs/UnityEngine): sizes, formats and sampling settings are
// kept, temporary render textures are pooled as in Unity. No pixels are stored or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, RGB565 = 4, Default = 7, RGHalf = 13, R8 = 16 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;
        [SerializeField] FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;

        protected Texture() { }

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public FilterMode filterMode { get { return m_FilterMode; } set { m_FilterMode = value; } }
        public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }

    public sealed class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
        }

        // There is no screen to read from: the texture keeps its size and nothing else.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_freeTemporaries = new List<RenderTexture>();

        [SerializeField] int m_Depth;
        [SerializeField] RenderTextureFormat m_Format;

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        /// <summary>
        /// readWrite is ignored here; Unity uses it to choose between linear and sRGB conversion
        /// for the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get { return m_Depth; } }
        public RenderTextureFormat format { get { return m_Format; } }

        public void Release() { }

        // Hands back a released temporary of the same description if there is one, a new texture otherwise.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            s_freeTemporaries.RemoveAll(t => !t);
            RenderTexture found = s_freeTemporaries.Find(t => t.m_Width == width && t.m_Height == height && t.m_Depth == depthBuffer && t.m_Format == format);
            if (found == null) return new RenderTexture(width, height, depthBuffer, format);
            s_freeTemporaries.Remove(found);
            found.filterMode = FilterMode.Bilinear;
            found.wrapMode = TextureWrapMode.Repeat;
            return found;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            // A released temporary stays in this pool until a matching GetTemporary takes it
            // again. Unity also destroys temporaries that stay unused for a few frames.
            if (temp != null && !s_freeTemporaries.Contains(temp)) s_freeTemporaries.Add(temp);
        }
    }
}
