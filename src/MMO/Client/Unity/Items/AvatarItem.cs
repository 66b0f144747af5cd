/*
 * Extends Item with the avatar's weapons by slot and the id of the weapon in hand, kept in step
 * with the server through the Apply methods that NetGame calls. ApplyWeapons rebuilds the slot
 * array from a snapshot, reusing each BaseWeapon whose slot and id are unchanged, so anything
 * holding it still sees its updates. Kills, deaths and xp are read from item properties.
 */
using System;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Client.Unity.Weapon;

namespace MMO.Client.Unity.Items
{
    // A player or a bot, with its weapons.
    public class AvatarItem : Item
    {
        public AvatarItem(NetGame netGame, ItemReplicationSnapshot snapshot)
            : base(netGame, snapshot)
        {
            // Starts empty, so the first ApplyWeapons has nothing to reuse and makes each weapon
            // new; no handler is set yet to hear it.
            Weapons = new BaseWeapon[0];
            ApplyWeapons(snapshot.m_weapons, snapshot.m_activeWeaponId);
        }

        // By slot, null where the slot is empty.
        public BaseWeapon[] Weapons { get; private set; }
        // The static data id of the weapon in hand, null for none.
        public int? ActiveWeaponId { get; private set; }

        public int KillsStats { get { return IntProperty(ItemPropertiesName.Kills); } }
        public int DeathStats { get { return IntProperty(ItemPropertiesName.Deads); } }
        public int Xp { get { return IntProperty(ItemPropertiesName.Xp); } }

        public Action onChangeWeapon;
        public Action<int> onChangeActiveWeapon;

        // A weapon in the same slot with the same id stays the same BaseWeapon.
        internal void ApplyWeapons(WeaponSnapshot[] weapons, int iActiveWeaponId)
        {
            // The new array matches the snapshot's length, or 0 when the snapshot is null; a null
            // entry leaves its slot empty.
            BaseWeapon[] arNew = new BaseWeapon[weapons != null ? weapons.Length : 0];
            for (int i = 0; i < arNew.Length; i++)
            {
                if (weapons[i] == null)
                {
                    continue;
                }
                // Reuse needs the same slot and the same id: if slot 1 held weapon 7 and the
                // snapshot's slot 1 is 7 again, that BaseWeapon gets the new state, while 9 there
                // makes a new one. Weapons in slots past the new length are dropped.
                if (i < Weapons.Length && Weapons[i] != null && Weapons[i].Id == weapons[i].m_weaponId)
                {
                    arNew[i] = Weapons[i];
                    arNew[i].ApplyState(weapons[i].m_state, weapons[i].m_currBullets, weapons[i].m_storageBullets);
                }
                else
                {
                    arNew[i] = new BaseWeapon(m_netGame, this, weapons[i]);
                }
            }
            Weapons = arNew;
            // A negative id means no weapon in hand.
            ActiveWeaponId = iActiveWeaponId >= 0 ? iActiveWeaponId : (int?)null;
            if (onChangeWeapon != null)
            {
                onChangeWeapon();
            }
        }

        internal void ApplyActiveWeapon(int iWeaponId)
        {
            ActiveWeaponId = iWeaponId >= 0 ? iWeaponId : (int?)null;
            if (onChangeActiveWeapon != null)
            {
                // Handlers get the raw id, negative values included.
                onChangeActiveWeapon(iWeaponId);
            }
        }

        internal void ApplyWeaponState(int iSlot, MMO.Common.Operations.EWeaponState state, int iCurrBullets, int iStorageBullets)
        {
            // A slot that is out of range or empty is ignored.
            if (iSlot >= 0 && iSlot < Weapons.Length && Weapons[iSlot] != null)
            {
                Weapons[iSlot].ApplyState(state, iCurrBullets, iStorageBullets);
            }
        }
    }
}
