/*
 * Request, response and handler types for purchases on Rc: vehicles, custom items, weapons and
 * golds. Only Cl2Rc_TryBuyCustomItem and Cl2Rc_TryBuyWeapon declare a SendRequest. For the vehicle
 * and gold types, the caller builds the Request and Handler itself.
 */
using System;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // Buying a vehicle: a given one, or with -1 a random one not owned yet (see Rc.TryBuyVehicle).
    public class TryBuyVehicle
    {
        public class Request
        {
            public int m_iVehicleId;
            public string m_tid;
            public string m_purchaseToken;
            public string m_token;
        }

        public class Response
        {
            public bool m_bSuccess;
            public int m_iVehicleId;
        }

        public class Handler : OperationHandler<Response>
        {
        }
    }

    public class Cl2Rc_TryBuyCustomItem
    {
        public class Request
        {
            public int m_id;
        }

        public class Response
        {
            public bool m_success;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, int id, Action<IOperationHandler, EOpRet> callback)
        {
            // The callback reads m_success from the Handler; no Rc state changes here.
            rc.SendOperation(EOperationCode.TryBuyCustomItem, new Request { m_id = id }, new Handler(), callback);
        }
    }

    public class Cl2Rc_TryBuyWeapon
    {
        /// <summary>
        /// The weapon purchase uses the Request and Response types from MMO.Common.Operations
        /// instead of nested ones, so any field change belongs there.
        /// </summary>
        public class Handler : OperationHandler<MMO.Common.Operations.Cl2Rc_TryBuyWeapon.Response>
        {
        }

        public static void SendRequest(Rc rc, int weaponId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TryBuyWeapon, new MMO.Common.Operations.Cl2Rc_TryBuyWeapon.Request { m_weaponId = weaponId }, new Handler(), callback);
        }
    }

    // Golds bought with money (Rc.TryBuyGold), or money bought in the store (Rc.TryBuyMoney).
    public class Cl2Sv_BuyGolds
    {
        public class Request
        {
            public int m_iCount;
            public string m_tid;
            public string m_purchaseToken;
        }

        public class Response
        {
            public bool m_bSuccess;
            public int m_iVehicleId;
        }

        public class Handler : OperationHandler<Response>
        {
        }
    }
}
