/*
 * Builds the client-side record of a fired bullet from its replication snapshot. It copies the
 * bullet's static ids and resolves its caster and target among the items NetGame already knows at
 * that moment.
 */
using MMO.Common.NetData;

namespace MMO.Client.Unity.Items
{
    // A flying bullet, missile or mine.
    public class Bullet : Item
    {
        public Bullet(NetGame netGame, ItemReplicationSnapshot snapshot)
            : base(netGame, snapshot)
        {
            BulletDbId = snapshot.m_dbId;
            WeaponDbId = snapshot.m_weaponDbId;
            SlotId = snapshot.m_slotId;
            // FindItem returns null for ids that are not registered yet, and these properties are
            // set only here, so a caster or target created later stays unlinked.
            Caster = netGame.FindItem(snapshot.m_casterId);
            Target = netGame.FindItem(snapshot.m_targetId);
            // Null when the static bullet table has no row for this id, rather than throwing.
            DbRecord = StaticDb.Instance.bullet.ContainsKey(BulletDbId) ? StaticDb.Instance.bullet[BulletDbId] : null;
        }

        public int BulletDbId { get; private set; }
        public int WeaponDbId { get; private set; }
        // The slot of the caster's weapon that fired it, -1 if none.
        public int SlotId { get; private set; }
        public Item Caster { get; private set; }
        public Item Target { get; private set; }
        public StaticData.bullet DbRecord { get; private set; }
    }
}
