/*
 * Asks the game server to turn the item iItemId toward a world point. The request is sent under
 * EGameOperationCode.LookToPoint with an empty Handler.
 */
using System;
using UnityEngine;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_LookToPoint
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, int iItemId, Vector3 vPoint, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.LookToPoint.Request request = new MMO.Common.Operations.LookToPoint.Request();
            request.m_itemId = iItemId;
            // The request stores what NetGame.ToVec3 makes of the Unity Vector3, not the Vector3
            // itself.
            request.m_point = NetGame.ToVec3(vPoint);
            netGame.SendOperation(EGameOperationCode.LookToPoint, request, new Handler(), callback);
        }
    }
}
