using System;
using System.Collections.Generic;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // The handler of one sent operation: it keeps the decoded response, which the callback reads.
    public class OperationHandler<TResponse> : IOperationHandler
    {
        public TResponse Response { get; private set; }

        public object GetResponse()
        {
            return Response;
        }

        internal void SetResponse(Dictionary<byte, object> parameters)
        {
            Response = OperationCodec.Read<TResponse>(parameters);
            OnResponse();
        }

        protected virtual void OnResponse()
        {
        }
    }

    // An operation on another account (m_accId), answered with its success.
    public class AccountOperation
    {
        public class Request
        {
            public int m_accId;
        }

        public class Response
        {
            public bool m_success;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        protected static void Send(Rc rc, EOperationCode code, int accId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(code, new Request { m_accId = accId }, new Handler(), callback);
        }
    }
}
