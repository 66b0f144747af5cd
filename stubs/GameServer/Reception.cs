// Plain stand-in of the game's reception server (stubs/GameServer): accounts keyed by access token, kept in memory.
// It answers each operation from the request and that state.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.Operations;

namespace GameServer
{
    public class Account
    {
        public int m_id;
        public string m_token;
        public string m_name;
    }

    public class Reception
    {
        readonly PhotonListener m_listener;
        readonly object m_lock = new object();
        readonly List<ServerPeer> m_peers = new List<ServerPeer>();
        readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        readonly int m_protocolId;

        public Reception(int port, int protocolId = Login.PROTOCOL_ID)
        {
            m_protocolId = protocolId;
            m_listener = new PhotonListener(port);
            m_listener.PeerConnected += OnPeerConnected;
        }

        public int Port { get { return m_listener.Port; } }

        public void Start() { m_listener.Start(); }

        // Stops listening and drops every connection, as a server that goes down.
        public void Stop()
        {
            m_listener.Stop();
            lock (m_lock)
            {
                foreach (ServerPeer peer in m_peers) peer.Disconnect();
                m_peers.Clear();
            }
        }

        void OnPeerConnected(ServerPeer peer)
        {
            lock (m_lock) m_peers.Add(peer);
            peer.OperationRequest += OnOperationRequest;
            peer.Disconnected += p => { lock (m_lock) m_peers.Remove(p); };
        }

        void OnOperationRequest(ServerPeer peer, OperationRequest request)
        {
            lock (m_lock)
            {
                object response;
                switch ((EOperationCode)request.OperationCode)
                {
                    case EOperationCode.Login: response = OnLogin(peer, OperationCodec.Read<Login.Request>(request.Parameters)); break;
                    default:
                        peer.SendOperationResponse(new OperationResponse { OperationCode = request.OperationCode, ReturnCode = (short)EOpRet.Error, DebugMessage = "Unknown operation" });
                        return;
                }
                peer.SendOperationResponse(new OperationResponse { OperationCode = request.OperationCode, Parameters = OperationCodec.Write(response) });
            }
        }

        Login.Response OnLogin(ServerPeer peer, Login.Request request)
        {
            Login.Response response = new Login.Response();
            if (request.m_protocolId != m_protocolId)
            {
                response.m_eLoginType = ELoginType.ErrorVersion;
                return response;
            }
            Account account;
            if (!m_accounts.TryGetValue(request.m_accessToken, out account))
            {
                account = new Account { m_id = m_accounts.Count + 1, m_token = request.m_accessToken };
                account.m_name = "Player" + account.m_id;
                m_accounts[account.m_token] = account;
            }
            Console.WriteLine("Login: account " + account.m_id + " (" + account.m_name + ")");
            peer.UserData = account;
            response.m_eLoginType = ELoginType.Ok;
            response.m_iAccountId = account.m_id;
            return response;
        }
    }
}
