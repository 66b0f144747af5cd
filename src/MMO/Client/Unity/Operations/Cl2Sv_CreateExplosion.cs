/*
 * Reports an explosion at a position to the battle server; MyItem.TryCreateExplosion sends it with
 * a null callback, so that path ignores the answer.
 */
using System;
using UnityEngine;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_CreateExplosion
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, Vector3 vPos, int iBulletItemId, int iHitItemId, int iWeaponDbId, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.CreateExplosion.Request request = new MMO.Common.Operations.CreateExplosion.Request();
            // Positions are sent as Vec3; ToVec3 builds a new one from the Unity vector.
            request.m_position = NetGame.ToVec3(vPos);
            request.m_bulletItemId = iBulletItemId;
            request.m_hitItemId = iHitItemId;
            request.m_weaponDbId = iWeaponDbId;
            netGame.SendOperation(EGameOperationCode.CreateExplosion, request, new Handler(), callback);
        }
    }
}
