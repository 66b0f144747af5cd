/*
 * Wraps a PhotonPeer so that each sent operation is matched to its response. SendOperation queues
 * the handler and callback under the operation code, then sends the request as encoded by
 * OperationCodec. DispatchResponse takes the oldest queued entry for the response's code, decodes
 * the response on success and calls the callback.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity
{
    // A server connection: sends each operation as a Photon operation and answers its callback when the response arrives.
    public class Peer : PhotonPeer
    {
        class PendingOperation
        {
            public IOperationHandler m_handler;
            /// <summary>
            /// SetResponse is bound to the typed handler, so dispatch can decode into TResponse
            /// without knowing that type.
            /// </summary>
            public Action<Dictionary<byte, object>> m_setResponse;
            public Action<IOperationHandler, EOpRet> m_callback;
        }

        bool m_bReliable;
        /// <summary>
        /// One FIFO queue per operation code. For example, two Jump sends followed by two Jump
        /// replies reach the first and then the second handler, in send order.
        /// </summary>
        Dictionary<byte, Queue<PendingOperation>> m_pending = new Dictionary<byte, Queue<PendingOperation>>();

        public Peer(IPhotonPeerListener listener, ConnectionProtocol protocol, bool bReliable)
            : base(listener, protocol)
        {
            m_bReliable = bReliable;
        }

        public void SendOperation<TResponse>(byte code, object request, OperationHandler<TResponse> handler, Action<IOperationHandler, EOpRet> callback)
        {
            if (!m_pending.ContainsKey(code))
            {
                m_pending[code] = new Queue<PendingOperation>();
            }
            m_pending[code].Enqueue(new PendingOperation { m_handler = handler, m_setResponse = handler.SetResponse, m_callback = callback });
            OpCustom(code, OperationCodec.Write(request), m_bReliable);
        }

        // Called by the listener for each operation response; the oldest pending operation of that code gets it.
        public void DispatchResponse(OperationResponse operationResponse)
        {
            Queue<PendingOperation> queue;
            // A response with no queued operation of its code is dropped, and so is one that
            // arrives after ClearPending.
            if (!m_pending.TryGetValue(operationResponse.OperationCode, out queue) || queue.Count == 0)
            {
                return;
            }
            PendingOperation operation = queue.Dequeue();
            EOpRet retCode = (EOpRet)operationResponse.ReturnCode;
            // On any other return code the response is not decoded and the handler's Response
            // stays default, but the callback still runs with that code.
            if (retCode == EOpRet.Success)
            {
                operation.m_setResponse(operationResponse.Parameters);
            }
            if (operation.m_callback != null)
            {
                operation.m_callback(operation.m_handler, retCode);
            }
        }

        public void ClearPending()
        {
            // Pending callbacks are discarded and never run.
            m_pending.Clear();
        }
    }
}
