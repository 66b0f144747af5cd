// Stand-in for Unity's Input (stubs/UnityEngine): answers from what the host was told (keys, axes, buttons, the mouse).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Return = 13, Escape = 27, U = 117, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<string, float> s_values = new Dictionary<string, float>();
        static readonly HashSet<string> s_down = new HashSet<string>();

        // The host's `key name value`: a KeyCode name, "mouseX"/"mouseY", or an axis or button name.
        public static void Set(string name, float value)
        {
            if (value != 0f && Get(name) == 0f) s_down.Add(name);
            s_values[name] = value;
        }

        internal static void EndFrame() { s_down.Clear(); }

        static float Get(string name) { return s_values.TryGetValue(name, out float v) ? v : 0f; }

        public static Vector3 mousePosition { get { return new Vector3(Get("mouseX"), Get("mouseY"), 0f); } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static float GetAxis(string axisName) { return Get(axisName); }
        public static bool GetButtonDown(string buttonName) { return s_down.Contains(buttonName); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key.ToString()); }
        public static bool GetMouseButton(int button) { return Get("Mouse" + button) != 0f; }
        public static bool GetMouseButtonDown(int button) { return s_down.Contains("Mouse" + button); }
    }
}
