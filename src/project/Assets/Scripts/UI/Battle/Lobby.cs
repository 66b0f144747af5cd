/*
 * Runs the matchmaking lobby screen. Start subscribes to the join-game and connection events and,
 * unless FromCustomGame is set, asks for the game server list. It then pings every server and
 * reports the pings, and the reply to that report triggers a game request with the stored vehicle.
 * When the server names a host and level, the lobby waits two seconds and initialises the game
 * connection. A successful connection loads that level; a failed one loads "Start", logs the
 * context and disconnects. A failed list request, an exception in the ping callback, or more than
 * five minutes of waiting reloads the "Lobby" scene through RestartLobby.
 */
using Core;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using Reseption;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Utils.Analytics;
using Utils.StaticDatas;
using VersionPatches;

namespace UI
{
	public class Lobby : MonoBehaviour
	{
		/// <summary>
		/// Shows the elapsed wait as mm:ss; Update writes it without a null check unless
		/// FromCustomGame is set.
		/// </summary>
		public Text m_findGameTimer;
		public Text m_servers;

        /// <summary>
        /// When true, Start skips the server list request and Update skips both the timer and the
        /// five-minute restart, so it must be set before Start runs.
        /// </summary>
        public bool FromCustomGame { get; set; }

		/// <summary>
		/// Set by OnRequestJoinGame and read when the connection result arrives, to pick the scene
		/// to load.
		/// </summary>
		string m_strLevelName;

        DateTime m_startTime;

        /// <summary>
        /// Reads the vehicle index kept in LocalStorage; the game request is sent with this value.
        /// </summary>
        public static int SelectedVehicle
        {
            get
            {
                return LocalStorage.Instance.m_selectedMech;
            }
        }

        // Use this for initialization
        void Start()
        {
            // Base time for the displayed timer and the five-minute timeout in Update.
            m_startTime = DateTime.Now;
      
            // Both handlers are removed again in OnDestroy.
            RcClient.Instance.Rc.OnRequestJoinGame += OnRequestJoinGame;
            Game.Instance.OnConnectingResult += Game_OnConnectingResult;

            if (!FromCustomGame)
            {
                Cl2Rc_GetGameServersList.SendRequest(RcClient.Instance.Rc, Responce_GetGameServersList);
            }

                Analytics.CustomEvent("LobbyStart");
        }

        void Responce_GetGameServersList(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet ret)
        {
            // Any non-OK reply reloads the Lobby scene, which starts the whole flow over.
            if (ret != MMO.Common.EOpRet.OK)
            {
                RestartLobby("GetGameServersList", ret.ToString());
                return;
            }

            if (!FromCustomGame)
            {
                StartCoroutine(CollectServersPing());
            }
        }

        /// <summary>
        /// Static so another MonoBehaviour can host the ping coroutines. With exactly one server
        /// its ping is set to 0 without measuring. Otherwise it runs PingIterations rounds (remote
        /// setting, default 2), one ping per server per round, and polls once per frame until all
        /// are done. With zero servers, each round finishes at once and success still runs.
        /// Afterwards it logs every server and calls success; any exception from success restarts
        /// the lobby.
        /// </summary>
        public static IEnumerator CollectServersPing(MonoBehaviour pingObj, Action success)
        {
            if (RcClient.Instance.Rc.GameServers.Count == 1)
            {
                RcClient.Instance.Rc.GameServers[0].ping = 0;
            }
            else
            {
                int pingIter = UnityEngine.RemoteSettings.GetInt("PingIterations", 2);
                for (int r = 0; r < pingIter; r++)
                {
                    List<Utils.WWWPing> arPings = new List<Utils.WWWPing>();
                    foreach (var s in RcClient.Instance.Rc.GameServers)
                    {
                        Utils.WWWPing p = new Utils.WWWPing();
                        p.UserData = s;
                        // Each ping runs as a coroutine on pingObj with a 2 second timeout.
                        pingObj.StartCoroutine(p.StartPing(s.connectionString, 2.0f));
                        arPings.Add(p);
                    }

                    while (true)
                    {
                        bool allDone = true;
						foreach (var i in arPings)
                        {
							if (i.IsDone)
                            {
                             MMO.Client.Unity.Reseption.GameServerInfo si = (i.UserData as MMO.Client.Unity.Reseption.GameServerInfo);
								// Keeps the lowest ping seen over all rounds, and a negative
								// stored ping counts as not yet measured: for example, stored -1
								// then rounds of 80 and 60 leave 60, and a later 90 does not
								// replace it.
								if ( i.Ping < si.ping || si.ping < 0 )
                                {
									si.ping = i.Ping;
								}
							}
							else
                            {
								allDone = false;
							}
						}

						if (allDone)
							break;

						// Waits one frame before polling the pings again.
						yield return null;
                    }

                }
            }

            foreach (var s in RcClient.Instance.Rc.GameServers)
            {
                Debug.Log("SV:" + s.name + " : " + s.ping);
            }

            // Exceptions from the callback, such as a duplicate key in its dictionary, end up in
            // RestartLobby.
            try
            {
                success();
            }
			catch (Exception ex)
			{
                RestartLobby("PingSuccess", ex.ToString());
            }

        }

