// Plain stand-in of the game's reception server (stubs/GameServer): names, store account links and the xp ranking.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;
using MMO.Client.Unity.Operations;
using MMO.Common.NetData;

namespace GameServer
{
    public partial class Reception
    {
        const string FORBIDDEN_NAME_SYMBOLS = "'\0\\/\"`,.|";

        // Store player id to the accounts linked to it.
        readonly Dictionary<string, List<Account>> m_links = new Dictionary<string, List<Account>>();

        Cl2Rc_TryChangeName.Response OnTryChangeName(ServerPeer peer, Account account, Cl2Rc_TryChangeName.Request request)
        {
            Cl2Rc_TryChangeName.Response response = new Cl2Rc_TryChangeName.Response();
            if (string.IsNullOrEmpty(request.m_name) || request.m_name.Length > 12 || request.m_name.IndexOfAny(FORBIDDEN_NAME_SYMBOLS.ToCharArray()) >= 0)
            {
                response.m_iErrorCode = Cl2Rc_TryChangeName.Response.ERR_INVALID_SYMBOL;
            }
            else if (m_accounts.Values.Any(a => a != account && a.m_name == request.m_name))
            {
                response.m_iErrorCode = Cl2Rc_TryChangeName.Response.ERR_NAME_USED;
            }
            else
            {
                account.m_name = request.m_name;
                SendAccount(peer, account);
            }
            return response;
        }

        Cl2Rc_TrySaveLoadAcc.Response OnTrySaveLoadAcc(Account account, Cl2Rc_TrySaveLoadAcc.Request request)
        {
            List<Account> linked;
            if (!m_links.TryGetValue(request.m_identifier, out linked))
            {
                m_links[request.m_identifier] = linked = new List<Account>();
            }
            if (!linked.Contains(account))
            {
                linked.Add(account);
            }
            return new Cl2Rc_TrySaveLoadAcc.Response { m_otherAccounts = linked.Where(a => a != account).ToDictionary(a => a.m_token, a => a.m_name) };
        }

        // The top 5 by xp, and the player between the places just above and below.
        Cl2Rc_GetTopPlayers.Response OnGetTopPlayers(Account account)
        {
            List<TopPlayerInfo> ranking = m_accounts.Values.OrderByDescending(a => a.m_xp).ThenBy(a => a.m_id)
                .Select((a, i) => new TopPlayerInfo { pos = i + 1, name = a.m_name, xp = a.m_xp }).ToList();
            int mine = m_accounts.Values.OrderByDescending(a => a.m_xp).ThenBy(a => a.m_id).ToList().IndexOf(account);
            TopPlayerInfo none = new TopPlayerInfo { name = string.Empty };
            return new Cl2Rc_GetTopPlayers.Response
            {
                m_top5 = ranking.Take(5).ToArray(),
                m_relativeTop = mine > 0 ? ranking[mine - 1] : none,
                m_myPos = ranking[mine],
                m_relativeBottom = mine + 1 < ranking.Count ? ranking[mine + 1] : none,
            };
        }
    }
}
