using System;
using MMO.Common;
using MMO.Common.Operations;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // Starts the next upgrade level of a vehicle for golds; with bCheck it only asks for the upgrade that runs. Either way,
    // a running upgrade answers with error code 0 and becomes Rc.ActiveUpgrade.
    public class Cl2Rc_TryStartUpgrade
    {
        public const int ERR_OK = 0;
        public const int ERR_NOT_ENOUGH_GOLDS = 1;
        public const int ERR_UPGRADE_RUNS = 2;
        public const int ERR_NO_UPGRADE = 3;

        public class Request
        {
            public EUpgradeType m_upgradeType;
            public int m_iVehicleId;
            public bool m_bCheck;
        }

        public class Response
        {
            public int m_iErrorCode;
            public EUpgradeType m_upgradeType;
            public int m_upgradeLevel;
            public int m_iVehicleId;
            public int m_itemId;
            public int m_timeDiff;
        }

        public class Handler : OperationHandler<Response>
        {
            internal Rc m_rc;

            protected override void OnResponse()
            {
                if (Response.m_iErrorCode == ERR_OK)
                {
                    m_rc.ActiveUpgrade = new ActiveUpgradeInfo { UpgradeType = Response.m_upgradeType, Level = Response.m_upgradeLevel, VehicleId = Response.m_iVehicleId, ItemId = Response.m_itemId, TimeDiff = Response.m_timeDiff, ResponceTime = UnityEngine.Time.time };
                }
            }
        }

        public static void SendRequest(Rc rc, EUpgradeType type, int vehicleId, bool bCheck, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TryStartUpgrade, new Request { m_upgradeType = type, m_iVehicleId = vehicleId, m_bCheck = bCheck }, new Handler { m_rc = rc }, callback);
        }
    }

    // Ends the running upgrade (the item is the vehicle's): bHard pays money to end it now, else it ends when its time is up.
    public class Cl2Rc_TryEndUpgrade
    {
        public class Request
        {
            public EUpgradeType m_upgradeType;
            public int m_itemId;
            public bool m_bHard;
        }

        public class Response
        {
            public int m_retCode;
        }

        public class Handler : OperationHandler<Response>
        {
            internal Rc m_rc;

            protected override void OnResponse()
            {
                if (Response.m_retCode == 0)
                {
                    m_rc.ActiveUpgrade = null;
                }
            }
        }

        public static void SendRequest(Rc rc, EUpgradeType type, int itemId, bool bHard, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TryEndUpgrade, new Request { m_upgradeType = type, m_itemId = itemId, m_bHard = bHard }, new Handler { m_rc = rc }, callback);
        }
    }
}
