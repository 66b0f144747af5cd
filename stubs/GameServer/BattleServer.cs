// Plain stand-in of the battle server's operations (stubs/GameServer): the battle listener's connections enter the
// Battle of their player's game (found by the access token of EnterToWorld), and each operation is answered with its code
// and EOpRet (see EGameOperationCode).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.Operations;

namespace GameServer
{
    public partial class BattleServer
    {
        readonly object m_lock;
        readonly Func<string, Tuple<Account, GameRoom>> m_findPlayer;
        // The reception's reward of an account: money, golds, xp.
        internal Action<int, int, int, int> m_giveReward;
        // By game guid.
        readonly Dictionary<string, Battle> m_battles = new Dictionary<string, Battle>();
        readonly Dictionary<ServerPeer, Battle> m_battleOfPeer = new Dictionary<ServerPeer, Battle>();

        // findPlayer: the account of an access token and its game, null if either is unknown; called under the lock.
        public BattleServer(object syncRoot, Func<string, Tuple<Account, GameRoom>> findPlayer)
        {
            m_lock = syncRoot;
            m_findPlayer = findPlayer;
        }

        // The battle of a game, null until a player enters it.
        public Battle Find(string guid)
        {
            lock (m_lock)
            {
                Battle battle;
                return m_battles.TryGetValue(guid, out battle) ? battle : null;
            }
        }

        public void OnRequest(ServerPeer peer, OperationRequest request)
        {
            lock (m_lock)
            {
                Dictionary<byte, object> p = request.Parameters;
                Battle battle;
                m_battleOfPeer.TryGetValue(peer, out battle);
                bool bOk = true;
                switch ((EGameOperationCode)request.OperationCode)
                {
                    case EGameOperationCode.EnterToWorld: bOk = EnterToWorld(peer, OperationCodec.Read<EnterToWorld.Request>(p)); break;
                    case EGameOperationCode.TryChangeVehicle: bOk = battle != null && battle.TryChangeVehicle(peer, OperationCodec.Read<ChangeVehicle.Request>(p)); break;
                    case EGameOperationCode.EquipWeapon: bOk = battle != null && battle.EquipWeapon(peer, OperationCodec.Read<EquipWeapon.Request>(p)); break;
                    case EGameOperationCode.TrySpawn: bOk = battle != null && battle.TrySpawn(peer); break;
                    case EGameOperationCode.MoveItem: bOk = battle != null && battle.MoveItem(peer, OperationCodec.Read<MoveItem.Request>(p)); break;
                    case EGameOperationCode.LookToPoint: bOk = battle != null && battle.LookToPoint(peer, OperationCodec.Read<LookToPoint.Request>(p)); break;
                    case EGameOperationCode.Jump: bOk = battle != null && battle.Jump(peer, OperationCodec.Read<Jump.Request>(p)); break;
                    case EGameOperationCode.ChangeActiveWeapon: bOk = battle != null && battle.ChangeActiveWeapon(peer, OperationCodec.Read<ChangeActiveWeapon.Request>(p)); break;
                    case EGameOperationCode.SendGameRulesEvent: bOk = battle != null && battle.SendGameRulesEvent(peer, OperationCodec.Read<SendGameRulesEvent.Request>(p)); break;
                    case EGameOperationCode.WeaponAttack: bOk = battle != null && battle.WeaponAttack(peer, OperationCodec.Read<WeaponAttack.Request>(p)); break;
                    case EGameOperationCode.CreateExplosion: bOk = battle != null && battle.CreateExplosion(peer, OperationCodec.Read<CreateExplosion.Request>(p)); break;
                    case EGameOperationCode.ChangeWeaponState: bOk = battle != null && battle.ChangeWeaponState(peer, OperationCodec.Read<ChangeWeaponState.Request>(p)); break;
                    case EGameOperationCode.PickUp: bOk = battle != null && battle.PickUp(peer, OperationCodec.Read<MMO.Client.Unity.Operations.TryPickUp.Request>(p)); break;
                    case EGameOperationCode.DropWeapon: bOk = battle != null && battle.DropWeapon(peer, OperationCodec.Read<MMO.Client.Unity.Operations.Cl2Sv_DropWeapon.Request>(p)); break;
                    case EGameOperationCode.AiRequest: bOk = battle != null && battle.AiRequest(peer, OperationCodec.Read<Cl2Sv_AiRequest.Request>(p)); break;
                    case EGameOperationCode.SendEmojiMessage: bOk = battle != null && battle.SendEmojiMessage(peer, OperationCodec.Read<SendEmojiMessage.Request>(p)); break;
                }
                peer.SendOperationResponse(new OperationResponse
                {
                    OperationCode = request.OperationCode, ReturnCode = (short)(bOk ? EOpRet.Success : EOpRet.Error), Parameters = new Dictionary<byte, object>(),
                });
            }
        }

        // The connection's player leaves its battle; the battle ends with its last player.
        public void OnDisconnected(ServerPeer peer)
        {
            lock (m_lock)
            {
                Leave(peer);
            }
        }

        bool EnterToWorld(ServerPeer peer, EnterToWorld.Request request)
        {
            Tuple<Account, GameRoom> player = request.m_accessToken == null ? null : m_findPlayer(request.m_accessToken);
            if (player == null)
            {
                return false;
            }
            Leave(peer);
            Battle battle;
            if (!m_battles.TryGetValue(player.Item2.m_guid, out battle))
            {
                battle = m_battles[player.Item2.m_guid] = new Battle(player.Item2.m_map) { Lock = m_lock, RoundSeconds = RoundSeconds, SyncSeconds = SyncSeconds, MaxScore = MaxScore, GiveReward = m_giveReward };
            }
            m_battleOfPeer[peer] = battle;
            peer.UserData = player.Item1;
            return battle.EnterToWorld(peer, player.Item1.m_name ?? "Player " + player.Item1.m_id, request);
        }

        void Leave(ServerPeer peer)
        {
            Battle battle;
            if (!m_battleOfPeer.TryGetValue(peer, out battle))
            {
                return;
            }
            m_battleOfPeer.Remove(peer);
            battle.Leave(peer);
            if (!battle.HasPlayers)
            {
                foreach (KeyValuePair<string, Battle> entry in new List<KeyValuePair<string, Battle>>(m_battles))
                {
                    if (entry.Value == battle) m_battles.Remove(entry.Key);
                }
            }
        }
    }

    public partial class Reception
    {
        BattleServer m_battleServer;

        // The battles of the games, made on first use.
        public BattleServer Battles
        {
            get
            {
                lock (m_lock)
                {
                    return m_battleServer ?? (m_battleServer = new BattleServer(m_lock, token =>
                    {
                        Account account;
                        GameRoom game = m_accounts.TryGetValue(token, out account) ? GameOf(account.m_id) : null;
                        return game == null ? null : Tuple.Create(account, game);
                    }) { m_giveReward = GiveReward });
                }
            }
        }
    }
}
