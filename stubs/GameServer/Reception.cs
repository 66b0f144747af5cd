// Plain stand-in of the game's reception server (stubs/GameServer): accounts keyed by access token, kept in memory.
// It answers each operation from the request and that state.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using MMO.DbProxy.StaticData;
using StaticData.Upgrades;

namespace GameServer
{
    public class ActiveUpgrade
    {
        public EUpgradeType m_type;
        public int m_vehicleId;
        public int m_level;
        public DateTime m_start;
    }

    public class Account
    {
        public const int START_GOLDS = 1000;
        public const int START_MONEY = 50;

        public int m_id;
        public string m_token;
        public string m_name;
        public int m_money = START_MONEY;
        public int m_golds = START_GOLDS;
        public int m_xp;
        public DateTime m_created = DateTime.UtcNow;
        public int m_vipEndSecondsTime;
        public List<StaticData.item> m_items = new List<StaticData.item>();
        public List<Rc2Cl_QuestionTask> m_questions = new List<Rc2Cl_QuestionTask>();
        public ActiveUpgrade m_upgrade;

        // Takes the price in money (hard) or golds (soft); false when short.
        public bool TryPay(int price, bool bHard)
        {
            if (price > (bHard ? m_money : m_golds))
            {
                return false;
            }
            if (bHard) m_money -= price; else m_golds -= price;
            return true;
        }

        public Rc2Cl_AccountInfo ToInfo()
        {
            return new Rc2Cl_AccountInfo { m_name = m_name, m_money = m_money, m_golds = m_golds, m_xp = m_xp, m_createSecondsTime = (int)(DateTime.UtcNow - m_created).TotalSeconds, m_vipEndSecondsTime = m_vipEndSecondsTime, m_items = m_items.ToArray() };
        }
    }

    public partial class Reception
    {
        readonly PhotonListener m_listener;
        readonly object m_lock = new object();
        readonly List<ServerPeer> m_peers = new List<ServerPeer>();
        readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        readonly int m_protocolId;

        public Reception(int port, int protocolId = MMO.Common.Operations.Login.PROTOCOL_ID)
        {
            m_protocolId = protocolId;
            m_listener = new PhotonListener(port);
            m_listener.PeerConnected += OnPeerConnected;
        }

        public int Port { get { return m_listener.Port; } }

        public void Start() { StartLobby(); m_listener.Start(); }

        // Stops listening and drops every connection, as a server that goes down.
        public void Stop()
        {
            m_listener.Stop();
            StopLobby();
            lock (m_lock)
            {
                foreach (ServerPeer peer in m_peers) peer.Disconnect();
                m_peers.Clear();
            }
        }

        void OnPeerConnected(ServerPeer peer)
        {
            lock (m_lock) m_peers.Add(peer);
            peer.OperationRequest += OnOperationRequest;
            peer.Disconnected += p => { lock (m_lock) m_peers.Remove(p); };
            peer.Disconnected += OnSocialDisconnected;
        }

