/*
 * Friend operations on Rc: request, accept and delete. The first two reuse AccountOperation and
 * pass only the account id. DeleteFriend has its own handler, which updates Rc's friend state when
 * the server confirms.
 */
using System;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Rc_TryAddFriend : AccountOperation
    {
        public static void SendRequest(Rc rc, int accId, Action<IOperationHandler, EOpRet> callback)
        {
            Send(rc, EOperationCode.TryAddFriend, accId, callback);
        }
    }

    // Accepts the friend request of the account m_accId (Rc2Cl_AddFriendRequest).
    public class Cl2Rc_AddFriendSuccess : AccountOperation
    {
        public static void SendRequest(Rc rc, int accId, Action<IOperationHandler, EOpRet> callback)
        {
            Send(rc, EOperationCode.AddFriendSuccess, accId, callback);
        }
    }

    // The server tells the removed friend; the remover's list learns it from the response.
    public class Cl2Rc_DeleteFriend
    {
        public class Handler : OperationHandler<MMO.Common.Operations.Cl2Rc_DeleteFriend.Response>
        {
            internal Rc m_rc;

            /// <summary>
            /// Local state changes only on m_success. Every FriendInfo with that id leaves
            /// Rc.Friends, and its whisper channel, keyed by the friend's account id, leaves
            /// NotReadedMessages. On failure both stay as they were.
            /// </summary>
            protected override void OnResponse()
            {
                if (Response.m_success)
                {
                    m_rc.Friends.RemoveAll(friend => friend.id == Response.m_friendId);
                    m_rc.NotReadedMessages.Remove(Response.m_friendId);
                }
            }
        }

        public static void SendRequest(Rc rc, int friendId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.DeleteFriend, new MMO.Common.Operations.Cl2Rc_DeleteFriend.Request { m_friendId = friendId }, new Handler { m_rc = rc }, callback);
        }
    }
}
