using System;
using MMO.Common;
using MMO.Common.Operations;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // Starts the next upgrade level of a vehicle; bHard pays it at once in golds instead of waiting.
    public class Cl2Rc_TryStartUpgrade
    {
        public class Request
        {
            public EUpgradeType m_upgradeType;
            public int m_iVehicleId;
            public bool m_bHard;
        }

        public class Response
        {
            public int m_iErrorCode;
            public EUpgradeType m_upgradeType;
            public int m_upgradeLevel;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, EUpgradeType type, int vehicleId, bool bHard, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TryStartUpgrade, new Request { m_upgradeType = type, m_iVehicleId = vehicleId, m_bHard = bHard }, new Handler(), callback);
        }
    }

    // Ends the running upgrade; bHard pays for the time left.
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
        }

        public static void SendRequest(Rc rc, EUpgradeType type, int itemId, bool bHard, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.TryEndUpgrade, new Request { m_upgradeType = type, m_itemId = itemId, m_bHard = bHard }, new Handler(), callback);
        }
    }
}
