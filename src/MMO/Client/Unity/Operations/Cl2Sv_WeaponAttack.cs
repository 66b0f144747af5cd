/*
 * Reports one weapon attack to the game server. The attacker item, the weapon and slot used, the
 * shot's origin and direction, and the target, hit item and chunk ids are all copied straight into
 * a WeaponAttack request.
 */
using System;
using UnityEngine;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_WeaponAttack
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, int iItemId, int iWeaponId, int iSlot, Vector3 vPos, Vector3 vDirection, int iTargetItemId, int iHitItemId, int iChunkId, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.WeaponAttack.Request request = new MMO.Common.Operations.WeaponAttack.Request();
            request.m_itemId = iItemId;
            request.m_weaponId = iWeaponId;
            request.m_slot = iSlot;
            // Both vectors go through NetGame.ToVec3 before they are stored.
            request.m_position = NetGame.ToVec3(vPos);
            request.m_direction = NetGame.ToVec3(vDirection);
            request.m_targetItemId = iTargetItemId;
            request.m_hitItemId = iHitItemId;
            request.m_chunkId = iChunkId;
            netGame.SendOperation(EGameOperationCode.WeaponAttack, request, new Handler(), callback);
        }
    }
}
