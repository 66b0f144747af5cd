/*
 * Four small senders for game-server operations: a game-rules event, a vehicle change, a weapon
 * equip and a spawn. Each builds a request from its arguments and calls NetGame.SendOperation with
 * a plain OperationHandler<object>. Only TrySpawn passes a callback on; the others send null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MMO.Common;
using MMO.Common.Operations;
using UnityEngine;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Sv_SendGameRulesEvent
    {
        public static void SendRequest(NetGame netGame, byte input, Dictionary<string, string> param)
        {
            // The Keys and Values of one Dictionary enumerate in the same order, so m_keys[i]
            // pairs with m_values[i]. param must not be null.
            SendGameRulesEvent.Request request = new SendGameRulesEvent.Request { m_input = input, m_keys = param.Keys.ToArray(), m_values = param.Values.ToArray() };
            netGame.SendOperation(EGameOperationCode.SendGameRulesEvent, request, new OperationHandler<object>(), null);
        }
    }

    public class Cl2Sv_TryChangeVehicle
    {
        public static void SendRequest(NetGame netGame, int vehicleId, Color primaryColor, Color secondaryColor)
        {
            ChangeVehicle.Request request = new ChangeVehicle.Request();
            request.m_vehicleId = vehicleId;
            // Each Color travels as a four-float array in r, g, b, a order.
            request.m_primaryColor = new[] { primaryColor.r, primaryColor.g, primaryColor.b, primaryColor.a };
            request.m_secondaryColor = new[] { secondaryColor.r, secondaryColor.g, secondaryColor.b, secondaryColor.a };
            netGame.SendOperation(EGameOperationCode.TryChangeVehicle, request, new OperationHandler<object>(), null);
        }
    }

    public class Cl2Sv_EquipWeapon
    {
        public static void SendRequest(NetGame netGame, int weaponDbId, int slot)
        {
            netGame.SendOperation(EGameOperationCode.EquipWeapon, new EquipWeapon.Request { m_weaponDbId = weaponDbId, m_slot = slot }, new OperationHandler<object>(), null);
        }
    }

    public class Cl2Sv_TrySpawn
    {
        public static void SendRequest(NetGame netGame, Action<IOperationHandler, EOpRet> callback)
        {
            // The Spawn.Request is sent as constructed, with no fields set.
            netGame.SendOperation(EGameOperationCode.TrySpawn, new Spawn.Request(), new OperationHandler<object>(), callback);
        }
    }
}
