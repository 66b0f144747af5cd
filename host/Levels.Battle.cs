// The battle levels that the server names: the rules component of the level's mode with its objects (the aircraft and
// the air zone where the players may jump from it, the domination points, the bases), the level objects (the world
// reports itself loaded), the main camera with its shadows from the sun, and the ground that the players stand on.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Levels
{
    // The mode that each battle level plays.
    static readonly Dictionary<string, Func<Rules.GameRules>> s_battleRules = new Dictionary<string, Func<Rules.GameRules>>
    {
        { "Map", Deathmatch },
        { "Map2", Deathmatch },
        { "MapDomination", Domination },
        { "MapDestroyBase", DestroyBase },
    };

    static Rules.GameRules Deathmatch()
    {
        Rules.Deathmatch deathmatch = Root<Rules.Deathmatch>();
        deathmatch.m_aircraftPref = Prefab<LevelObjects.Aircraft>(deathmatch.m_aircraftPref);
        deathmatch.m_aircraftPref.m_speed = 20f;
        deathmatch.m_aircraftPref.gameObject.AddComponent<BoxCollider>().size = new Vector3(10f, 4f, 10f);
        deathmatch.m_aircraftPref.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        // The air zone (layer 20) over the level: the aircraft inside it lets the players jump, and drops them as it leaves.
        BoxCollider airZone = new GameObject("AirZone").AddComponent<BoxCollider>();
        airZone.gameObject.layer = 20;
        airZone.isTrigger = true;
        airZone.size = new Vector3(200f, 200f, 240f);
        // The battle-royale zone, which follows the server's object of its name.
        new GameObject("GameZone").AddComponent<MMO.Server.World.Objects.GameZone>();
        return deathmatch;
    }

    static Rules.GameRules Domination()
    {
        Rules.Domination domination = Root<Rules.Domination>();
        domination.m_dominationPointsPref = Prefab<UI.DominationPointView>(domination.m_dominationPointsPref);
        foreach (KeyValuePair<string, Vector3> point in new Dictionary<string, Vector3> {
            { "A", new Vector3(0f, 0f, -40f) }, { "B", Vector3.zero }, { "C", new Vector3(0f, 0f, 40f) } })
        {
            MMO.Server.World.Objects.DominationPoint p = Child<MMO.Server.World.Objects.DominationPoint>(domination, point.Key);
            p.m_name = point.Key;
            p.transform.position = point.Value;
        }
        // The team scores: the own team's and the enemy's.
        Child<UI.Battle.TeamScoreProgressView>(domination.m_canvas, "FriendScore").m_isFriend = true;
        Child<UI.Battle.TeamScoreProgressView>(domination.m_canvas, "EnemyScore").m_isFriend = false;
        return domination;
    }

    static Rules.GameRules DestroyBase()
    {
        Rules.DestroyBase destroyBase = Root<Rules.DestroyBase>();
        destroyBase.m_redFlag = Child<MMO.Client.Unity.World.Objects.Destroyable>(destroyBase, "RedBase");
        destroyBase.m_blueFlag = Child<MMO.Client.Unity.World.Objects.Destroyable>(destroyBase, "BlueBase");
        destroyBase.m_redFlag.transform.position = new Vector3(-40f, 0f, 0f);
        destroyBase.m_blueFlag.transform.position = new Vector3(40f, 0f, 0f);
        // Each base's own-team marker, shown to that team's players.
        foreach (MMO.Client.Unity.World.Objects.Destroyable flag in new[] { destroyBase.m_redFlag, destroyBase.m_blueFlag })
        {
            Rules.TeamVisibleChange mark = Child<Rules.TeamVisibleChange>(flag, "OwnBaseMark");
            mark.m_iTeamId = flag == destroyBase.m_redFlag ? 1 : 2;
            mark.m_bVisibleIfFriend = true;
        }
        return destroyBase;
    }

    static void BattleLevel(string name)
    {
        Rules.GameRules rules = s_battleRules[name]();
        rules.m_canvas.m_finalDlgPref = Prefab<UI.Battle.GameFinalDlg>(rules.m_canvas.m_finalDlgPref, final =>
        {
            Button(final, "ShareBtn", final.OnPressShare);
            Button(final, "ExitBtn", final.OnPressExit);
        });
        // The HUD's emoji dialog with a button for each of the factory's emojis, the scoreboard with its row prefab, and the radar.
        UI.EmojiDlg emoji = Child<UI.EmojiDlg>(rules.m_canvas, "EmojiDlg");
        emoji.m_btnImage.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(emoji.OnPressOpenDlg);
        foreach (MMO.Client.Unity.Main.EmojiInfo info in LevelObjects.Factory.Instance.m_emoji)
        {
            Child<UI.EmojiItemView>(emoji.m_dialogView, info.m_tag).m_name = info.m_tag;
        }
        UI.TeamListDlg teamList = Child<UI.TeamListDlg>(rules.m_canvas, "TeamListDlg");
        teamList.m_elementPref = Prefab<UI.InGameTeamListElement>(teamList.m_elementPref);
        Child<UI.Battle.Radar>(rules.m_canvas, "Radar");
        // The loadout panel, with no hangar behind it (its HUD button opens it): the mech and weapons to spawn with.
        UI.MechSetup.SetupWeapons loadout = Loadout(rules.m_canvas);
        loadout.m_selectCharScreen = Replace<UI.SelectCharacterScreen>(loadout.m_selectCharScreen, null);
        Button(loadout.m_buttonsPanel, "SpawnBtn", loadout.OnPressSpawn);
        Button(rules.m_canvas.m_inGameGui, "LoadoutBtn", () => loadout.gameObject.SetActive(true));
        // The big map opens on its button.
        Hide(loadout, rules.m_canvas.m_map);
        BattleHudWeapons(rules);

        BattleHudMaps(rules);
        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 10f, -10f);
        // The sun carries the shadow settings that the camera's shadows take: two cascades, to 20 and 60 m, unblurred.
        Shadows.ShadowCollector sun = new GameObject("Sun").AddComponent<Shadows.ShadowCollector>();
        sun.gameObject.AddComponent<Light>().shadows = LightShadows.Soft;
        sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        sun._lods = new[] { new Shadows.ShadowCollector.LOD { shadowRange0 = 20f, shadowRange1 = 60f, shadowMapCascadeWidth = 1024,
            shadowMapCascadeHeight = 1024, shadowCastersLayerMask = -1, shadowRecieversLayerMask = -1, shadowMapShader = Shader.Find("Custom/ShadowMap"),
            screenShadowShader = Shader.Find("Custom/ScreenShadow"), screenShadowBlurPassIndex0 = -2, shadowColor = new Color(0f, 0f, 0f, 0.5f) } };
        sun._sceneBoundsMin = new Vector3(-500f, -10f, -500f);
        sun._sceneBoundsMax = new Vector3(500f, 60f, 500f);
        camera.gameObject.AddComponent<Shadows.CameraShadows>();

        // The ground: a wide box whose top is at y = 0.
        BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(1000f, 1f, 1000f);
        ground.center = new Vector3(0f, -0.5f, 0f);

        Root<LevelObjects.EnterToWorldListener>();
        Root<Utils.UpdateQueue>();
        BattleObjects(rules);
    }
}
