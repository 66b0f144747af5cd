/*
 * Sends the avatar's entry into the battle: token, vehicle, hat, parachute, two colors and a
 * weapon list. It is dropped silently if NetGame is not connected.
 */
using System;
using UnityEngine;
using MMO.Common;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_EnterToWorld
    {
        public class Handler : OperationHandler<object>
        {
        }

        public static void SendRequest(NetGame netGame, string accessToken, int iVehicleId, int iHatId, int iParachuteId, Color primaryColor, Color secondaryColor, int[] arWeapons, Action<IOperationHandler, EOpRet> callback)
        {
            MMO.Common.Operations.EnterToWorld.Request request = new MMO.Common.Operations.EnterToWorld.Request();
            request.m_accessToken = accessToken;
            request.m_vehicleId = iVehicleId;
            request.m_hatId = iHatId;
            request.m_parachuteId = iParachuteId;
            // Unity Color components are floats, so each color goes out as Vec4 in r, g, b, a
            // order without any conversion to bytes.
            request.m_primaryColor = new MMO.Common.Mathv.Vec4(primaryColor.r, primaryColor.g, primaryColor.b, primaryColor.a);
            request.m_secondaryColor = new MMO.Common.Mathv.Vec4(secondaryColor.r, secondaryColor.g, secondaryColor.b, secondaryColor.a);
            // The array is handed over as is; changing it before the send is serialized could
            // change what goes out.
            request.m_weapons = arWeapons;
            netGame.SendOperation(EGameOperationCode.EnterToWorld, request, new Handler(), callback);
        }
    }
}
