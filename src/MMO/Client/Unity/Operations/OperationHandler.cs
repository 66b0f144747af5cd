using System.Collections.Generic;
using MMO.Common;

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
}