        void OnOperationRequest(ServerPeer peer, OperationRequest request)
        {
            lock (m_lock)
            {
                object response;
                Account account = peer.UserData as Account;
                switch ((EOperationCode)request.OperationCode)
                {
                    case EOperationCode.Login: response = OnLogin(peer, OperationCodec.Read<MMO.Common.Operations.Login.Request>(request.Parameters)); break;
                    case EOperationCode.TryBuyVehicle: response = OnTryBuyVehicle(peer, account, OperationCodec.Read<TryBuyVehicle.Request>(request.Parameters)); break;
                    case EOperationCode.TryBuyCustomItem: response = OnTryBuyCustomItem(peer, account, OperationCodec.Read<Cl2Rc_TryBuyCustomItem.Request>(request.Parameters)); break;
                    case EOperationCode.TryBuyWeapon: response = OnTryBuyWeapon(peer, account, OperationCodec.Read<MMO.Common.Operations.Cl2Rc_TryBuyWeapon.Request>(request.Parameters)); break;
                    case EOperationCode.TryStartUpgrade: response = OnTryStartUpgrade(peer, account, OperationCodec.Read<Cl2Rc_TryStartUpgrade.Request>(request.Parameters)); break;
                    case EOperationCode.TryEndUpgrade: response = OnTryEndUpgrade(peer, account, OperationCodec.Read<Cl2Rc_TryEndUpgrade.Request>(request.Parameters)); break;
                    case EOperationCode.BuyGolds: response = OnBuyGolds(peer, account, OperationCodec.Read<Cl2Sv_BuyGolds.Request>(request.Parameters)); break;
                    case EOperationCode.BuyMoney: response = OnBuyMoney(peer, account, OperationCodec.Read<Cl2Sv_BuyGolds.Request>(request.Parameters)); break;
                    case EOperationCode.GetReward: response = OnGetReward(peer, account, OperationCodec.Read<Cl2Rc_GetReward.Request>(request.Parameters)); break;
                    case EOperationCode.TryChangeName: response = OnTryChangeName(peer, account, OperationCodec.Read<Cl2Rc_TryChangeName.Request>(request.Parameters)); break;
                    case EOperationCode.TrySaveLoadAcc: response = OnTrySaveLoadAcc(account, OperationCodec.Read<Cl2Rc_TrySaveLoadAcc.Request>(request.Parameters)); break;
                    case EOperationCode.GetTopPlayers: response = OnGetTopPlayers(account); break;
                    case EOperationCode.ServerQuestionResult: response = OnServerQuestionResult(account, OperationCodec.Read<Cl2Rc_ServerQuestionResult.Request>(request.Parameters)); break;
                    default:
                        response = null;
                        OnSocialRequest(peer, account, request, ref response);
                        OnLobbyRequest(peer, account, request, ref response);
                        if (response == null)
                        {
                            peer.SendOperationResponse(new OperationResponse { OperationCode = request.OperationCode, ReturnCode = (short)EOpRet.Error, DebugMessage = "Unknown operation" });
                            return;
                        }
                        break;
                }
                peer.SendOperationResponse(new OperationResponse { OperationCode = request.OperationCode, Parameters = OperationCodec.Write(response) });
            }
        }

        MMO.Common.Operations.Login.Response OnLogin(ServerPeer peer, MMO.Common.Operations.Login.Request request)
        {
            MMO.Common.Operations.Login.Response response = new MMO.Common.Operations.Login.Response();
            if (request.m_protocolId != m_protocolId)
            {
                response.m_eLoginType = ELoginType.ErrorVersion;
                return response;
            }
            Account account;
            if (!m_accounts.TryGetValue(request.m_accessToken, out account))
            {
                account = new Account { m_id = m_accounts.Count + 1, m_token = request.m_accessToken };
                account.m_name = "Player" + account.m_id;
                // A new account owns everything that costs nothing.
                account.m_items.AddRange(StaticDb.Instance.vehicle.Where(v => v.Value.price.Value == 0).Select(v => new StaticData.item { vehicle_id = v.Key }));
                account.m_items.AddRange(StaticDb.Instance.weapon.Where(w => w.Value.price.Value == 0).Select(w => new StaticData.item { weapon_id = w.Key }));
                m_accounts[account.m_token] = account;
            }
            Console.WriteLine("Login: account " + account.m_id + " (" + account.m_name + ")");
            peer.UserData = account;
            SendAccount(peer, account);
            foreach (Rc2Cl_QuestionTask question in account.m_questions) SendQuestion(peer, question);
            SendRewards(peer, account);
            OfferSale(peer, account);
            OnSocialLogin(peer, account);
            response.m_eLoginType = ELoginType.Ok;
            response.m_iAccountId = account.m_id;
            return response;
        }
    

        // Asks the account's player a yes/no question, now if online, else at the next login, until answered.
        public void Ask(int accountId, string text)
        {
            lock (m_lock)
            {
                Account account = FindAccount(accountId);
                if (account == null)
                {
                    return;
                }
                Rc2Cl_QuestionTask question = new Rc2Cl_QuestionTask { m_guid = Guid.NewGuid().ToString(), m_text = text };
                account.m_questions.Add(question);
                foreach (ServerPeer peer in m_peers.Where(p => p.UserData == account)) SendQuestion(peer, question);
            }
        }

        // The account of that id, or null, said on the console, when there is none.
        Account FindAccount(int accountId)
        {
            Account account = m_accounts.Values.FirstOrDefault(a => a.m_id == accountId);
            if (account == null)
            {
                Console.WriteLine("No account " + accountId);
            }
            return account;
        }

