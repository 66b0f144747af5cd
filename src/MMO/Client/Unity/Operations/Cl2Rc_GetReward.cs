/*
 * Claims a reward by its token through Rc. The handler also drops that token from Rc's reward list
 * once the answer arrives.
 */
using System;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // Claims a reward by its token; the server pays it once.
    public class Cl2Rc_GetReward
    {
        public class Request
        {
            public string m_token;
        }

        public class Response
        {
            public bool m_bSuccess;
        }

        public class Handler : OperationHandler<Response>
        {
            internal Rc m_rc;
            internal string m_token;

            /// <summary>
            /// Runs on the answer whatever m_bSuccess holds, and removes every entry with the
            /// token, duplicates included.
            /// </summary>
            protected override void OnResponse()
            {
                m_rc.Rewards.RemoveAll(r => r.m_token == m_token);
            }
        }

        public static void SendRequest(Rc rc, string token, Action<IOperationHandler, EOpRet> callback)
        {
            // The handler keeps the Rc and the token because OnResponse has no other way to reach
            // them.
            rc.SendOperation(EOperationCode.GetReward, new Request { m_token = token }, new Handler { m_rc = rc, m_token = token }, callback);
        }
    }
}
