// The host's level table: each level name that the code loads, and the root components of that level.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Levels
{
    static readonly Dictionary<string, Type[]> s_levels = new Dictionary<string, Type[]>
    {
        { "Start", new[] { typeof(UI.StartScreen) } },
        { "MechAngar", new Type[0] },
    };

    public static void Build(string name)
    {
        Console.WriteLine("host: level " + name);
        Type[] roots;
        if (!s_levels.TryGetValue(name, out roots))
        {
            Console.WriteLine("host: no level named " + name);
            return;
        }
        foreach (Type type in roots) new GameObject(type.Name).AddComponent(type);
    }
}
