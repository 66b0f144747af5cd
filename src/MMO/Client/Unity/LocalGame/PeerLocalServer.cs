using ExitGames.Client.Photon;

namespace MMO.Client.Unity.LocalGame
{
    // The peer that plays against the server on this device: the address's host is replaced by 127.0.0.1.
    public class PeerLocalServer : Peer
    {
        public const string LocalHost = "127.0.0.1";

        public PeerLocalServer(IPhotonPeerListener listener, ConnectionProtocol protocol, bool bReliable)
            : base(listener, protocol, bReliable)
        {
        }

        public override bool Connect(string serverAddress, string applicationName)
        {
            return base.Connect(LocalHost + serverAddress.Substring(serverAddress.LastIndexOf(':')), applicationName);
        }
    }
}
