using MMO.Common;
using MMO.Common.NetData;

namespace MMO.Client.Unity.Items
{
    // Another player or a bot.
    public class ForeignItem : AvatarItem
    {
        public ForeignItem(NetGame netGame, ItemReplicationSnapshot snapshot)
            : base(netGame, snapshot)
        {
            Replication = snapshot;
        }

        // The ItemReplicationSnapshot it was made from, kept up to date with its state.
        public object Replication { get; private set; }

        internal override void ApplyState(EItemStates newState)
        {
            ((ItemReplicationSnapshot)Replication).m_state = (byte)newState;
            base.ApplyState(newState);
        }
    }
}
