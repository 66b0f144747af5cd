// Plain stand-in of the game's reception server (stubs/GameServer): its shop, store purchases, sales and rewards.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common;
using MMO.Common.NetData;

namespace GameServer
{
    public partial class Reception
    {
        // Golds for money, the pack sizes of the currency shop.
        static readonly Dictionary<int, int> s_goldPrices = new Dictionary<int, int> { { 2500, 250 }, { 7500, 650 }, { 25000, 2000 }, { 75000, 5400 }, { 250000, 16500 } };
        // The store's packs that aren't money: the starter pack gives its hat, the freedom pack a VIP month without ads.
        const int STARTER_PACK = 777, FREEDOM_PACK = 888, STARTER_HAT = 37;

        readonly HashSet<string> m_transactions = new HashSet<string>();
        readonly Dictionary<string, KeyValuePair<int, Rc2Cl_HaveReward>> m_rewards = new Dictionary<string, KeyValuePair<int, Rc2Cl_HaveReward>>();
        readonly Dictionary<string, int> m_sales = new Dictionary<string, int>();

        Cl2Sv_BuyGolds.Response OnBuyGolds(ServerPeer peer, Account account, Cl2Sv_BuyGolds.Request request)
        {
            Cl2Sv_BuyGolds.Response response = new Cl2Sv_BuyGolds.Response();
            int price;
            if (s_goldPrices.TryGetValue(request.m_iCount, out price) && account.TryPay(price, true))
            {
                account.m_golds += request.m_iCount;
                response.m_bSuccess = true;
                SendAccount(peer, account);
            }
            return response;
        }

        // A store purchase, credited once per transaction.
        Cl2Sv_BuyGolds.Response OnBuyMoney(ServerPeer peer, Account account, Cl2Sv_BuyGolds.Request request)
        {
            Cl2Sv_BuyGolds.Response response = new Cl2Sv_BuyGolds.Response();
            if (!m_transactions.Add(request.m_tid))
            {
                return response;
            }
            if (request.m_iCount == STARTER_PACK)
            {
                account.m_items.Add(new StaticData.item { custom_item_id = STARTER_HAT });
                response.m_iVehicleId = STARTER_HAT;
            }
            else if (request.m_iCount == FREEDOM_PACK)
            {
                account.m_vipEndSecondsTime = (int)DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds();
            }
            else
            {
                account.m_money += request.m_iCount;
            }
            response.m_bSuccess = true;
            SendAccount(peer, account);
            return response;
        }

        // Offers a vehicle the account doesn't own yet, the dearest for money.
        void OfferSale(ServerPeer peer, Account account)
        {
            StaticData.vehicle vehicle = StaticDb.Instance.vehicle.Values.Where(v => v.is_hard_price.Value == 1 && !account.m_items.Any(i => i.vehicle_id.Value == v.id.Value))
                .OrderByDescending(v => v.price.Value).FirstOrDefault();
            if (vehicle == null)
            {
                return;
            }
            SalesInfo sale = new SalesInfo { vehicleId = vehicle.id.Value, token = Guid.NewGuid().ToString() };
            m_sales[sale.token] = account.m_id;
            peer.SendEvent(new EventData { Code = (byte)EEventCode.SalesInfo, Parameters = OperationCodec.Write(sale) });
        }

        // Rewards a battle: the reward, and a bonus for watching a rewarded video; each is paid once against its token.
        public void GiveReward(int accountId, int money, int golds, int xp)
        {
            lock (m_lock)
            {
                foreach (int type in new[] { 0, 1 })
                {
                    Rc2Cl_HaveReward reward = new Rc2Cl_HaveReward { m_type = type, m_token = Guid.NewGuid().ToString(), m_money = money / (type + 1), m_gold = golds / (type + 1), m_xp = xp / (type + 1) };
                    m_rewards[reward.m_token] = new KeyValuePair<int, Rc2Cl_HaveReward>(accountId, reward);
                    foreach (ServerPeer peer in m_peers.Where(p => (p.UserData as Account)?.m_id == accountId)) SendReward(peer, reward);
                }
            }
        }

        // Gives the account golds and tells its player the new total, which the hangar's gift box opens into.
        public void Gift(int accountId, int golds)
        {
            lock (m_lock)
            {
                Account account = FindAccount(accountId);
                if (account == null)
                {
                    return;
                }
                account.m_golds += golds;
                Rc2Cl_Gift gift = new Rc2Cl_Gift { m_golds = account.m_golds };
                foreach (ServerPeer peer in m_peers.Where(p => p.UserData == account)) peer.SendEvent(new EventData { Code = (byte)EEventCode.Gift, Parameters = OperationCodec.Write(gift) });
            }
        }

        void SendRewards(ServerPeer peer, Account account)
        {
            foreach (KeyValuePair<int, Rc2Cl_HaveReward> reward in m_rewards.Values.Where(r => r.Key == account.m_id)) SendReward(peer, reward.Value);
        }

        void SendReward(ServerPeer peer, Rc2Cl_HaveReward reward)
        {
            peer.SendEvent(new EventData { Code = (byte)EEventCode.HaveReward, Parameters = OperationCodec.Write(reward) });
        }

        Cl2Rc_GetReward.Response OnGetReward(ServerPeer peer, Account account, Cl2Rc_GetReward.Request request)
        {
            KeyValuePair<int, Rc2Cl_HaveReward> reward;
            if (!m_rewards.TryGetValue(request.m_token, out reward) || reward.Key != account.m_id)
            {
                return new Cl2Rc_GetReward.Response();
            }
            m_rewards.Remove(request.m_token);
            account.m_money += reward.Value.m_money;
            account.m_golds += reward.Value.m_gold;
            account.m_xp += reward.Value.m_xp;
            SendAccount(peer, account);
            return new Cl2Rc_GetReward.Response { m_bSuccess = true };
        }
    }
}
