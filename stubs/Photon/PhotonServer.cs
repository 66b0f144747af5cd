// Replacement of the Photon server side (stubs/Photon): the listening end that stubs/GameServer uses. Each peer reads
// its requests on its own thread and hands them to the server's handler.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public class PhotonListener
    {
        readonly TcpListener m_listener;

        public PhotonListener(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }
        public event Action<ServerPeer> PeerConnected;

        public void Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        ServerPeer peer = new ServerPeer(m_listener.AcceptTcpClient());
                        PeerConnected?.Invoke(peer);
                        peer.Start();
                    }
                }
                catch (SocketException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { m_listener.Stop(); }
    }

    public class ServerPeer
    {
        static int s_nextId;
        readonly TcpClient m_client;
        readonly NetworkStream m_stream;

        internal ServerPeer(TcpClient client)
        {
            m_client = client;
            m_client.NoDelay = true;
            m_stream = client.GetStream();
            Id = Interlocked.Increment(ref s_nextId);
        }

        public int Id { get; private set; }
        public object UserData { get; set; }
        public event Action<ServerPeer, OperationRequest> OperationRequest;
        public event Action<ServerPeer> Disconnected;

        internal void Start()
        {
            new Thread(() =>
            {
                object message;
                while ((message = Protocol.Read(m_stream)) != null) OperationRequest?.Invoke(this, (OperationRequest)message);
                Disconnected?.Invoke(this);
            }) { IsBackground = true }.Start();
        }

        public void SendOperationResponse(OperationResponse response) { Send(response); }
        public void SendEvent(EventData eventData) { Send(eventData); }
        public void Disconnect() { m_client.Close(); }

        void Send(object message)
        {
            try { Protocol.Write(m_stream, message); }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) { }
        }
    }
}
