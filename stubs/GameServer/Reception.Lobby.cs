// Plain stand-in of the reception server's way into a battle (stubs/GameServer): the game servers, each answering
// /ping.txt over HTTP at its own address; matchmaking and custom games (rooms), kept in memory; and the battle listener
// that takes the battle connection and hands its operations to the battles (BattleServer.cs, Battle.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;

namespace GameServer
{
    // A game server: its name (the region), and the "host:port" where it answers http://<address>/ping.txt.
    public class GameServerEntry
    {
        public string m_name;
        public string m_pingAddress;
        public TcpListener m_pingListener;
    }

    // One battle: a matchmaking game, or a custom game (room) that a player made, private when it has a password.
    public class GameRoom
    {
        public string m_guid;
        public string m_name;
        public string m_map;
        public string m_region;
        public string m_password = "";
        public int m_maxPlayers;
        public bool m_custom;
        // The account ids of its players.
        public HashSet<int> m_players = new HashSet<int>();
    }

    public partial class Reception
    {
        public const int DEFAULT_BATTLE_PORT = 5055;
        public const int CUSTOM_GAME_PRICE = 10;
        const int MATCH_PLAYERS = 10;
        const int MIN_PLAYERS = 2;

        static readonly string[] s_gameServerNames = { "EU", "US" };
        // The battle levels, taken in turn by new games (each plays the mode of Battle.Modes).
        public string[] Maps { get; set; } = { "Map", "Map2", "MapDomination", "MapDestroyBase" };

        readonly List<GameRoom> m_games = new List<GameRoom>();
        // Account id to its ping (ms) to each game server, by name.
        readonly Dictionary<int, Dictionary<string, int>> m_pings = new Dictionary<int, Dictionary<string, int>>();
        readonly HashSet<ServerPeer> m_lobbyPeers = new HashSet<ServerPeer>();
        readonly List<ServerPeer> m_battlePeers = new List<ServerPeer>();
        List<GameServerEntry> m_gameServers;
        PhotonListener m_battleListener;
        int? m_battlePort;
        int m_battlePortInUse;
        int m_lastMap = -1;

        // The battle listener's port. By default 5055, or a free port when the reception itself is made on port 0; set
        // it before Start to choose (0: a free port). Once started, the port it listens on.
        public int BattlePort
        {
            get { return m_battleListener != null ? m_battlePortInUse : m_battlePort ?? (Port == 0 ? 0 : DEFAULT_BATTLE_PORT); }
            set { m_battlePort = value; }
        }

        // The address of the battle server that the players are sent to.
        public string BattleHost
        {
            get { return "127.0.0.1:" + BattlePort; }
        }

        // Starts the battle listener and the game servers' ping listeners (before the reception listens).
        partial void StartLobby();

        partial void StartLobby()
        {
            m_battleListener = new PhotonListener(BattlePort);
            m_battleListener.PeerConnected += OnBattlePeerConnected;
            m_battleListener.Start();
            m_battlePortInUse = m_battleListener.Port;
            if (m_gameServers == null)
            {
                SetGameServers(s_gameServerNames);
            }
        }

        partial void StopLobby();

        partial void StopLobby()
        {
            StopBattle();
            lock (m_lock)
            {
                foreach (GameServerEntry server in m_gameServers ?? new List<GameServerEntry>()) server.m_pingListener.Stop();
            }
        }

        // The game servers that are up, by name, each answering pings at its own address; with none, the server list
        // and matchmaking answer an error.
        public void SetGameServers(params string[] names)
        {
            lock (m_lock)
            {
                foreach (GameServerEntry server in m_gameServers ?? new List<GameServerEntry>()) server.m_pingListener.Stop();
                m_gameServers = names.Select(StartGameServer).ToList();
            }
        }

        // Stops the battle listener and drops its connections, as a battle server that goes down; reception stays up.
        public void StopBattle()
        {
            if (m_battleListener != null)
            {
                m_battleListener.Stop();
            }
            lock (m_lock)
            {
                foreach (ServerPeer peer in m_battlePeers) peer.Disconnect();
                m_battlePeers.Clear();
            }
        }

