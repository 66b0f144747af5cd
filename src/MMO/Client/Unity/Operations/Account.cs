/*
 * Defines request, response and handler types for three account operations sent to Rc. Each static
 * SendRequest builds the request and passes a new handler with the caller's callback. That
 * callback receives the handler as IOperationHandler together with an EOpRet. None of these
 * handlers adds logic of its own.
 */
using System;
using System.Collections.Generic;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Rc_TryChangeName
    {
        public class Request
        {
            public string m_name;
        }

        public class Response
        {
            /// <summary>
            /// m_iErrorCode holds one of these three values.
            /// </summary>
            public const int ERR_OK = 0;
            public const int ERR_INVALID_SYMBOL = 1;
            public const int ERR_NAME_USED = 2;

            public int m_iErrorCode;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        /// <summary>
        /// The name is sent unchecked; a bad character or a name already in use comes back only
        /// through m_iErrorCode.
        /// </summary>
        public static void SendRequest(Rc rc, string name, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TryChangeName, new Request { m_name = name }, new Handler(), callback);
        }
    }

    // Links the account to a store player id; the answer holds the other accounts linked to it (token to name).
    public class Cl2Rc_TrySaveLoadAcc
    {
        public class Request
        {
            public EAccSynchType m_type;
            public string m_identifier;
        }

        public class Response
        {
            public int m_error;
            public Dictionary<string, string> m_otherAccounts;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, EAccSynchType type, string identifier, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TrySaveLoadAcc, new Request { m_type = type, m_identifier = identifier }, new Handler(), callback);
        }
    }

    public class Cl2Rc_GetTopPlayers
    {
        /// <summary>
        /// Empty: the ranking request carries no input.
        /// </summary>
        public class Request
        {
        }

        public class Response
        {
            /// <summary>
            /// Answers come as four separate TopPlayerInfo fields next to the array; any of them
            /// may be missing if the server leaves it unset.
            /// </summary>
            public TopPlayerInfo[] m_top5;
            public TopPlayerInfo m_relativeTop;
            public TopPlayerInfo m_myPos;
            public TopPlayerInfo m_relativeBottom;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.GetTopPlayers, new Request(), new Handler(), callback);
        }
    }
}
