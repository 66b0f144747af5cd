/*
 * Client senders for clan operations on the reception connection Rc: create, invite, fetch info,
 * kick and top list. Two handlers write their decoded response into Rc state: GetClanInfo fills
 * Rc.ClanInfo, and GetTopClans replaces Rc.TopClans. The rest only decode the reply for the
 * callback to read.
 */
using System;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Rc_TryCreateClan
    {
        /// <summary>
        /// The result of a create attempt, read from Response.m_retCode. ERR_OK is the first
        /// member, so its value is 0.
        /// </summary>
        public enum Responses
        {
            ERR_OK,
            ERR_INVALID_SYM_NAME,
            ERR_NAME_USED,
            ERR_INVALID_SYM_SHORTNAME,
            ERR_SHORTNAME_USED,
            ERR_NOT_FREE_ROOM,
            ERR_UNKNOWN,
        }

        public class Request
        {
            public string m_name;
            public string m_shortName;
        }

        public class Response
        {
            public Responses m_retCode;
            public int m_clanId;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        /// <summary>
        /// Sent under EOperationCode.TryCreateClan; the callback reads m_retCode and m_clanId from
        /// the Handler.
        /// </summary>
        public static void SendRequest(Rc rc, string name, string shortName, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TryCreateClan, new Request { m_name = name, m_shortName = shortName }, new Handler(), callback);
        }
    }

    // Takes the account m_accId into the inviter's clan.
    public class Cl2Rc_InviteToClan : AccountOperation
    {
        /// <summary>
        /// Uses AccountOperation.Send, so the reply is only an m_success flag.
        /// </summary>
        public static void SendRequest(Rc rc, int accId, Action<IOperationHandler, EOpRet> callback)
        {
            Send(rc, EOperationCode.InviteToClan, accId, callback);
        }
    }

    // The info of the player's own clan becomes Rc.ClanInfo.
    public class Cl2Rc_GetClanInfo
    {
        public class MemberInfo
        {
            public int m_id;
            public string m_name;
            public DateTime m_onlineUtf;
        }

        public class Request
        {
            public int m_clanId;
        }

        public class Response
        {
            public int m_clanId;
            public string m_name;
            public int m_leaderId;
            public int m_score;
            public int m_clanChatChannelId;
            public MemberInfo[] m_members;
        }

        public class Handler : OperationHandler<Response>
        {
            internal Rc m_rc;

            /// <summary>
            /// A reply for any clan id other than Rc.ClanId is ignored, so a late answer cannot
            /// overwrite ClanInfo after the id has changed. Rc.OnChat clears ClanInfo and asks
            /// again whenever the id changes.
            /// </summary>
            protected override void OnResponse()
            {
                if (Response.m_clanId == m_rc.ClanId)
                {
                    m_rc.ClanInfo = Response;
                }
            }
        }

        public static void SendRequest(Rc rc, int clanId, Action<IOperationHandler, EOpRet> callback)
        {
            // The Handler keeps rc so that OnResponse can write ClanInfo back into the same
            // connection.
            rc.SendOperation(EOperationCode.GetClanInfo, new Request { m_clanId = clanId }, new Handler { m_rc = rc }, callback);
        }
    }

    // The leader kicks a member; a member kicks itself to leave.
    public class Cl2Rc_KickFromClan
    {
        public class Request
        {
            public int m_accId;
            public int m_clanId;
        }

        public class Response
        {
            public bool m_success;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, int accId, int clanId)
        {
            // Overload without a callback; it forwards null.
            SendRequest(rc, accId, clanId, null);
        }

        public static void SendRequest(Rc rc, int accId, int clanId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.KickFromClan, new Request { m_accId = accId, m_clanId = clanId }, new Handler(), callback);
        }
    }

    // The best clans by score become Rc.TopClans.
    public class Cl2Rc_GetTopClans
    {
        public class CashItem
        {
            public string m_name;
            public int m_members;
            public int m_score;
        }

        public class Request
        {
        }

        public class Response
        {
            public CashItem[] m_clans;
        }

        public class Handler : OperationHandler<Response>
        {
            internal Rc m_rc;

            protected override void OnResponse()
            {
                // The whole array is replaced, not merged, with whatever the response decoded to.
                m_rc.TopClans = Response.m_clans;
            }
        }

        public static void SendRequest(Rc rc, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.GetTopClans, new Request(), new Handler { m_rc = rc }, callback);
        }
    }
}
