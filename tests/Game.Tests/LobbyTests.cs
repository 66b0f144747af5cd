/*
 * Tests the path from the hangar's start button through the lobby into a battle level, plus
 * game-server pings, groups and custom game rooms. The client UI is driven with Play. Where a
 * second account is needed, an OtherPlayer sends operations straight to the server and waits for
 * its events. PushedLevel must be set up before the action that makes the server send the join
 * request, because its handler only records names that arrive afterwards. The explicit Dispose
 * ends any running game and clears the local-game flag, so the next test does not inherit a battle
 * connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using Reseption;
using UI;
using UnityEngine;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class LobbyTests : ServerTest, IDisposable
    {
        /// <summary>
        /// Scene path prefix of the custom game dialog, joined with child names for Play.Click.
        /// </summary>
        const string CUSTOM_GAMES = "SelectCharacterScreen/m_customGameDlg/";

        /// <summary>
        /// Shorthand for RcClient.Instance.Rc, read again on each use so it follows a reconnect.
        /// </summary>
        static MMO.Client.Unity.Reseption.Rc Rc { get { return RcClient.Instance.Rc; } }

        static T Find<T>() where T : Object
        {
            // FindObjectOfType returns only an active object, or null when none exists; the Until
            // conditions below rely on that null.
            return Object.FindObjectOfType<T>();
        }

        // The battle connection and the review mode end with the test.
        void IDisposable.Dispose()
        {
            Core.Game.Instance.EndGame();
            NetSettings.IsLocalGame = false;
            Dispose();
        }

        // The level of the game that the server sends the player to, once it comes.
        static Func<string> PushedLevel()
        {
            // The lambda captures this local, so the returned function reads the latest name set
            // by OnRequestJoinGame and stays null until the event fires.
            string level = null;
            Rc.OnRequestJoinGame += (host, name) => level = name;
            return () => level;
        }

        static CustomGameDlg OpenCustomGames()
        {
            Play.Click("SelectCharacterScreen/m_mainPage/CustomGameBtn");
            CustomGameDlg dlg = Find<CustomGameDlg>();
            // The list locker hiding marks the room list as loaded.
            Assert.True(Play.Until(() => !dlg.m_gameListLocker.gameObject.activeSelf));
            return dlg;
        }

        static SGameRoomInfo[] Rooms(OtherPlayer other)
        {
            // Asked as the other player straight from the server, so room and player counts don't
            // depend on this client's UI.
            return other.Send<Cl2Rc_GetOpenGameRooms.Response>(EOperationCode.GetOpenGameRooms, new Cl2Rc_GetOpenGameRooms.Request()).m_rooms;
        }

        [Fact]
        public void StartWithoutAGroupGoesToTheLobby()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            // With no group, start loads the Lobby scene and stays a network game, not a local
            // one.
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(Play.Until(() => Application.loadedLevelName == "Lobby" && Find<Lobby>() != null));
            Assert.False(NetSettings.IsLocalGame);
        }

        [Fact]
        public void ReviewModeStartPlaysAgainstTheServerOnThisDeviceAndLoadsTheMapAfterASecond()
        {
            // The extra remote setting turns review mode on. Start then sets up a local game
            // against localhost:5055 and disables the button. Map does not load within 0.8 s but
            // does within one more second.
            SelectCharacterScreen screen = Play.Hangar(m_server, ", \"AppleReviewMode_v1.0\": true");
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(NetSettings.IsLocalGame);
            Assert.Equal("localhost", Core.Game.Instance.Settings.ServerAddress);
            Assert.Equal("localhost:5055", NetGame.Instance.LastServer);
            Assert.False(screen.m_startBtn.interactable);
            Assert.False(Play.Until(() => Application.loadedLevelName == "Map", 0.8f));
            Assert.True(Play.Until(() => Application.loadedLevelName == "Map", 1f));
        }

        [Fact]
        public void TheLobbyPingsIsMatchedConnectsAndLoadsTheLevelThatTheServerNamed()
        {
            Play.Hangar(m_server);
            Func<string> level = PushedLevel();
            Play.Click("SelectCharacterScreen/m_startBtn");
            // While the lobby waits, it lists EU and US with measured pings in 0..2000 and a timer
            // in mm:ss still under ten seconds.
            Assert.True(Play.Until(() => level() != null));
            Assert.Equal("Lobby", Application.loadedLevelName);
            Assert.Equal(new[] { "EU", "US" }, Rc.GameServers.Select(s => s.name));
            Assert.All(Rc.GameServers, s => Assert.InRange(s.ping, 0, 2000));
            Assert.Matches("^00:0[0-9]$", Find<Lobby>().m_findGameTimer.text);

            Assert.True(Play.Until(() => Application.loadedLevelName == level()));
            // After loading the named level, the client is connected to the test server's battle
            // host.
            Assert.Equal(m_server.BattleHost, Core.Game.Instance.Settings.ServerAddress);
            Assert.True(NetGame.Instance.IsConnected);
        }

        [Fact]
        public void AStartedGroupsMemberGoesThroughTheLobbyIntoTheGameOfItsGroup()
        {
            Play.Hangar(m_server);
            OtherPlayer leader = new OtherPlayer(m_server, "leader");
            // The leader invites this client, which accepts. The member then marks itself ready,
            // and the leader waits until the group state shows member slot 1 ready before it
            // starts the game.
            Assert.True(leader.Send<Cl2Rc_TryAddToGroup.Response>(EOperationCode.TryAddToGroup, new Cl2Rc_TryAddToGroup.Request { m_accId = Rc.AccountId }).m_success);
            Cl2Rc_AddToGroupSuccess.SendRequest(Rc, leader.AccountId, null);
            Assert.True(leader.Until(() => Rc.Group != null));
            Cl2Rc_GroupAction.SendRequest(Rc, EGroupAction.READY_YES, null);
            leader.Event<Rc2Cl_ChangeGroupState>(EEventCode.ChangeGroupState, s => s.m_members != null && s.m_members[1] != null && s.m_members[1].ready);
            Func<string> level = PushedLevel();
            leader.Send<Cl2Rc_GroupAction.Response>(EOperationCode.GroupAction, new Cl2Rc_GroupAction.Request { m_action = EGroupAction.START_GAME });
            Assert.True(leader.Until(() => level() != null));

            // The leader pings another server better, and still plays where its group does.
            bool bMemberOnEU = Rc.GameServers.OrderBy(s => s.ping).First().name == "EU";
            // Whichever server this member pings best, the leader reports the other one as far
            // better (10 against 900).
            leader.Send<Cl2Rc_UpdateGameServersInfo.Response>(EOperationCode.UpdateGameServersInfo,
                new Cl2Rc_UpdateGameServersInfo.Request { m_names = new[] { "EU", "US" }, m_pings = bMemberOnEU ? new[] { 900, 10 } : new[] { 10, 900 } });
            leader.Send<GameRequest.Response>(EOperationCode.GameRequest, new GameRequest.Request { m_iVehicleId = 1 });
            // The leader's own game request still gets the group's level, and the member loads it.
            Assert.Equal(level(), leader.Event<Rc2Cl_RequestJoinGame>(EEventCode.RequestJoinGame, e => true).m_level);
            Assert.True(leader.Until(() => Application.loadedLevelName == level()));
        }

        [Fact]
        public void PingsFetchPingTxtFromEachGameServerAndAFailedOneStaysAt9999()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            EOpRet? ret = null;
            Cl2Rc_GetGameServersList.SendRequest(Rc, (handler, r) => ret = r);
            Assert.True(Play.Until(() => ret != null));
            // Right after the list is fetched, every server's ping is -1 until it is measured.
            Assert.All(Rc.GameServers, s => Assert.Equal(-1, s.ping));
            // Starting and stopping a listener on port 0 yields a free loopback port with nothing
            // listening, so a ping to it must fail.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            string deadAddress = "127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            // One WWWPing per listed server plus the dead address, each with a 2 s timeout and run
            // as a coroutine on the screen. All finish within 3 s; the live ones measure under
            // 1999 ms and the dead one stays at 9999.
            WWWPing[] pings = Rc.GameServers.Select(s => s.connectionString).Concat(new[] { deadAddress }).Select(address =>
            {
                WWWPing ping = new WWWPing();
                screen.StartCoroutine(ping.StartPing(address, 2f));
                return ping;
            }).ToArray();
            Assert.True(Play.Until(() => pings.All(p => p.IsDone), 3f));
            Assert.All(pings.Take(2), p => Assert.InRange(p.Ping, 0, 1999));
            Assert.Equal(9999, pings[2].Ping);

            bool bDone = false;
            // CollectServersPing measures every listed server and calls the callback when all are
            // done.
            screen.StartCoroutine(Lobby.CollectServersPing(screen, () => bDone = true));
            Assert.True(Play.Until(() => bDone, 5f));
            Assert.All(Rc.GameServers, s => Assert.InRange(s.ping, 0, 1999));

            // A single game server isn't pinged.
            m_server.SetGameServers("EU");
            ret = null;
            Cl2Rc_GetGameServersList.SendRequest(Rc, (handler, r) => ret = r);
            Assert.True(Play.Until(() => ret != null));
            bDone = false;
            screen.StartCoroutine(Lobby.CollectServersPing(screen, () => bDone = true));
            // bDone is already true right after StartCoroutine: with one server the coroutine
            // finishes before any yield and sets that server's ping to 0.
            Assert.True(bDone);
            Assert.Equal(0, Rc.GameServers.Single().ping);
        }

        [Fact]
        public void AFailingServerListRestartsTheLobbyUntilAGameServerIsUp()
        {
            Play.Hangar(m_server);
            // With no game servers listed, the lobby can't match. It reloads, so the first Lobby
            // object is destroyed (== null) and a new one appears. Once US is listed, matching
            // succeeds and the level loads.
            m_server.SetGameServers();
            Func<string> level = PushedLevel();
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(Play.Until(() => Find<Lobby>() != null));
            Lobby first = Find<Lobby>();
            Assert.True(Play.Until(() => first == null && Find<Lobby>() != null));

            m_server.SetGameServers("US");
            Assert.True(Play.Until(() => level() != null && Application.loadedLevelName == level()));
        }

        [Fact]
        public void TheLobbyTimerCountsMinutesAndSecondsAndRestartsTheLobbyAfterFiveMinutes()
        {
            Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(Play.Until(() => Find<Lobby>() != null && Find<Lobby>().m_findGameTimer.text != ""));
            Lobby lobby = Find<Lobby>();
            Assert.Matches("^00:0[0-9]$", lobby.m_findGameTimer.text);

            // Five minutes of searching, without waiting them out.
            typeof(Lobby).GetField("m_startTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lobby, DateTime.Now.AddSeconds(-301));
            Play.Frames(2);
            Assert.Equal("05:01", lobby.m_findGameTimer.text);
            Assert.True(lobby == null);
            Assert.Equal("Lobby", Application.loadedLevelName);
            Assert.NotNull(Find<Lobby>());
        }

        [Fact]
        public void AFailedBattleConnectionGoesBackToStart()
        {
            Play.Hangar(m_server);
            // With the battle server stopped, the join request still arrives but the connection
            // fails. The client falls back to Start and then to MechAngar, and the 200 s bound
            // leaves room for the attempt to give up.
            m_server.StopBattle();
            Func<string> level = PushedLevel();
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(Play.Until(() => level() != null));
            Assert.True(Play.Until(() => Application.loadedLevelName == "Start", 200f));
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar"));
        }

        [Fact]
        public void BriefingSlidesCycleBothWays()
        {
            Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(Play.Until(() => Find<Lobby>() != null));
            BrifingScreen brifing = Find<Lobby>().GetComponentInChildren<BrifingScreen>();
            // Index of the active slide, or -1 when none is active.
            Func<int> shown = () => Array.FindIndex(brifing.m_arSlides, s => s.gameObject.activeSelf);
            Assert.Equal(0, shown());
            Play.Click("Lobby/BrifingScreen/NextBtn");
            Assert.Equal(1, shown());
            // From slide 1, two Prev clicks wrap past 0 to the last slide, Next wraps back to 0,
            // and only one slide is ever active.
            Play.Click("Lobby/BrifingScreen/PrevBtn");
            Play.Click("Lobby/BrifingScreen/PrevBtn");
            Assert.Equal(brifing.m_arSlides.Length - 1, shown());
            Play.Click("Lobby/BrifingScreen/NextBtn");
            Assert.Equal(0, shown());
            Assert.Single(brifing.m_arSlides, s => s.gameObject.activeSelf);
        }

        [Fact]
        public void APrivateCustomGameCostsTenMoneyAndTakesItsMakerAndWhoKnowsThePassword()
        {
            Play.Hangar(m_server);
            CustomGameDlg dlg = OpenCustomGames();
            // The region options come from the game server list, and no rooms exist yet.
            Assert.Equal(new[] { "EU", "US" }, dlg.m_cgRegion.options.Select(o => o.text));
            Assert.Empty(dlg.m_gameList.GetComponentsInChildren<GameListItem>());
            Func<string> level = PushedLevel();
            Play.Click(CUSTOM_GAMES + "m_selectGamePage/CreateNewGameBtn");
            Assert.True(dlg.m_createGamePage.gameObject.activeSelf);
            Play.Click(CUSTOM_GAMES + "m_createGamePage/m_cgIsPrivateGame");
            Assert.True(dlg.m_cgPassword.interactable);
            dlg.m_cgPassword.text = "secret";
            dlg.m_cgRegion.value = 1;
            // Creating a private room in region index 1 (US) costs 10 of the 50 money, leaving 40.
            // The dialog stays locked while the maker waits.
            Play.Click(CUSTOM_GAMES + "m_createGamePage/CreateBtn");
            Assert.Equal(40, Rc.Money);
            Assert.True(dlg.m_dlgLocker.gameObject.activeSelf);

            OtherPlayer other = new OtherPlayer(m_server, "other");
            SGameRoomInfo room = Rooms(other).Single();
            // The room shows the maker's account name, US, the private flag and 1 of 10 players.
            Assert.Equal(("Player1", "US", true, 1, 10), (room.m_name, room.m_region, room.m_isPrivate, room.m_player, room.m_maxPlayer));
            // An empty password gets no response, while the right one joins. The server then sends
            // the other player the battle host and the room's map, and the room counts two
            // players.
            Assert.Null(other.Send<Cl2Rc_JoinToCustomGame.Response>(EOperationCode.JoinToCustomGame, new Cl2Rc_JoinToCustomGame.Request { m_gameId = room.m_guid, m_password = "" }));
            Assert.NotNull(other.Send<Cl2Rc_JoinToCustomGame.Response>(EOperationCode.JoinToCustomGame, new Cl2Rc_JoinToCustomGame.Request { m_gameId = room.m_guid, m_password = "secret" }));
            Rc2Cl_RequestJoinGame join = other.Event<Rc2Cl_RequestJoinGame>(EEventCode.RequestJoinGame, e => true);
            Assert.Equal((m_server.BattleHost, room.m_map), (join.m_host, join.m_level));
            Assert.Equal(2, Rooms(other).Single().m_player);

            // The maker is pushed into the same map and is not charged again.
            Assert.True(other.Until(() => Application.loadedLevelName == room.m_map));
            Assert.Equal(room.m_map, level());
            Assert.Equal(40, Rc.Money);
        }

        [Fact]
        public void TheRoomListShowsTheOpenRoomsAndAWrongPasswordFailsBackToTheList()
        {
            Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            // Another account makes a private 4-player US room. This client's row shows a lock,
            // 1/4, and this client's own ping to US.
            Assert.NotNull(other.Send<Cl2Rc_CreateCustomGame.Response>(EOperationCode.CreateCustomGame,
                new Cl2Rc_CreateCustomGame.Request { m_iVehicleId = 1, m_maxPlayers = 4, m_region = "US", m_password = "pw" }));
            CustomGameDlg dlg = OpenCustomGames();
            GameListItem item = dlg.m_gameList.GetComponentsInChildren<GameListItem>().Single();
            Assert.True(item.m_lockIcon.gameObject.activeSelf);
            Assert.Equal(("Player2", "1/4", Rc.GameServers.Single(s => s.name == "US").ping.ToString()), (item.m_gameName.text, item.m_playersCount.text, item.m_ping.text));

            OtherPlayer third = new OtherPlayer(m_server, "third");
            Assert.NotNull(third.Send<Cl2Rc_CreateCustomGame.Response>(EOperationCode.CreateCustomGame,
                new Cl2Rc_CreateCustomGame.Request { m_iVehicleId = 1, m_maxPlayers = 6, m_region = "EU", m_password = "" }));
            // After a third account makes a public EU room, Refresh lists both rows, the locked
            // one first.
            Play.Click(CUSTOM_GAMES + "m_selectGamePage/RefreshBtn");
            Assert.True(Play.Until(() => !dlg.m_gameListLocker.gameObject.activeSelf && dlg.m_gameList.childCount == 2));
            GameListItem[] items = dlg.m_gameList.GetComponentsInChildren<GameListItem>();
            Assert.Equal(new[] { true, false }, items.Select(i => i.m_lockIcon.gameObject.activeSelf));
            string map = items[1].m_mapName.text;

            // Cancelled, the password prompt gives the list back.
            Play.Click(items[0]);
            Play.Click(CUSTOM_GAMES + "m_enterPasswordDlg/CancelBtn");
            Assert.False(dlg.m_enterPasswordDlg.gameObject.activeSelf || dlg.m_gameListLocker.gameObject.activeSelf);
            Play.Click(items[0]);
            // Reopening the prompt locks the list behind it. A wrong password unlocks the list,
            // stays in the hangar and leaves the room at one player.
            Assert.True(dlg.m_enterPasswordDlg.gameObject.activeSelf && dlg.m_gameListLocker.gameObject.activeSelf);
            dlg.m_password.text = "wrong";
            Play.Click(CUSTOM_GAMES + "m_enterPasswordDlg/OkBtn");
            Assert.True(Play.Until(() => !dlg.m_gameListLocker.gameObject.activeSelf));
            Assert.Equal("MechAngar", Application.loadedLevelName);
            Assert.Equal(1, Rooms(other).First().m_player);

            // The second row joins its own room.
            Play.Click(items[1]);
            Assert.True(Play.Until(() => Application.loadedLevelName == map));
            Assert.Equal(2, Rooms(other).Last().m_player);
            Assert.True(NetGame.Instance.IsConnected);
        }

        [Fact]
        public void TooLittleMoneyMakesNoCustomGame()
        {
            Play.Hangar(m_server);
            // The golden parachute takes the 50 money that a new account has.
            Cl2Rc_TryBuyCustomItem.SendRequest(Rc, 3, null);
            Assert.True(Play.Until(() => Rc.Money == 0));
            CustomGameDlg dlg = OpenCustomGames();
            // With 0 money, Create leaves the dialog unlocked and charges nothing.
            dlg.OnPressCreateNewGame();
            Play.Click(CUSTOM_GAMES + "m_createGamePage/CreateBtn");
            Assert.False(dlg.m_dlgLocker.gameObject.activeSelf);
            Assert.Equal(0, Rc.Money);
        }

        [Fact]
        public void TheCustomGameDialogsBackExitAndPrivateToggle()
        {
            Play.Hangar(m_server);
            CustomGameDlg dlg = OpenCustomGames();
            Play.Click(CUSTOM_GAMES + "m_selectGamePage/CreateNewGameBtn");
            // Opening the create page sets FromCustomGame on the TMP_Lobby object. The private
            // toggle switches the password field on and off.
            Lobby lobby = GameObject.Find("TMP_Lobby").GetComponent<Lobby>();
            Assert.True(lobby.FromCustomGame);
            Assert.False(dlg.m_selectGamePage.gameObject.activeSelf);
            Assert.False(dlg.m_cgPassword.interactable);
            Play.Click(CUSTOM_GAMES + "m_createGamePage/m_cgIsPrivateGame");
            Assert.True(dlg.m_cgIsPrivateGame.isOn && dlg.m_cgPassword.interactable);
            Play.Click(CUSTOM_GAMES + "m_createGamePage/m_cgIsPrivateGame");
            Assert.False(dlg.m_cgPassword.interactable);

            // Back destroys that Lobby object (== null after a frame) and shows the room list page
            // again; Exit then hides the dialog.
            Play.Click(CUSTOM_GAMES + "m_createGamePage/BackBtn");
            Play.Frames(1);
            Assert.True(lobby == null);
            Assert.True(dlg.m_selectGamePage.gameObject.activeSelf && !dlg.m_createGamePage.gameObject.activeSelf);
            Play.Click(CUSTOM_GAMES + "m_selectGamePage/ExitBtn");
            Assert.False(dlg.gameObject.activeSelf);
        }
    }
}