        void SendQuestion(ServerPeer peer, Rc2Cl_QuestionTask question)
        {
            peer.SendEvent(new EventData { Code = (byte)EEventCode.QuestionTask, Parameters = OperationCodec.Write(question) });
        }

        Cl2Rc_ServerQuestionResult.Response OnServerQuestionResult(Account account, Cl2Rc_ServerQuestionResult.Request request)
        {
            Rc2Cl_QuestionTask question = account.m_questions.FirstOrDefault(q => q.m_guid == request.m_guid);
            if (question != null)
            {
                account.m_questions.Remove(question);
                Console.WriteLine("Question to account " + account.m_id + " \"" + question.m_text + "\": " + (request.m_bResult ? "yes" : "no"));
            }
            return new Cl2Rc_ServerQuestionResult.Response();
        }

        void SendAccount(ServerPeer peer, Account account)
        {
            peer.SendEvent(new EventData { Code = (byte)EEventCode.AccountInfo, Parameters = OperationCodec.Write(account.ToInfo()) });
        }

        // The social operations: chat, friends, groups and clans.
        partial void OnSocialRequest(ServerPeer peer, Account account, OperationRequest request, ref object response);

        // The way into a battle: game servers, matchmaking and custom games.
        partial void OnLobbyRequest(ServerPeer peer, Account account, OperationRequest request, ref object response);

        // Takes the price and adds the item to the account; false when short.
        bool TryBuy(ServerPeer peer, Account account, int price, bool bHard, StaticData.item item)
        {
            if (!account.TryPay(price, bHard))
            {
                return false;
            }
            account.m_items.Add(item);
            SendAccount(peer, account);
            return true;
        }

        // Buys the vehicle, or with -1 a random one that the account doesn't own yet and can pay for.
        TryBuyVehicle.Response OnTryBuyVehicle(ServerPeer peer, Account account, TryBuyVehicle.Request request)
        {
            TryBuyVehicle.Response response = new TryBuyVehicle.Response { m_iVehicleId = request.m_iVehicleId };
            List<int> notOwned = StaticDb.Instance.vehicle.Keys.Where(id => !account.m_items.Any(i => i.vehicle_id.Value == id)).ToList();
            List<int> affordable = notOwned.Where(id => StaticDb.Instance.vehicle[id].price.Value <= (StaticDb.Instance.vehicle[id].is_hard_price.Value == 1 ? account.m_money : account.m_golds)).ToList();
            if (response.m_iVehicleId == -1 && affordable.Count > 0)
            {
                response.m_iVehicleId = affordable[new Random().Next(affordable.Count)];
            }
            if (!notOwned.Contains(response.m_iVehicleId))
            {
                return response;
            }
            StaticData.vehicle vehicle = StaticDb.Instance.vehicle[response.m_iVehicleId];
            response.m_bSuccess = TryBuy(peer, account, vehicle.price.Value, vehicle.is_hard_price.Value == 1, new StaticData.item { vehicle_id = response.m_iVehicleId });
            return response;
        }

        Cl2Rc_TryBuyCustomItem.Response OnTryBuyCustomItem(ServerPeer peer, Account account, Cl2Rc_TryBuyCustomItem.Request request)
        {
            Cl2Rc_TryBuyCustomItem.Response response = new Cl2Rc_TryBuyCustomItem.Response();
            if (!StaticDb.Instance.custom_item.ContainsKey(request.m_id) || account.m_items.Any(i => i.custom_item_id.Value == request.m_id))
            {
                return response;
            }
            StaticData.custom_item customItem = StaticDb.Instance.custom_item[request.m_id];
            response.m_success = TryBuy(peer, account, customItem.price.Value, customItem.is_hard_price.Value == 1, new StaticData.item { custom_item_id = request.m_id });
            return response;
        }
    

        MMO.Common.Operations.Cl2Rc_TryBuyWeapon.Response OnTryBuyWeapon(ServerPeer peer, Account account, MMO.Common.Operations.Cl2Rc_TryBuyWeapon.Request request)
        {
            MMO.Common.Operations.Cl2Rc_TryBuyWeapon.Response response = new MMO.Common.Operations.Cl2Rc_TryBuyWeapon.Response { m_weaponId = request.m_weaponId };
            if (!StaticDb.Instance.weapon.ContainsKey(request.m_weaponId) || account.m_items.Any(i => i.weapon_id.Value == request.m_weaponId))
            {
                return response;
            }
            StaticData.weapon weapon = StaticDb.Instance.weapon[request.m_weaponId];
            response.m_success = TryBuy(peer, account, weapon.price.Value, weapon.is_hard_price.Value == 1, new StaticData.item { weapon_id = request.m_weaponId });
            return response;
        }

