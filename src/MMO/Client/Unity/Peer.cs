using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace MMO.Client.Unity
{
    public class Peer : PhotonPeer
    {
        bool m_bReliable;

        public Peer(IPhotonPeerListener listener, ConnectionProtocol protocol, bool bReliable)
            : base(listener, protocol)
        {
            m_bReliable = bReliable;
        }

        public bool SendOperation(byte code, Dictionary<byte, object> parameters)
        {
            return OpCustom(code, parameters, m_bReliable);
        }
    }
}
