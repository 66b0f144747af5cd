// Plain stand-in of the battle server's rules of the round (stubs/GameServer): the deathmatch drop when the game starts
// (its first player enters), where the players ride the aircraft until they jump, the round timer and the alive count every few seconds, and the end of the round, with each
// player's result, its reward through the reception, and the battle's result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Common.Operations;
using MMO.Common.World.Rules;

namespace GameServer
{
    public partial class BattleServer
    {
        // The length of a round in seconds, for the battles made from now on.
        public int RoundSeconds { get; set; } = 120;
        // Seconds between two round timer syncs.
        public int SyncSeconds { get; set; } = 5;
        // The score that wins a domination game.
        public int MaxScore { get; set; } = 100;
    }

    public partial class Battle
    {
        // Rules event of the deathmatch drop (Rules.Deathmatch: "startpos", "targetpos"), which the client's Aircraft flies.
        public const int GRE_START_GAME = (int)GameRulesEvent.GRE_START_GAME;
        // The aircraft's course over the level, high above the players' spawn points.
        public static readonly Vec3 DropStart = new Vec3(0f, 50f, -150f);
        public static readonly Vec3 DropTarget = new Vec3(0f, 50f, 150f);

        // Set by the battle server: its lock, the round length, the timer sync period and the reception's reward.
        public object Lock = new object();
        public int RoundSeconds = 120;
        public int SyncSeconds = 5;
        public Action<int, int, int, int> GiveReward;

        Timer m_timer;
        int m_timeLeft = -1;
        readonly HashSet<BattleItem> m_inAircraft = new HashSet<BattleItem>();

        public bool Started { get { return m_timeLeft >= 0; } }
        public bool Ended { get; private set; }
        public int TimeLeft { get { return m_timeLeft; } }

        // Called when a player has entered: the first one starts the game, whose drop follows a second later, when the
        // players' views are in the level; every player learns the time and the alive count.
        void OnEntered(BattleItem avatar)
        {
            if (!Started)
            {
                m_timeLeft = RoundSeconds;
                Console.WriteLine("Battle (" + Level + "): the round starts, " + RoundSeconds + " s");
                m_timer = new Timer(_ => { lock (Lock) Tick(); }, null, 1000, 1000);
            }
            SendRulesEvent(avatar.m_peer, (int)GameRulesEvent.GRE_SYNK_TIME, new Dictionary<string, object> { { "timer", m_timeLeft } });
            SendAlive();
        }

        // Once a second.
        void Tick()
        {
            if (Ended)
            {
                return;
            }
            if (!HasPlayers)
            {
                Stop();
                return;
            }
            if (m_timeLeft == RoundSeconds && Mode == EGameMode.Deathmatch)
            {
                Drop();
            }
            m_timeLeft = Math.Max(0, m_timeLeft - 1);
            TickMode();
            if (Ended)
            {
                return;
            }
            if (m_timeLeft == 0)
            {
                EndRound();
                return;
            }
            if (m_timeLeft % Math.Max(1, SyncSeconds) == 0)
            {
                SendRulesEvent(null, (int)GameRulesEvent.GRE_SYNK_TIME, new Dictionary<string, object> { { "timer", m_timeLeft } });
                SendAlive();
            }
        }

        void SendAlive()
        {
            SendRulesEvent(null, (int)GameRulesEvent.GRE_SYNK_ALIVE_PLAYERS, new Dictionary<string, object> { { "alive", m_items.Count(i => i.m_state == EItemStates.Alive || m_inAircraft.Contains(i)) } });
        }

        // The players board the aircraft: out of the world (Dead) until they jump from it. The bots, which the clients
        // put aside for the drop too, land at their spawn points.
        void Drop()
        {
            SendRulesEvent(null, GRE_START_GAME, new Dictionary<string, object> { { "startpos", DropStart }, { "targetpos", DropTarget } });
            foreach (BattleItem player in m_items.Where(i => i.m_peer != null && i.m_state == EItemStates.Alive))
            {
                m_inAircraft.Add(player);
                SetState(player, EItemStates.Dead);
            }
            foreach (BattleItem bot in m_items.Where(i => i.m_peer == null))
            {
                Land(bot);
            }
        }

        // The player's jump from the aircraft (BattleUi.OnPressJumpFromAir) brings it into the world.
        public bool SendGameRulesEvent(ServerPeer peer, SendGameRulesEvent.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null)
            {
                return false;
            }
            if (request.m_input == (byte)EWeaponInput.WI_JUMP && m_inAircraft.Remove(avatar))
            {
                SetState(avatar, EItemStates.Alive);
            }
            return true;
        }

        void SetState(BattleItem item, EItemStates state)
        {
            item.m_state = state;
            SendAll(EGameEventCode.ItemStateChanged, new Sv2Cl_ItemState { m_itemId = item.m_id, m_state = (byte)state });
        }

        // The places go by kills; each player gets its result and its reward, and everyone the battle's result.
        public void EndRound(int winTeam = 0)
        {
            if (Ended)
            {
                return;
            }
            Ended = true;
            Stop();
            SendRulesEvent(null, (int)GameRulesEvent.GRE_RESULT, new Dictionary<string, object>());
            foreach (BattleItem player in m_items.Where(i => i.m_peer != null).ToList())
            {
                int kills = (int)player.m_properties[ItemPropertiesName.Kills];
                int place = 1 + m_items.Count(i => (int)i.m_properties[ItemPropertiesName.Kills] > kills);
                PlayerGameResult result = new PlayerGameResult
                {
                    m_place = place, m_kills = kills, m_addMoney = 100 / place + 10 * kills, m_addGolds = kills, m_addXp = 50 + 20 * kills,
                };
                Console.WriteLine("Battle (" + Level + "): " + player.m_properties[ItemPropertiesName.Name] + " ends #" + place + ", kills " + kills
                    + ", money " + result.m_addMoney + ", golds " + result.m_addGolds + ", xp " + result.m_addXp);
                Send(player.m_peer, EGameEventCode.PlayerGameResult, result);
                Account account = player.m_peer.UserData as Account;
                if (account != null && GiveReward != null)
                {
                    GiveReward(account.m_id, result.m_addMoney, result.m_addGolds, result.m_addXp);
                }
            }
            IEnumerable<BattleItem> ranked = m_items.OrderByDescending(i => (int)i.m_properties[ItemPropertiesName.Kills]);
            SendAll(EGameEventCode.GameEndResult, new Sv2Cl_GameEndResult
            {
                m_winTeam = winTeam,
                m_players = ranked.Select(i => new PlayerScore
                {
                    m_name = (string)i.m_properties[ItemPropertiesName.Name], m_kills = (int)i.m_properties[ItemPropertiesName.Kills],
                    m_deads = (int)i.m_properties[ItemPropertiesName.Deads],
                }).ToArray(),
            });
        }

        void Stop()
        {
            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }
        }

        // To one player, or to all with null.
        void SendRulesEvent(ServerPeer peer, int iEventId, Dictionary<string, object> param)
        {
            Sv2Cl_GameRulesEvent ev = new Sv2Cl_GameRulesEvent { m_eventId = iEventId, m_params = PropertyValue.FromTable(param) };
            if (peer != null)
            {
                Send(peer, EGameEventCode.GameRulesEvent, ev);
            }
            else
            {
                SendAll(EGameEventCode.GameRulesEvent, ev);
            }
        }
    }
}
