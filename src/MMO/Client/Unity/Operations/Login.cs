/*
 * Logs in on Rc with an access token and the shared PROTOCOL_ID. On an Ok reply the handler calls
 * Rc.OnLogin with the account id from the response.
 */
using System;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    public class Login
    {
        public class Handler : OperationHandler<MMO.Common.Operations.Login.Response>
        {
            internal Rc m_rc;
            /// <summary>
            /// Kept from the request, because OnLogin takes the token from here and the account id
            /// from the response.
            /// </summary>
            internal string m_accessToken;

            protected override void OnResponse()
            {
                if (Response.m_eLoginType == MMO.Common.Operations.ELoginType.Ok)
                {
                    // Any login type other than Ok leaves Rc untouched; the callback can still
                    // read m_eLoginType.
                    m_rc.OnLogin(Response.m_iAccountId, m_accessToken);
                }
            }
        }

        public static void SendRequest(Rc rc, string accessToken, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.Login.Request request = new MMO.Common.Operations.Login.Request();
            request.m_accessToken = accessToken;
            request.m_protocolId = MMO.Common.Operations.Login.PROTOCOL_ID;
            rc.SendOperation(EOperationCode.Login, request, new Handler { m_rc = rc, m_accessToken = accessToken }, callback);
        }
    }
}
