/*
 * Asks the battle server to put one weapon slot into a new state; the resulting ammo and state
 * come back through the WeaponState event that NetGame passes to the avatar.
 */
using System;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_ChangeWeaponState
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, int iWeaponId, byte slotType, MMO.Common.Operations.EWeaponState state, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.ChangeWeaponState.Request request = new MMO.Common.Operations.ChangeWeaponState.Request();
            request.m_weaponId = iWeaponId;
            request.m_slotType = slotType;
            request.m_state = state;
            netGame.SendOperation(EGameOperationCode.ChangeWeaponState, request, new Handler(), callback);
        }
    }
}
