using UnityEngine;
using MMO.Common.NetData;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity.Items
{
    // The avatar: the player of this client.
    public class MyItem : AvatarItem
    {
        public MyItem(NetGame netGame, ItemReplicationSnapshot snapshot)
            : base(netGame, snapshot)
        {
        }

        // One of its bullets exploded at vPos, hitting iHitItemId (-1 for none).
        public void TryCreateExplosion(Vector3 vPos, int iBulletItemId, int iHitItemId, int iWeaponDbId)
        {
            Cl2Sv_CreateExplosion.SendRequest(m_netGame, vPos, iBulletItemId, iHitItemId, iWeaponDbId, null);
        }
    }
}