        IEnumerator CollectServersPing()
        {
            // Once pinging ends, sends a name-to-ping map to the server, unless FromCustomGame was
            // set in the meantime.
            yield return CollectServersPing(this, () =>
            {
                if (!FromCustomGame)
                {
                    var dict = new Dictionary<string, int>();
                    foreach (var info in RcClient.Instance.Rc.GameServers)
                    {
                        // Dictionary.Add throws if two servers share a name; the caller's try
                        // block turns that into a lobby restart.
                        dict.Add(info.name, info.ping);
                    }
                    Cl2Rc_UpdateGameServersInfo.SendRequest(RcClient.Instance.Rc, dict, Responce_UpdateGameServersInfo);
                }
            });
        }

       /// <summary>
       /// Handles the reply to the ping report by asking for a game with the stored vehicle and
       /// saving LocalStorage.
       /// </summary>
       void Responce_UpdateGameServersInfo(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet ret)
        {
            if (!FromCustomGame)
            {
                GameRequest.SendRequest(RcClient.Instance.Rc, SelectedVehicle, null);

                LocalStorage.Instance.m_selectedMech = SelectedVehicle;
                LocalStorage.Instance.Save();
            }
        }

        public void OnCancelRequest()
        {
        }


        /// <summary>
        /// Removes the handlers added in Start so the events don't call into a destroyed lobby.
        /// </summary>
        void OnDestroy()
        {
            Game.Instance.OnConnectingResult -= Game_OnConnectingResult;
            RcClient.Instance.Rc.OnRequestJoinGame -= OnRequestJoinGame;
        }

        void Game_OnConnectingResult(bool bIsConnected)
        {
            Debug.Log("Game_OnConnectingResult LOAD_LEVEL:" + m_strLevelName + " - Connected:" + bIsConnected.ToString());
            // On success, loads the level the server named; on failure, returns to "Start",
            // reports level, reachability, language and host to analytics, and then disconnects
            // the client.
            if (bIsConnected)
            {
                if (m_findGameTimer != null)
                {
                    m_findGameTimer.text = "Loading...";
                }
                Application.LoadLevel(m_strLevelName);
            }
            else
            {
                Application.LoadLevel("Start");

                var dict = new Dictionary<string, object>();
                dict.Add("level", m_strLevelName);
                dict.Add("internet", Application.internetReachability.ToString());
                dict.Add("lang", Application.systemLanguage.ToString());
                if (Game.Instance != null)
                {
                    dict.Add("host", Game.Instance.Settings.ServerAddress);
                }

                Fabric.Answers.Answers.LogCustom("LobbyDisconnect", dict);

                if (RcClient.Instance != null)
                {
                    RcClient.Instance.Disconnect();
                }
            }
        }

        /// <summary>
        /// Stores the level first, because Game_OnConnectingResult needs it once the connection
        /// attempt finishes.
        /// </summary>
        void OnRequestJoinGame(string host, string level)
        {
            Debug.Log("OnRequestJoinGame LEVEL:" + level + "  HOST:" + host);
            m_strLevelName = level;
            StartCoroutine(OnRequestJoinGameDelayed(host, level));
        }

        IEnumerator OnRequestJoinGameDelayed(string host, string level)
        {
			// Waits two seconds, then initialises the game with the given host as server address.
			yield return new WaitForSeconds(2.0f);

			GameSettings settings = new GameSettings();
			settings.ServerAddress = host;
			settings.ApplicationName = "MMO";
			Core.Game.Instance.Init(settings);
		}

        /// <summary>
        /// Static so the static ping coroutine can call it. It reports the restart type and error
        /// to analytics, with err defaulting to "no", and reloads the Lobby scene, which starts the
        /// flow again.
        /// </summary>
        static void RestartLobby(string type, string err = "no")
        {
            AnalyticsManager.Instance.OnLobbyRestart(type, err);
            Application.LoadLevel("Lobby");
        }

        // Update is called once per frame
        void Update()
        {
            if (FromCustomGame)
                return;
            // Example: after 1 minute 7 seconds, Minutes is 1, which gives "01", and Seconds is 7,
            // which appends ":07", so the text reads "01:07".
            TimeSpan ts = DateTime.Now-m_startTime;
            if (ts.Minutes == 0)
            {
                m_findGameTimer.text = "00";
            }
            else if (ts.Minutes < 10)
            {
                m_findGameTimer.text = "0"+ts.Minutes;
            }
            else
            {
                m_findGameTimer.text = ts.Minutes.ToString();
            }

            if (ts.Seconds < 10)
            {
                m_findGameTimer.text += ":0" + ts.Seconds;
            }
            else
            {
                m_findGameTimer.text += ":" + ts.Seconds;
            }

            // Uses TotalMinutes, so the restart fires once the wait passes five minutes.
            if (ts.TotalMinutes > 5)
            {
                RestartLobby("Timer");
            }
        }
    }
}
