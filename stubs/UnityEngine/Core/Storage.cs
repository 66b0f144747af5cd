// Stand-in for Unity's PlayerPrefs, JsonUtility, RemoteSettings and Resources (stubs/UnityEngine): prefs kept in a JSON file,
// remote settings read from the host's JSON file, resources built as blank placeholders from src/Resources descriptions, text assets read from there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return s_values;
            }
        }

        static string Get(string key, char kind)
        {
            return Values.TryGetValue(key, out string v) && v[0] == kind ? v.Substring(2) : null;
        }

        static void Set(string key, char kind, string value)
        {
            // Every set writes the whole dictionary to the JSON file at once through Save, where
            // Unity keeps changes in memory until Save is called or the application quits.
            Values[key] = kind + ":" + value;
            Save();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v); }
        public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString()); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, 's', value); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    // Stand-in for Unity's JsonUtility: public fields to and from JSON.
    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions s_options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// System.Text.Json also writes public properties and skips private [SerializeField]
        /// fields, whereas Unity's JsonUtility serializes public and [SerializeField] fields and no
        /// properties; FromJson likewise fills public properties here.
        /// </summary>
        public static string ToJson(object obj) { return System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), s_options); }
        public static T FromJson<T>(string json) { return System.Text.Json.JsonSerializer.Deserialize<T>(json, s_options); }
    }

    public static class RemoteSettings
    {
        static Dictionary<string, JsonElement> s_values;
        static string s_source;

        // Read again whenever the file changes, as remote settings update while the game runs.
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("GAME_REMOTE_SETTINGS");
                if (string.IsNullOrEmpty(file)) file = Path.Combine(AppContext.BaseDirectory, "RemoteSettings.json");
                string source = file + File.GetLastWriteTimeUtc(file).Ticks;
                if (source != s_source)
                {
                    s_source = source;
                    s_values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
                }
                return s_values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static bool GetBool(string key, bool defaultValue = false) { return Values.TryGetValue(key, out JsonElement v) ? v.GetBoolean() : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out JsonElement v) ? v.GetInt32() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out JsonElement v) ? v.GetString() : defaultValue; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return EngineLoop.SceneObjects().SelectMany(go => go.m_components.Cast<Object>().Prepend(go)).Where(type.IsInstanceOfType).ToArray();
        }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // A description file names the asset's type, and how its fields are served: a number gives an array that many
        // placeholders long; an object gives a placeholder (or, with "count", that many) whose fields it describes in turn,
        // carrying the components that its "type" names;
        // an array of objects gives one placeholder each; anything else is the field's value (enums by name).
        public static Object Load(string path, Type type)
        {
            if (s_loaded.TryGetValue(path, out Object cached) && cached) return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            // A TextAsset is read from the path's .json file and built anew on each call, without
            // the cache, so any text must sit in such a file; Unity finds text assets by their own
            // extensions, such as .txt.
            if (type == typeof(TextAsset)) return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) : null;
            JsonElement? description = File.Exists(file) ? JsonDocument.Parse(File.ReadAllText(file)).RootElement : (JsonElement?)null;
            if (description != null) type = FindType(description.Value.GetProperty("type").GetString());
            if (type == typeof(Object)) return null;
            // With no description file the requested type is still built as a blank placeholder
            // and cached, so Load gives null only for a plain Object request, whereas Unity
            // returns null for any path with no asset.
            Object asset = (Object)Placeholder(type, Path.GetFileName(path), null, description);
            s_loaded[path] = asset;
            return asset;
        }

        static void Describe(object target, Transform owner, JsonElement description)
        {
            foreach (JsonProperty entry in description.EnumerateObject())
            {
                if (entry.Name == "type" || entry.Name == "count") continue;
                System.Reflection.FieldInfo field = target.GetType().GetField(entry.Name);
                Type ft = field.FieldType;
                JsonElement value = entry.Value;
                if (ft.IsArray)
                {
                    JsonElement[] items = value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().ToArray()
                        : Enumerable.Repeat(value, value.ValueKind == JsonValueKind.Number ? value.GetInt32() : value.GetProperty("count").GetInt32()).ToArray();
                    Array array = Array.CreateInstance(ft.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++)
                        array.SetValue(Placeholder(ft.GetElementType(), entry.Name + "_" + i, owner, items[i].ValueKind == JsonValueKind.Object ? items[i] : (JsonElement?)null), i);
                    field.SetValue(target, array);
                }
                else if (value.ValueKind == JsonValueKind.Object) field.SetValue(target, Placeholder(ft, entry.Name, owner, value));
                else if (ft.IsEnum) field.SetValue(target, Enum.Parse(ft, value.GetString()));
                else field.SetValue(target, value.Deserialize(ft));
            }
        }

        static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
        }

        static object Placeholder(Type type, string name, Transform owner, JsonElement? description)
        {
            bool wasBuilding = EngineLoop.s_buildingAsset;
            EngineLoop.s_buildingAsset = owner == null;
            try
            {
                object asset, described = null;
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    GameObject go = new GameObject(name);
                    if (owner != null) go.transform.SetParent(owner, false);
                    // A description may name the components that the object carries (the first is the one described): a
                    // subtype, or ones behind a Transform.
                    JsonElement named = default;
                    Type[] carried = description != null && description.Value.TryGetProperty("type", out named)
                        ? (named.ValueKind == JsonValueKind.Array ? named.EnumerateArray().ToArray() : new[] { named }).Select(n => FindType(n.GetString())).ToArray()
                        : new[] { type };
                    described = carried[0] == typeof(GameObject) || typeof(Transform).IsAssignableFrom(carried[0]) ? null : go.AddComponent(carried[0]);
                    foreach (Type more in carried.Skip(1)) go.AddComponent(more);
                    asset = type == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(type) ? go.transform : described;
                    owner = go.transform;
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type)) asset = ScriptableObject.CreateInstance(type);
                else asset = Activator.CreateInstance(type, true);
                if (asset is Object o) o.name = name;
                if (description != null) Describe(described ?? asset, owner, description.Value);
                return asset;
            }
            finally
            {
                EngineLoop.s_buildingAsset = wasBuilding;
            }
        }
    }
}
