// The battle levels that the server names: the rules component of the level's mode, the level objects (the world
// reports itself loaded), the main camera and the ground that the players stand on.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Levels
{
    // The mode that each battle level plays.
    static readonly Dictionary<string, Func<Rules.GameRules>> s_battleRules = new Dictionary<string, Func<Rules.GameRules>>
    {
        { "Map", () => Root<Rules.Deathmatch>() },
        { "Map2", () => Root<Rules.Deathmatch>() },
    };

    static void BattleLevel(string name)
    {
        Rules.GameRules rules = s_battleRules[name]();
        Rules.Deathmatch deathmatch = rules as Rules.Deathmatch;
        if (deathmatch != null)
        {
            deathmatch.m_aircraftPref = Prefab<LevelObjects.Aircraft>(deathmatch.m_aircraftPref);
        }

        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 10f, -10f);

        // The ground: a wide box whose top is at y = 0.
        BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(1000f, 1f, 1000f);
        ground.center = new Vector3(0f, -0.5f, 0f);

        Root<LevelObjects.EnterToWorldListener>();
    }
}
