/*
 * Lobby operations on Rc: fetch the game server list, report measured pings back, and ask for a
 * match. GetGameServersList's handler rebuilds Rc.GameServers from two parallel arrays.
 * UpdateGameServersInfo sends a name-to-ping dictionary as two parallel arrays. GameRequest sends
 * only the vehicle id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MMO.Common;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    // The game servers' names and addresses; Rc.GameServers keeps them with their pings.
    public class Cl2Rc_GetGameServersList
    {
        public class Request
        {
        }

        public class Response
        {
            public string[] m_names;
            public string[] m_addresses;
        }

        public class Handler : OperationHandler<Response>
        {
            internal Rc m_rc;

            protected override void OnResponse()
            {
                // m_names[i] pairs with m_addresses[i], so m_addresses needs at least as many
                // entries as m_names or the indexer throws. Every entry starts with ping -1, and
                // the new list replaces the old one. ToList runs the Select here, inside
                // OnResponse.
                m_rc.GameServers = Response.m_names.Select((name, i) => new GameServerInfo { name = name, connectionString = Response.m_addresses[i], ping = -1 }).ToList();
            }
        }

        public static void SendRequest(Rc rc, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.GetGameServersList, new Request(), new Handler { m_rc = rc }, callback);
        }
    }

    // The client's ping to each game server, by name.
    public class Cl2Rc_UpdateGameServersInfo
    {
        public class Request
        {
            public string[] m_names;
            public int[] m_pings;
        }

        public class Response
        {
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, Dictionary<string, int> pings, Action<IOperationHandler, EOpRet> callback)
        {
            // The Keys and Values of one Dictionary come out in the same order, so m_names[i]
            // matches m_pings[i].
            rc.SendOperation(EOperationCode.UpdateGameServersInfo, new Request { m_names = pings.Keys.ToArray(), m_pings = pings.Values.ToArray() }, new Handler(), callback);
        }
    }

    // Asks to be matched into a game with the selected vehicle; the server answers with Rc.OnRequestJoinGame.
    public class GameRequest
    {
        public class Request
        {
            public int m_iVehicleId;
        }

        public class Response
        {
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, int vehicleId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.GameRequest, new Request { m_iVehicleId = vehicleId }, new Handler(), callback);
        }
    }
}
