// Replacement of the Photon client library (ExitGames.Client.Photon): the client peer. It connects over TCP on
// loopback in the background; Service() hands status changes, responses and events to the listener on the caller's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1 }
    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
    public enum PeerStateValue : byte { Disconnected = 0, Connecting = 1, Connected = 3, Disconnecting = 4 }
    public enum StatusCode
    {
        Connect = 1024, Disconnect = 1025, Exception = 1026, ExceptionOnConnect = 1023,
        TimeoutDisconnect = 1040, DisconnectByServer = 2041,
    }

    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnOperationResponse(OperationResponse operationResponse);
        void OnStatusChanged(StatusCode statusCode);
        void OnEvent(EventData eventData);
    }

    public class PhotonPeer
    {
        readonly IPhotonPeerListener m_listener;
        readonly ConcurrentQueue<object> m_incoming = new ConcurrentQueue<object>();
        TcpClient m_client;
        NetworkStream m_stream;
        int m_connection;

        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            m_listener = listener;
            UsedProtocol = protocolType;
        }

        public ConnectionProtocol UsedProtocol { get; private set; }
        public PeerStateValue PeerState { get; private set; }
        // As over UDP, a refused connect is tried again until this many milliseconds have passed.
        public int DisconnectTimeout { get; set; } = 10000;

        // serverAddress is "host:port".
        public virtual bool Connect(string serverAddress, string applicationName)
        {
            if (PeerState != PeerStateValue.Disconnected) return false;
            int colon = serverAddress.LastIndexOf(':');
            if (colon < 0) return false;
            string host = serverAddress.Substring(0, colon);
            int port = int.Parse(serverAddress.Substring(colon + 1));
            PeerState = PeerStateValue.Connecting;
            int connection = ++m_connection;
            // Connects over TCP on a background thread whatever UsedProtocol says, unlike Photon,
            // whose Udp protocol sends over UDP.
            new Thread(() => Run(connection, host, port)) { IsBackground = true }.Start();
            return true;
        }

        void Run(int connection, string host, int port)
        {
            DateTime giveUp = DateTime.UtcNow.AddMilliseconds(UsedProtocol == ConnectionProtocol.Udp ? DisconnectTimeout : 0);
            TcpClient client = null;
            while (client == null)
            {
                try
                {
                    client = new TcpClient(host, port) { NoDelay = true };
                }
                catch (SocketException)
                {
                    if (DateTime.UtcNow >= giveUp || connection != m_connection) { m_incoming.Enqueue(new Status(connection, StatusCode.ExceptionOnConnect)); return; }
                    Thread.Sleep(500);
                }
            }
            if (connection != m_connection) { client.Close(); return; }
            m_client = client;
            m_stream = client.GetStream();
            m_incoming.Enqueue(new Status(connection, StatusCode.Connect));
            object message;
            while ((message = Protocol.Read(m_stream)) != null) m_incoming.Enqueue(message);
            m_incoming.Enqueue(new Status(connection, StatusCode.DisconnectByServer));
        }

        public void Disconnect()
        {
            if (PeerState == PeerStateValue.Disconnected) return;
            m_connection++;
            m_client?.Close();
            m_client = null;
            m_stream = null;
            // The state goes straight to Disconnected here, where Photon passes through
            // Disconnecting first.
            PeerState = PeerStateValue.Disconnected;
            m_incoming.Enqueue(new Status(m_connection, StatusCode.Disconnect));
        }

        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable)
        {
            NetworkStream stream = m_stream;
            if (PeerState != PeerStateValue.Connected || stream == null) return false;
            try
            {
                // Sends at once on the caller's thread and ignores sendReliable, whereas Photon
                // queues the operation until Service or SendOutgoingCommands sends it.
                Protocol.Write(stream, new OperationRequest { OperationCode = customOpCode, Parameters = customOpParameters ?? new Dictionary<byte, object>() });
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }

        // Dispatches what arrived since the last call, on this thread.
        public void Service()
        {
            while (m_incoming.TryDequeue(out object message))
            {
                if (message is Status status)
                {
                    if (status.connection != m_connection) continue;
                    if (status.code == StatusCode.Connect) PeerState = PeerStateValue.Connected;
                    else if (status.code != StatusCode.Disconnect) { PeerState = PeerStateValue.Disconnected; m_client = null; m_stream = null; }
                    m_listener.OnStatusChanged(status.code);
                }
                else if (message is OperationResponse response) m_listener.OnOperationResponse(response);
                else if (message is EventData ev) m_listener.OnEvent(ev);
            }
        }

        class Status
        {
            public readonly int connection;
            public readonly StatusCode code;
            public Status(int connection, StatusCode code) { this.connection = connection; this.code = code; }
        }
    }
}
