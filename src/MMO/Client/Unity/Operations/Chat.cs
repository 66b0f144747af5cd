/*
 * Chat operations sent to Rc. Cl2Rc_ChatState opens or closes a channel, Cl2Rc_ChatMessage posts
 * one line, and Cl2Rc_BanChat carries the ban data. The first two pair their types with a
 * SendRequest that builds the request and supplies a new handler. In every case the caller's
 * callback gets the handler and an EOpRet.
 */
using System;
using MMO.Common;
using MMO.Common.Operations;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // Opens or closes a group channel: the server relays its lines to those who have it open, and replays its history after m_lastMessageId.
    public class Cl2Rc_ChatState
    {
        public class Request
        {
            public int m_channelId;
            public EChatSatet m_state;
            public int m_lastMessageId;
        }

        /// <summary>
        /// Empty: the callback's EOpRet is the only sign of whether the open or close worked.
        /// </summary>
        public class Response
        {
        }

        public class Handler : OperationHandler<Response>
        {
        }

        /// <summary>
        /// Opening and closing go through the same operation; only the state field tells them
        /// apart.
        /// </summary>
        public static void SendRequest(Rc rc, int channelId, EChatSatet state, int lastMessageId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.ChatState, new Request { m_channelId = channelId, m_state = state, m_lastMessageId = lastMessageId }, new Handler(), callback);
        }
    }

    public class Cl2Rc_ChatMessage
    {
        public class Request
        {
            public int m_channelId;
            public EChatMessageType m_eType;
            public string m_strMessage;
        }

        public class Response
        {
            /// <summary>
            /// Whether the server accepted the line; read it from the handler passed to the
            /// callback.
            /// </summary>
            public bool m_success;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, int channelId, EChatMessageType eType, string strMessage, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.ChatMessage, new Request { m_channelId = channelId, m_eType = eType, m_strMessage = strMessage }, new Handler(), callback);
        }
    }

    // A moderator's chat ban (Rc.TryBanChat).
    public class Cl2Rc_BanChat
    {
        /// <summary>
        /// The ban names its target both by user name and by account id, and is scoped to one
        /// channel.
        /// </summary>
        public class Request
        {
            public int m_channelId;
            public string m_userName;
            public string m_message;
            public int m_hours;
            public int m_accId;
        }

        public class Response
        {
            public bool m_success;
        }

        public class Handler : OperationHandler<Response>
        {
        }
    }
}
