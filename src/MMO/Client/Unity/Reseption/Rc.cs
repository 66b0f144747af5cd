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

    // The reception server connection.
    public class Rc : IPhotonPeerListener
    {
        IRcListener m_listener;
        Core.GameSettings m_settings;
        Peer m_peer;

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
            m_peer.SendOperation((byte)code, request, handler, callback);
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
                m_peer.ClearPending();
                m_listener.OnDisconnect(statusCode);
            }
        }

        public void OnOperationResponse(OperationResponse operationResponse)
        {
            m_peer.DispatchResponse(operationResponse);
        }

        public void OnEvent(EventData eventData)
        {
        }
    }
}
