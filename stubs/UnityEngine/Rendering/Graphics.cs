// Stand-in for Unity's Graphics, GL, Gizmos and SystemInfo (stubs/UnityEngine): drawing calls do nothing, the device
// supports every render texture format.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) { }
    }

    public static class GL
    {
        public static void Viewport(Rect pixelRect) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        /// <summary>
        /// This is always "PC", where Unity reports the real device model.
        /// </summary>
        public static string deviceModel { get { return "PC"; } }
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }
}

namespace UnityEngine
{
    // Stand-in for Unity's QualitySettings: the level is kept.
    public static class QualitySettings
    {
        static int s_level;
        public static int GetQualityLevel() { return s_level; }
        public static void SetQualityLevel(int index) { s_level = index; }
    }
}
