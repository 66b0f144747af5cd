using System;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    // The player takes a weapon lying in the world into a slot; the slot's weapon, if any, is dropped in its place.
    public class TryPickUp
    {
        public class Request
        {
            public int m_itemId;
            public int m_weaponItemId;
            public int m_slot;
        }

        public static void SendRequest(NetGame netGame, Item player, Item weapon, ushort slot, Action<IOperationHandler, EOpRet> callback)
        {
            Request request = new Request { m_itemId = player.Id, m_weaponItemId = weapon.Id, m_slot = slot };
            netGame.SendOperation(EGameOperationCode.PickUp, request, new OperationHandler<object>(), callback);
        }
    }

    // The player drops the weapon of a slot: it lies in the world, to be picked up.
    public class Cl2Sv_DropWeapon
    {
        public class Request
        {
            public int m_weaponId;
            public int m_slot;
        }

        public static void SendRequest(NetGame netGame, int weaponId, int slot)
        {
            netGame.SendOperation(EGameOperationCode.DropWeapon, new Request { m_weaponId = weaponId, m_slot = slot }, new OperationHandler<object>(), null);
        }
    }
}
