/*
 * Asks the battle server to switch the active weapon; the change itself shows up later through the
 * ItemActiveWeapon event in NetGame.
 */
using System;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_ChangeActiveWeapon
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, int iWeaponId, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.ChangeActiveWeapon.Request request = new MMO.Common.Operations.ChangeActiveWeapon.Request();
            request.m_weaponId = iWeaponId;
            netGame.SendOperation(EGameOperationCode.ChangeActiveWeapon, request, new Handler(), callback);
        }
    }
}
