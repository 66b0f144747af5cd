// The battle levels' own objects: props by the spawn rows of the second team (the props' grid of 10 m cells starts at the
// level's corner, x and z from 0), each with its move mode and the effect it breaks into as the player touches it; the
// radar tower that blinks, the bushes where the players hide from the radar, and the dark area in the level's centre.
// The props and the bushes are triggers on the layer that rays ignore (2): the players walk into them and shoot through.
using UnityEngine;

public static partial class Levels
{
    static void BattleObjects(Rules.GameRules rules)
    {
        foreach (var prop in new[] {
            new { name = "Crate", mode = LevelObjects.MoveMode.NONE, position = new Vector3(0f, 0.5f, 24f) },
            new { name = "Trash", mode = LevelObjects.MoveMode.TRASH, position = new Vector3(3f, 0.5f, 24f) },
            new { name = "Tree", mode = LevelObjects.MoveMode.TREE, position = new Vector3(6f, 0.5f, 24f) },
            new { name = "WaterTower", mode = LevelObjects.MoveMode.WATER_TOWER, position = new Vector3(9f, 6f, 24f) },
            new { name = "Cow", mode = LevelObjects.MoveMode.RANDOM_WALK, position = new Vector3(5f, 0.5f, 40f) },
            new { name = "FarCrate", mode = LevelObjects.MoveMode.NONE, position = new Vector3(0f, 0.5f, 150f) } })
        {
            LevelObjects.DestructibleEnv env = Child<LevelObjects.DestructibleEnv>(rules, prop.name);
            env.transform.position = prop.position;
            env.m_eMoveMode = prop.mode;
            env.m_fSpeed = 0.1f;
            env.m_fMoveDist = 5f;
            env.m_deathEffect = Prefab<Utils.ObjectInPool>(env.m_deathEffect).transform;
            env.GetComponent<BoxCollider>().isTrigger = true;
            env.gameObject.layer = 2;
            env.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }

        Child<LevelObjects.EnamyRadarView>(rules, "RadarTower").gameObject.AddComponent<MeshRenderer>().transform.position = new Vector3(-20f, 0f, 0f);
        LevelObjects.EnamyRadarHideZone bushes = Child<LevelObjects.EnamyRadarHideZone>(rules, "Bushes");
        bushes.transform.position = new Vector3(-9f, 0f, -20f);
        bushes.gameObject.layer = 2;
        bushes.GetComponent<BoxCollider>().size = new Vector3(6f, 4f, 6f);

        LevelObjects.LightingArea dark = Child<LevelObjects.LightingArea>(rules, "DarkArea");
        dark.m_fRadius = 25f;
        dark.m_color = new Color(0.1f, 0.1f, 0.3f, 1f);
        dark.m_fChangeTime = 2f;
    }
}
