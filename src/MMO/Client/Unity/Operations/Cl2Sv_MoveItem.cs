/*
 * Sends the item's movement state to the game server under EGameOperationCode.MoveItem: its move
 * and rotate amounts and its current position.
 */
using System;
using UnityEngine;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_MoveItem
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, int iItemId, float fMove, float fRotate, Vector3 vPos, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.MoveItem.Request request = new MMO.Common.Operations.MoveItem.Request();
            request.m_itemId = iItemId;
            request.m_move = fMove;
            request.m_rotate = fRotate;
            // Only the position goes through NetGame.ToVec3; fMove and fRotate are copied as plain
            // floats.
            request.m_position = NetGame.ToVec3(vPos);
            netGame.SendOperation(EGameOperationCode.MoveItem, request, new Handler(), callback);
        }
    }
}
