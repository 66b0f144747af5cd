using MMO.Common.NetData;

namespace MMO.Client.Unity.Items
{
    // A weapon lying in the world, to be picked up.
    public class Weapon : Item
    {
        public Weapon(NetGame netGame, ItemReplicationSnapshot snapshot)
            : base(netGame, snapshot)
        {
            DbRecord = StaticDb.Instance.weapon[snapshot.m_dbId];
        }

        public MMO.DbProxy.StaticData.weapon DbRecord { get; private set; }
    }
}