        partial void OnLobbyRequest(ServerPeer peer, Account account, OperationRequest request, ref object response)
        {
            if (account == null)
            {
                return;
            }
            Dictionary<byte, object> parameters = request.Parameters;
            switch ((EOperationCode)request.OperationCode)
            {
                case EOperationCode.GetGameServersList: response = OnGetGameServersList(); break;
                case EOperationCode.UpdateGameServersInfo: response = OnUpdateGameServersInfo(account, OperationCodec.Read<Cl2Rc_UpdateGameServersInfo.Request>(parameters)); break;
                case EOperationCode.GameRequest: response = OnGameRequest(peer, account, OperationCodec.Read<GameRequest.Request>(parameters)); break;
                case EOperationCode.CreateCustomGame: response = OnCreateCustomGame(peer, account, OperationCodec.Read<Cl2Rc_CreateCustomGame.Request>(parameters)); break;
                case EOperationCode.GetOpenGameRooms: response = OnGetOpenGameRooms(); break;
                case EOperationCode.JoinToCustomGame: response = OnJoinToCustomGame(peer, account, OperationCodec.Read<Cl2Rc_JoinToCustomGame.Request>(parameters)); break;
                default: return;
            }
            if (m_lobbyPeers.Add(peer))
            {
                peer.Disconnected += OnLobbyDisconnected;
            }
        }

        // ---- game servers and their pings ----