        static DbField<int> UpgradeLevel(StaticData.item item, EUpgradeType type)
        {
            switch (type)
            {
                case EUpgradeType.Tower: return item.upgrade_tower;
                case EUpgradeType.Cannon: return item.upgrade_gun;
                case EUpgradeType.Armor: return item.upgrade_armor;
                case EUpgradeType.Track: return item.upgrade_track;
                default: return item.upgrade_engine;
            }
        }

        // One upgrade runs at a time: it starts for golds, and its level is kept negative on the vehicle's item until it ends.
        Cl2Rc_TryStartUpgrade.Response OnTryStartUpgrade(ServerPeer peer, Account account, Cl2Rc_TryStartUpgrade.Request request)
        {
            Cl2Rc_TryStartUpgrade.Response response = new Cl2Rc_TryStartUpgrade.Response { m_iErrorCode = Cl2Rc_TryStartUpgrade.ERR_NO_UPGRADE };
            StaticData.item vehicle = account.m_items.FirstOrDefault(i => i.vehicle_id.Value == request.m_iVehicleId);
            if (!request.m_bCheck && vehicle != null)
            {
                int level = UpgradeLevel(vehicle, request.m_upgradeType).Value + 1;
                if (account.m_upgrade != null)
                {
                    response.m_iErrorCode = Cl2Rc_TryStartUpgrade.ERR_UPGRADE_RUNS;
                    return response;
                }
                if (level > 5 || !account.TryPay(UpgradesInfo.CalcStartPrice(level, request.m_iVehicleId), false))
                {
                    response.m_iErrorCode = Cl2Rc_TryStartUpgrade.ERR_NOT_ENOUGH_GOLDS;
                    return response;
                }
                UpgradeLevel(vehicle, request.m_upgradeType).Value = -level;
                account.m_upgrade = new ActiveUpgrade { m_type = request.m_upgradeType, m_vehicleId = request.m_iVehicleId, m_level = -level, m_start = DateTime.UtcNow };
                SendAccount(peer, account);
            }
            if (account.m_upgrade != null)
            {
                response.m_iErrorCode = Cl2Rc_TryStartUpgrade.ERR_OK;
                response.m_upgradeType = account.m_upgrade.m_type;
                response.m_upgradeLevel = account.m_upgrade.m_level;
                response.m_iVehicleId = account.m_upgrade.m_vehicleId;
                response.m_itemId = account.m_upgrade.m_vehicleId;
                response.m_timeDiff = (int)(DateTime.UtcNow - account.m_upgrade.m_start).TotalSeconds;
            }
            return response;
        }

        // Ends the running upgrade when its time is up, or at once for money.
        Cl2Rc_TryEndUpgrade.Response OnTryEndUpgrade(ServerPeer peer, Account account, Cl2Rc_TryEndUpgrade.Request request)
        {
            Cl2Rc_TryEndUpgrade.Response response = new Cl2Rc_TryEndUpgrade.Response { m_retCode = 1 };
            ActiveUpgrade upgrade = account.m_upgrade;
            if (upgrade == null || upgrade.m_type != request.m_upgradeType || upgrade.m_vehicleId != request.m_itemId)
            {
                return response;
            }
            bool bTimeUp = (DateTime.UtcNow - upgrade.m_start).TotalSeconds >= UpgradesInfo.CalcTimeSeconds(upgrade.m_level, upgrade.m_vehicleId);
            if (request.m_bHard ? !account.TryPay(UpgradesInfo.CalcEndPrice(upgrade.m_level, upgrade.m_vehicleId), true) : !bTimeUp)
            {
                return response;
            }
            UpgradeLevel(account.m_items.First(i => i.vehicle_id.Value == upgrade.m_vehicleId), upgrade.m_type).Value = -upgrade.m_level;
            account.m_upgrade = null;
            SendAccount(peer, account);
            response.m_retCode = 0;
            return response;
        }
    }
}
