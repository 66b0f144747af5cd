/*
 * Sends an emoji string to the game server under EGameOperationCode.SendEmojiMessage. The callback
 * is null, so the caller gets no notice of the reply.
 */
using System;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_SendEmojiMessage
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, string emoji)
        {
            MMO.Common.Operations.SendEmojiMessage.Request request = new MMO.Common.Operations.SendEmojiMessage.Request();
            request.m_emoji = emoji;
            netGame.SendOperation(EGameOperationCode.SendEmojiMessage, request, new Handler(), null);
        }
    }
}
