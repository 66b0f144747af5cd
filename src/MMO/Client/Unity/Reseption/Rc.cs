using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity.Reseption
{
    public enum ERcConnectState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    // The reception server connection: sends each operation as a Photon operation and answers its callback with the response.
    public class Rc : IPhotonPeerListener
    {
        class PendingOperation
        {
            public IOperationHandler m_handler;
            public Action<Dictionary<byte, object>> m_setResponse;
            public Action<IOperationHandler, EOpRet> m_callback;
        }

        IRcListener m_listener;
        Core.GameSettings m_settings;
        Peer m_peer;
        Dictionary<byte, Queue<PendingOperation>> m_pending = new Dictionary<byte, Queue<PendingOperation>>();

        public Rc(IRcListener listener, Core.GameSettings settings)
        {
            m_listener = listener;
            m_settings = settings;
            ConnectState = ERcConnectState.Disconnected;
        }

        public ERcConnectState ConnectState { get; private set; }

        public int AccountId { get; private set; }

        public bool Init(Peer peer)
        {
            m_peer = peer;
            bool bStarted = peer.Connect(m_settings.ServerAddress, m_settings.ApplicationName);
            if (bStarted)
            {
                ConnectState = ERcConnectState.Connecting;
            }
            return bStarted;
        }

        public void Update()
        {
            if (m_peer != null)
            {
                m_peer.Service();
            }
        }

        public void SendOperation<TResponse>(EOperationCode code, object request, OperationHandler<TResponse> handler, Action<IOperationHandler, EOpRet> callback)
        {
            if (!m_pending.ContainsKey((byte)code))
            {
                m_pending[(byte)code] = new Queue<PendingOperation>();
            }
            m_pending[(byte)code].Enqueue(new PendingOperation { m_handler = handler, m_setResponse = handler.SetResponse, m_callback = callback });
            m_peer.SendOperation((byte)code, OperationCodec.Write(request));
        }

        internal void OnLogin(int iAccountId, string strToken)
        {
            AccountId = iAccountId;
            m_listener.OnLogining(iAccountId, strToken);
        }

        public void DebugReturn(DebugLevel level, string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void OnStatusChanged(StatusCode statusCode)
        {
            if (statusCode == StatusCode.Connect)
            {
                ConnectState = ERcConnectState.Connected;
                m_listener.OnConnect();
            }
            else
            {
                ConnectState = ERcConnectState.Disconnected;
                m_pending.Clear();
                m_listener.OnDisconnect(statusCode);
            }
        }

        public void OnOperationResponse(OperationResponse operationResponse)
        {
            Queue<PendingOperation> queue;
            if (!m_pending.TryGetValue(operationResponse.OperationCode, out queue) || queue.Count == 0)
            {
                return;
            }
            PendingOperation operation = queue.Dequeue();
            EOpRet retCode = (EOpRet)operationResponse.ReturnCode;
            if (retCode == EOpRet.Success)
            {
                operation.m_setResponse(operationResponse.Parameters);
            }
            if (operation.m_callback != null)
            {
                operation.m_callback(operation.m_handler, retCode);
            }
        }

        public void OnEvent(EventData eventData)
        {
        }
    }
}
