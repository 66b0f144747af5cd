/*
 * Sends an AI request about one item between two points to the battle server. The callback is
 * null, so the answer and its EOpRet are ignored, and nothing goes out while disconnected.
 */
using UnityEngine;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_AiRequest
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, int iItemId, MMO.Common.Operations.Cl2Sv_AiRequest.EAiReqType reqType, Vector3 vFrom, Vector3 vTo)
        {
            MMO.Common.Operations.Cl2Sv_AiRequest.Request request = new MMO.Common.Operations.Cl2Sv_AiRequest.Request();
            request.m_itemId = iItemId;
            request.m_reqType = reqType;
            request.m_from = NetGame.ToVec3(vFrom);
            request.m_to = NetGame.ToVec3(vTo);
            netGame.SendOperation(EGameOperationCode.AiRequest, request, new Handler(), null);
        }
    }
}
