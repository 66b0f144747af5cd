// Stand-in for Unity's Material and Shader (stubs/UnityEngine): material properties and shader globals and keywords
// are kept and can be read back. Material values are immutable maps so that copies never share them.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public sealed class Material : Object
    {
        Shader m_shader;
        ImmutableDictionary<string, float> m_floats = ImmutableDictionary<string, float>.Empty;
        ImmutableDictionary<string, Vector4> m_vectors = ImmutableDictionary<string, Vector4>.Empty;
        ImmutableDictionary<string, Texture> m_textures = ImmutableDictionary<string, Texture>.Empty;
        [System.NonSerialized] internal Renderer m_owner;

        Material() { }
        public Material(Shader shader) { m_shader = shader; }

        // Copies the source's shader and every property value (a null source gives a blank material).
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            m_shader = source.m_shader;
            m_floats = source.m_floats;
            m_vectors = source.m_vectors;
            m_textures = source.m_textures;
        }

        public Shader shader { get { return m_shader; } set { m_shader = value; } }

        public void SetFloat(string name, float value) { m_floats = m_floats.SetItem(name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
        public float GetFloat(string name) { return m_floats.TryGetValue(name, out float v) ? v : 0f; }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }

        // Colours and vectors share one slot per name, as in Unity.
        public void SetVector(string name, Vector4 value) { m_vectors = m_vectors.SetItem(name, value); }
        public Vector4 GetVector(string name) { return m_vectors.TryGetValue(name, out Vector4 v) ? v : Vector4.zero; }
        public void SetColor(string name, Color value) { SetVector(name, value); }

        public void SetTexture(string name, Texture value) { m_textures = m_textures.SetItem(name, value); }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_idNames = new List<string>();
        static readonly Dictionary<string, float> s_floats = new Dictionary<string, float>();
        static readonly Dictionary<string, Vector4> s_vectors = new Dictionary<string, Vector4>();
        static readonly Dictionary<string, Matrix4x4> s_matrices = new Dictionary<string, Matrix4x4>();
        static readonly Dictionary<string, Texture> s_textures = new Dictionary<string, Texture>();
        static readonly HashSet<string> s_keywords = new HashSet<string>();

        Shader() { }

        // Every shader exists: the same Shader object is returned for the same name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Unity returns null for a shader name it cannot find.
            if (!s_shaders.TryGetValue(name, out Shader shader) || !shader) s_shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id))
            {
                // IDs here run 0, 1, 2 in the order names are first asked for. The int overloads
                // of SetFloat and GetFloat accept only these IDs: any other number makes IDToName
                // throw, where Unity takes any int.
                s_ids[name] = id = s_idNames.Count;
                s_idNames.Add(name);
            }
            return id;
        }
        internal static string IDToName(int nameID) { return s_idNames[nameID]; }

        public static void SetGlobalFloat(string name, float value) { s_floats[name] = value; }
        public static float GetGlobalFloat(string name) { return s_floats.TryGetValue(name, out float v) ? v : 0f; }

        // Global colours and vectors share one slot per name, as in Unity.
        public static void SetGlobalVector(string name, Vector4 value) { s_vectors[name] = value; }
        public static Vector4 GetGlobalVector(string name) { return s_vectors.TryGetValue(name, out Vector4 v) ? v : Vector4.zero; }
        public static void SetGlobalColor(string name, Color value) { s_vectors[name] = value; }
        public static Color GetGlobalColor(string name) { return GetGlobalVector(name); }

        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_matrices[name] = value; }
        public static Matrix4x4 GetGlobalMatrix(string name) { return s_matrices.TryGetValue(name, out Matrix4x4 m) ? m : Matrix4x4.identity; }

        public static void SetGlobalTexture(string name, Texture value) { s_textures[name] = value; }
        public static Texture GetGlobalTexture(string name) { return s_textures.TryGetValue(name, out Texture t) ? t : null; }

        public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_keywords.Contains(keyword); }
    }
}
