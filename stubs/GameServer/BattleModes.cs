// Plain stand-in of the battle server's game modes (stubs/GameServer): the mode that each level plays, and the level's
// objects and rules of the domination mode (a team standing alone in a point captures it; each point held scores for
// its team every second, and the first team to the maximum wins) and of the destroy-the-base mode (a base each; the
// team whose base falls loses). The objects are the level's, named as the level names them.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using DominationRules = MMO.Common.World.Rules.Domination;

namespace GameServer
{
    public enum EGameMode { Deathmatch, Domination, DestroyBase }

    public partial class Battle
    {
        // The mode of each level that the reception hands out.
        public static readonly Dictionary<string, EGameMode> Modes = new Dictionary<string, EGameMode>
        {
            { "Map", EGameMode.Deathmatch }, { "Map2", EGameMode.Deathmatch },
            { "MapDomination", EGameMode.Domination }, { "MapDestroyBase", EGameMode.DestroyBase },
        };
        // The level's domination points and the bases (team 1's red, team 2's blue).
        public static readonly Dictionary<string, Vec3> DominationPoints = new Dictionary<string, Vec3>
        {
            { "A", new Vec3(0f, 0f, -40f) }, { "B", new Vec3(0f, 0f, 0f) }, { "C", new Vec3(0f, 0f, 40f) },
        };
        public static readonly string[] Bases = { "RedBase", "BlueBase" };
        public const float CAPTURE_RADIUS = 8f;
        public const float CAPTURE_PER_SECOND = 0.25f;
        public const int BASE_HP = 1000;

        // The score that wins a domination game.
        public int MaxScore = 100;

        readonly List<BattleItem> m_sceneObjects = new List<BattleItem>();
        readonly Dictionary<string, object> m_rulesProperties = new Dictionary<string, object>();

        public EGameMode Mode { get { EGameMode mode; return Modes.TryGetValue(Level, out mode) ? mode : EGameMode.Deathmatch; } }
        public IEnumerable<BattleItem> SceneObjects { get { return m_sceneObjects; } }

        public BattleItem SceneObject(string name)
        {
            return m_sceneObjects.First(o => (string)o.m_properties[ItemPropertiesName.Name] == name);
        }

        void AddSceneObjects()
        {
            if (Mode == EGameMode.Deathmatch)
            {
                AddGameZone();
            }
            if (Mode == EGameMode.Domination)
            {
                foreach (KeyValuePair<string, Vec3> point in DominationPoints)
                {
                    AddSceneObject(point.Key, point.Value, new Dictionary<string, object> { { "team", 0 }, { "capture_team", 0 }, { "capture_progress", 0f } });
                }
                m_rulesProperties[DominationRules.ScoreTeam1] = 0;
                m_rulesProperties[DominationRules.ScoreTeam2] = 0;
            }
            if (Mode == EGameMode.DestroyBase)
            {
                for (int team = 1; team <= 2; team++)
                {
                    AddSceneObject(Bases[team - 1], new Vec3(team == 1 ? -40f : 40f, 0f, 0f),
                        new Dictionary<string, object> { { ItemPropertiesName.Team, team }, { "hp", BASE_HP }, { "hp.max", BASE_HP } });
                }
            }
        }

        void AddSceneObject(string name, Vec3 position, Dictionary<string, object> properties)
        {
            BattleItem obj = new BattleItem { m_id = ++m_lastId, m_type = EItemType.SceneObject, m_position = position, m_properties = properties };
            obj.m_properties[ItemPropertiesName.Name] = name;
            obj.m_properties[ItemPropertiesName.StaticPos] = true;
            m_sceneObjects.Add(obj);
        }

        // What a newcomer learns before the items: the rules' properties; and after them, the level's objects.
        void SendRulesProperties(ServerPeer peer)
        {
            foreach (KeyValuePair<string, object> property in m_rulesProperties)
            {
                Send(peer, EGameEventCode.GameRulesProperty, PropertyValue.Create(property.Key, property.Value));
            }
            if (Mode == EGameMode.Domination)
            {
                Send(peer, EGameEventCode.GameRulesProperty, PropertyValue.Create(DominationRules.MaxScore, MaxScore));
            }
        }

        void SendSceneObjects(ServerPeer peer)
        {
            foreach (BattleItem obj in m_sceneObjects)
            {
                Send(peer, EGameEventCode.ItemCreated, obj.Snapshot(false));
            }
        }

        void SetProperty(BattleItem item, string name, object value)
        {
            item.m_properties[name] = value;
            SendAll(EGameEventCode.ItemPropertyChanged, new Sv2Cl_ItemProperty { m_itemId = item.m_id, m_property = PropertyValue.Create(name, value) });
        }

        // Once a second: the mode's points and scores; the end of a game that a team has won.
        void TickMode()
        {
            if (Mode == EGameMode.Deathmatch)
            {
                TickGameZone();
            }
            if (Mode == EGameMode.Domination)
            {
                foreach (BattleItem point in m_sceneObjects)
                {
                    Capture(point);
                }
                for (int team = 1; team <= 2; team++)
                {
                    string name = team == 1 ? DominationRules.ScoreTeam1 : DominationRules.ScoreTeam2;
                    int score = Math.Min(MaxScore, (int)m_rulesProperties[name] + m_sceneObjects.Count(p => (int)p.m_properties["team"] == team));
                    if (score != (int)m_rulesProperties[name])
                    {
                        m_rulesProperties[name] = score;
                        SendAll(EGameEventCode.GameRulesProperty, PropertyValue.Create(name, score));
                    }
                    if (score >= MaxScore)
                    {
                        EndRound(team);
                        return;
                    }
                }
            }
            if (Mode == EGameMode.DestroyBase)
            {
                BattleItem fallen = m_sceneObjects.FirstOrDefault(b => (int)b.m_properties["hp"] <= 0);
                if (fallen != null)
                {
                    EndRound(3 - (int)fallen.m_properties[ItemPropertiesName.Team]);
                }
            }
        }

        // The team alone among the living players in the point fills its capture, and holds the point once full.
        void Capture(BattleItem point)
        {
            int[] teams = m_items.Where(i => i.m_state == EItemStates.Alive && Distance2D(i.m_position, point.m_position) <= CAPTURE_RADIUS)
                .Select(i => i.Team).Distinct().ToArray();
            if (teams.Length != 1 || teams[0] == (int)point.m_properties["team"])
            {
                return;
            }
            int team = teams[0];
            float progress = (int)point.m_properties["capture_team"] == team ? (float)point.m_properties["capture_progress"] : 0f;
            progress = Math.Min(1f, progress + CAPTURE_PER_SECOND);
            SetProperty(point, "capture_team", team);
            SetProperty(point, "capture_progress", progress);
            if (progress >= 1f)
            {
                SetProperty(point, "team", team);
                Console.WriteLine("Battle (" + Level + "): team " + team + " holds point " + point.m_properties[ItemPropertiesName.Name]);
            }
        }

        static float Distance2D(Vec3 a, Vec3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
        }
    }
}
