using System;
using MMO.Common;
using MMO.Common.Operations;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // The custom games that still have room.
    public class Cl2Rc_GetOpenGameRooms
    {
        public class Request
        {
        }

        public class Response
        {
            public SGameRoomInfo[] m_rooms;
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.GetOpenGameRooms, new Request(), new Handler(), callback);
        }
    }

    // Makes a custom game on the region's server for money, private with a password; the server answers with
    // Rc.OnRequestJoinGame.
    public class Cl2Rc_CreateCustomGame
    {
        public class Request
        {
            public int m_iVehicleId;
            public int m_maxPlayers;
            public string m_region;
            public string m_password;
        }

        public class Response
        {
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, int vehicleId, int maxPlayers, string region, string password, Action<IOperationHandler, EOpRet> callback)
        {
            Request request = new Request { m_iVehicleId = vehicleId, m_maxPlayers = maxPlayers, m_region = region, m_password = password };
            rc.SendOperation(EOperationCode.CreateCustomGame, request, new Handler(), callback);
        }
    }

    // Joins a custom game, with its password when it is private; the server answers with Rc.OnRequestJoinGame.
    public class Cl2Rc_JoinToCustomGame
    {
        public class Request
        {
            public string m_gameId;
            public string m_password;
        }

        public class Response
        {
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, string gameId, string password, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.JoinToCustomGame, new Request { m_gameId = gameId, m_password = password }, new Handler(), callback);
        }
    }
}