        GameServerEntry StartGameServer(string name)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ => AnswerPing(client));
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            return new GameServerEntry { m_name = name, m_pingAddress = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, m_pingListener = listener };
        }

        // A minimal HTTP answer: "ok" for /ping.txt, else not found.
        static void AnswerPing(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 2000;
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? "";
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                    }
                    string[] words = requestLine.Split(' ');
                    bool bPing = words.Length > 1 && words[1].Split('?')[0] == "/ping.txt";
                    string body = bPing ? "ok" : "not found";
                    string answer = (bPing ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
                    byte[] bytes = Encoding.ASCII.GetBytes(answer);
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        Cl2Rc_GetGameServersList.Response OnGetGameServersList()
        {
            if (m_gameServers.Count == 0)
            {
                return null;
            }
            return new Cl2Rc_GetGameServersList.Response { m_names = m_gameServers.Select(s => s.m_name).ToArray(), m_addresses = m_gameServers.Select(s => s.m_pingAddress).ToArray() };
        }

        Cl2Rc_UpdateGameServersInfo.Response OnUpdateGameServersInfo(Account account, Cl2Rc_UpdateGameServersInfo.Request request)
        {
            Dictionary<string, int> pings = new Dictionary<string, int>();
            for (int i = 0; i < request.m_names.Length && i < request.m_pings.Length; i++)
            {
                pings[request.m_names[i]] = request.m_pings[i];
            }
            m_pings[account.m_id] = pings;
            return new Cl2Rc_UpdateGameServersInfo.Response();
        }

        // The game server with the account's lowest ping, else the first.
        GameServerEntry BestGameServer(Account account)
        {
            Dictionary<string, int> pings;
            if (!m_pings.TryGetValue(account.m_id, out pings))
            {
                pings = new Dictionary<string, int>();
            }
            return m_gameServers.OrderBy(s => pings.ContainsKey(s.m_name) && pings[s.m_name] >= 0 ? pings[s.m_name] : int.MaxValue).First();
        }

        // ---- games ----

        GameRoom GameOf(int accountId)
        {
            return m_games.FirstOrDefault(g => g.m_players.Contains(accountId));
        }

        GameRoom NewGame(string region, int maxPlayers, bool bCustom)
        {
            m_lastMap = (m_lastMap + 1) % Maps.Length;
            GameRoom game = new GameRoom { m_guid = Guid.NewGuid().ToString(), m_map = Maps[m_lastMap], m_region = region, m_maxPlayers = maxPlayers, m_custom = bCustom };
            m_games.Add(game);
            return game;
        }

        void LeaveGame(int accountId)
        {
            GameRoom game = GameOf(accountId);
            if (game == null)
            {
                return;
            }
            game.m_players.Remove(accountId);
            if (game.m_players.Count == 0)
            {
                m_games.Remove(game);
            }
        }

        // Puts the player in the game, out of any other, and sends it to the battle server with the game's level.
        void JoinGame(ServerPeer peer, Account account, GameRoom game)
        {
            if (!game.m_players.Contains(account.m_id))
            {
                LeaveGame(account.m_id);
                game.m_players.Add(account.m_id);
            }
            Console.WriteLine("Game " + game.m_guid.Substring(0, 8) + " (" + game.m_region + ", " + game.m_map + "): account " + account.m_id + " joins, " + game.m_players.Count + "/" + game.m_maxPlayers);
            Push(peer, EEventCode.RequestJoinGame, new Rc2Cl_RequestJoinGame { m_host = BattleHost, m_level = game.m_map });
        }

        // Matchmaking: a member of a group goes where its group plays; else the first matchmaking game with room on the
        // game server with the player's lowest ping, or a new one there.
        GameRequest.Response OnGameRequest(ServerPeer peer, Account account, GameRequest.Request request)
        {
            if (m_gameServers.Count == 0)
            {
                return null;
            }
            SocialGroup group = GroupOf(account.m_id);
            GameRoom game = group == null ? null : m_games.FirstOrDefault(g => !g.m_custom && g.m_players.Count < g.m_maxPlayers
                && group.m_members.Any(id => id != account.m_id && g.m_players.Contains(id)));
            if (game == null)
            {
                string region = BestGameServer(account).m_name;
                game = m_games.FirstOrDefault(g => !g.m_custom && g.m_region == region && (g.m_players.Count < g.m_maxPlayers || g.m_players.Contains(account.m_id)))
                    ?? NewGame(region, MATCH_PLAYERS, false);
            }
            JoinGame(peer, account, game);
            return new GameRequest.Response();
        }

        // A custom game costs money; its maker joins it at once.
        Cl2Rc_CreateCustomGame.Response OnCreateCustomGame(ServerPeer peer, Account account, Cl2Rc_CreateCustomGame.Request request)
        {
            if (!m_gameServers.Any(s => s.m_name == request.m_region) || !account.TryPay(CUSTOM_GAME_PRICE, true))
            {
                return null;
            }
            SendAccount(peer, account);
            GameRoom game = NewGame(request.m_region, Math.Max(MIN_PLAYERS, Math.Min(MATCH_PLAYERS, request.m_maxPlayers)), true);
            game.m_name = account.m_name;
            game.m_password = request.m_password ?? "";
            Console.WriteLine("Custom game " + game.m_guid.Substring(0, 8) + " made by account " + account.m_id + (game.m_password.Length > 0 ? " (private)" : ""));
            JoinGame(peer, account, game);
            return new Cl2Rc_CreateCustomGame.Response();
        }

        Cl2Rc_GetOpenGameRooms.Response OnGetOpenGameRooms()
        {
            return new Cl2Rc_GetOpenGameRooms.Response
            {
                m_rooms = m_games.Where(g => g.m_custom && g.m_players.Count < g.m_maxPlayers).Select(g => new SGameRoomInfo
                {
                    m_guid = g.m_guid, m_name = g.m_name, m_map = g.m_map, m_region = g.m_region, m_isPrivate = g.m_password.Length > 0,
                    m_player = g.m_players.Count, m_maxPlayer = g.m_maxPlayers,
                }).ToArray(),
            };
        }

        // A full room, or a private one with a wrong password, answers an error.
        Cl2Rc_JoinToCustomGame.Response OnJoinToCustomGame(ServerPeer peer, Account account, Cl2Rc_JoinToCustomGame.Request request)
        {
            GameRoom game = m_games.FirstOrDefault(g => g.m_custom && g.m_guid == request.m_gameId);
            if (game == null || (game.m_players.Count >= game.m_maxPlayers && !game.m_players.Contains(account.m_id)) || game.m_password != (request.m_password ?? ""))
            {
                return null;
            }
            JoinGame(peer, account, game);
            return new Cl2Rc_JoinToCustomGame.Response();
        }

        // When the player's last connection drops, it leaves its game.
        void OnLobbyDisconnected(ServerPeer peer)
        {
            Account account = peer.UserData as Account;
            lock (m_lock)
            {
                m_lobbyPeers.Remove(peer);
                if (account != null && !IsOnline(account.m_id))
                {
                    LeaveGame(account.m_id);
                    m_pings.Remove(account.m_id);
                }
            }
        }

        // ---- the battle server ----

        void OnBattlePeerConnected(ServerPeer peer)
        {
            lock (m_lock) m_battlePeers.Add(peer);
            Console.WriteLine("Battle: connection " + peer.Id);
            peer.OperationRequest += OnBattleRequest;
            peer.Disconnected += p => { lock (m_lock) m_battlePeers.Remove(p); };
            peer.Disconnected += Battles.OnDisconnected;
        }

        // Every battle operation goes to the battles, which answer it with its code and EOpRet (see EGameOperationCode).
        void OnBattleRequest(ServerPeer peer, OperationRequest request)
        {
            Battles.OnRequest(peer, request);
        }
    }
}
