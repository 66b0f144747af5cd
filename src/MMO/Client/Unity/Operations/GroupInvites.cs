/*
 * Group invite senders on Rc: TryAddToGroup invites the account accId, and AddToGroupSuccess
 * accepts an invite. Both reuse AccountOperation, so each sends only m_accId and gets back an
 * m_success flag.
 */
using System;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Rc_TryAddToGroup : AccountOperation
    {
        public static void SendRequest(Rc rc, int accId, Action<IOperationHandler, EOpRet> callback)
        {
            Send(rc, EOperationCode.TryAddToGroup, accId, callback);
        }
    }

    // Accepts the group invite of the account m_accId (Rc2Cl_GroupRequest).
    public class Cl2Rc_AddToGroupSuccess : AccountOperation
    {
        public static void SendRequest(Rc rc, int accId, Action<IOperationHandler, EOpRet> callback)
        {
            Send(rc, EOperationCode.AddToGroupSuccess, accId, callback);
        }
    }
}
