/*
 * Builds a common Jump request for the item iItemId and hands it to NetGame.SendOperation with a
 * new, empty Handler and the caller's callback.
 */
using System;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_Jump
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, int iItemId, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.Jump.Request request = new MMO.Common.Operations.Jump.Request();
            request.m_itemId = iItemId;
            netGame.SendOperation(EGameOperationCode.Jump, request, new Handler(), callback);
        }
    }
}
