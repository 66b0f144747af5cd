using System;
using System.Linq;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UI;
using UI.Battle;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The battle server's rules of the deathmatch round: the drop at the start, the round timer and the end with the result.
    public class BattleRulesTests : ServerTest, IDisposable
    {
        /// <summary>
        /// The client's game ends first, then the rest of the test's teardown runs.
        /// </summary>
        void IDisposable.Dispose()
        {
            Core.Game.Instance.EndGame();
            Dispose();
        }

        /// <summary>
        /// The account's state on the reception side, read here for its money and its rewards.
        /// </summary>
        static MMO.Client.Unity.Reseption.Rc Rc { get { return Reseption.RcClient.Instance.Rc; } }

        // Matched from the hangar into a battle of a round of this length; the level enters the world by itself.
        LevelObjects.Player Enter(int roundSeconds)
        {
            // The server counts the round from this length; the HUD shows it as minutes and
            // seconds, 120 as "2:00".
            m_server.Battles.RoundSeconds = roundSeconds;
            // With a sync every second, the HUD's timer can be checked to the second.
            m_server.Battles.SyncSeconds = 1;
            m_server.SetGameServers("EU");
            Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(Play.Until(() => Application.loadedLevelName.StartsWith("Map") && NetGame.Instance != null && NetGame.Instance.Avatar != null));
            // The rules and their local player come after the avatar, so they need a wait of their
            // own.
            Assert.True(Play.Until(() => Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.LocalPlayer != null));
            return Core.Game.Instance.Rules.LocalPlayer;
        }

        [Fact]
        public void TheDropAtTheStartCarriesThePlayerInTheAircraftUntilItJumpsUnderAParachute()
        {
            LevelObjects.Player player = Enter(120);
            // The aircraft appears only some time after entering, so it is waited for before being
            // looked up.
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<LevelObjects.Aircraft>() != null));
            LevelObjects.Aircraft aircraft = UnityEngine.Object.FindObjectOfType<LevelObjects.Aircraft>();
            BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            // The aircraft flies from the start toward the target; in the air zone the jump controls show. The player
            // rides its seat, out of the world until it jumps, and the camera looks from afar.
            Assert.True(Play.Until(() => ui.m_airControlls.gameObject.activeSelf));
            // It flies along +z: a forward z above 0.99 keeps its heading within about 8 degrees
            // of that axis.
            Assert.True(aircraft.transform.forward.z > 0.99f);
            Assert.Same(aircraft.m_playerPos, player.transform.parent);
            // While seated, the camera sits 50 back on z.
            Assert.Equal(new Vector3(0f, 0f, 50f), player.GetComponent<Build3D.Camera3d>().Offset);
            Vector3 seat = player.transform.position;
            // Ten frames of flight: the seat carries the player forward, so z grows without any
            // input.
            Play.Frames(10);
            Assert.True(player.transform.position.z > seat.z, seat + " -> " + player.transform.position);
            Assert.Same(aircraft.m_playerPos, player.transform.parent);
            // The jump: the server brings the player into the world, and it drops from the seat under a parachute with
            // the camera's offset given back.
            ui.OnPressJumpFromAir();
            // Being brought into the world moves the player from the seat to the rules' transform.
            Assert.True(Play.Until(() => player.transform.parent == Core.Game.Instance.Rules.transform));
            Assert.Equal(EItemStates.Alive, player.State);
            // Above 20 m, the player has just left the aircraft and is still in the air.
            Assert.True(player.transform.position.y > 20f, "player at " + player.transform.position);
            Assert.NotEqual(new Vector3(0f, 0f, 50f), player.GetComponent<Build3D.Camera3d>().Offset);
            Assert.True(((Core.BaseVehicleMovement)player.MovementCtrl).InParachuteMode);
            // The game controls show once the player is out of the seat.
            Assert.True(ui.m_gameControlls.gameObject.activeSelf);
        }

        // The drop puts the other players aside until the server lands them: the bots land at their spawn points and stay
        // on the level.
        [Fact]
        public void AfterTheDropTheBotsLandOnTheLevel()
        {
            Enter(120);
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<LevelObjects.Aircraft>() != null));
            // The condition is never true, so this is a plain wait of 3 seconds, long enough for
            // the bots to land.
            Play.Until(() => false, 3f);
            Item[] bots = NetGame.Instance.Items[EItemType.Player].Values.Where(i => i.IsAiUser).ToArray();
            Assert.Equal(GameServer.Battle.BOTS, bots.Length);
            // Landed means within 20 of x = 0 on either side and above y = 0.
            Assert.All(bots.Select(b => ((Core.ItemUserData)b.UserData).m_unityObject.position), p => Assert.True(Mathf.Abs(p.x) < 20f && p.y > 0f, "bot at " + p));
        }

        [Fact]
        public void TheRoundTimerAndTheAliveCountReachTheHud()
        {
            Enter(120);
            BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            Assert.True(Play.Until(() => ui.m_roundTime.gameObject.activeSelf && ui.m_roundTime.text == "2:00"));
            // Two seconds after "2:00" the timer shows "1:58"; five seconds leaves room for load
            // and sync.
            Assert.True(Play.Until(() => ui.m_roundTime.text == "1:58", 5f), ui.m_roundTime.text);
            // The avatar and the three bots.
            Assert.Equal("4", ui.m_aliveCount.text);
        }

        [Fact]
        public void TheRoundsEndShowsTheResultAndReturnsToTheHangarWhereTheRewardReachesTheAccount()
        {
            // A round of 3 seconds, so the end comes soon after entering.
            Enter(3);
            // Taken before the end, so the reward can be checked as the difference.
            int money = Rc.Money;
            BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            // The dialog made from the prefab, beside the level's placeholder of the prefab.
            Func<GameFinalDlg> shown = () => UnityEngine.Object.FindObjectsOfType<GameFinalDlg>().FirstOrDefault(d => d != ui.m_finalDlgPref);
            Assert.True(Play.Until(() => shown() != null));
            GameFinalDlg dlg = shown();
            // The round timer and the game HUD hide while the result shows.
            Assert.False(ui.m_roundTime.gameObject.activeSelf);
            Assert.False(ui.m_inGameGui.gameObject.activeSelf);
            // No kills: everyone shares the first place.
            Assert.Equal("#1", dlg.m_rank.text);
            Assert.Equal("WINNER WINNER CHICKEN DINNER!", dlg.m_message.text);
            // Contains, since the texts may carry more than the number.
            Assert.Contains("100", dlg.m_addMoney.text);
            Assert.Contains("50", dlg.m_addXp.text);
            // Share posts a screenshot of the screen.
            string shared = null;
            // The share shows itself only in its log line, which carries the screenshot's size.
            Application.LogCallback onLog = (message, stack, type) => { if (message.StartsWith("UM_ShareUtility.ShareMedia")) shared = message; };
            Application.logMessageReceived += onLog;
            Play.Click(dlg.transform.Find("ShareBtn"));
            Assert.True(Play.Until(() => shared != null, 1f));
            // Unsubscribed, so later log lines no longer reach this test's variable.
            Application.logMessageReceived -= onLog;
            // The screenshot has the screen's own size, as "widthxheight".
            Assert.Contains(Screen.width + "x" + Screen.height, shared);
            // The player presses Exit: back in the hangar, where the reward is waiting and taken.
            Play.Click(dlg.transform.Find("ExitBtn"));
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar" && UnityEngine.Object.FindObjectOfType<RewardEndGameDlg>() != null));
            // Both rewards must reach the account before the reward button is pressed.
            Assert.True(Play.Until(() => Rc.Rewards.Count == 2));
            Play.Click(UnityEngine.Object.FindObjectOfType<RewardEndGameDlg>().m_rewardBtn);
            // The money grows by the 100 the dialog showed.
            Assert.True(Play.Until(() => Rc.Money == money + 100), "money " + Rc.Money);
        }
   
        [Fact]
        public void TheDominationPointsShowTheirMarkersAndTheTeamStandingInOneCapturesItAndWinsOnScore()
        {
            m_server.Maps = new[] { "MapDomination" };
            // With a point a second, two seconds of holding reach the maximum and end the round.
            m_server.Battles.MaxScore = 2;
            Enter(120);
            Rules.Domination rules = Assert.IsType<Rules.Domination>(Core.Game.Instance.Rules);
            int winTeam = -1;
            // The event gives the winning team; -1 until it comes.
            Core.Game.Instance.OnGameEndResult += (team, players) => winTeam = team;
            // A world label and a HUD marker for each point.
            UI.DominationPointView[] views = UnityEngine.Object.FindObjectsOfType<UI.DominationPointView>().Where(v => v != rules.m_dominationPointsPref).ToArray();
            // Three points, each with a world label and a HUD marker: 6 views, 3 of them in UI
            // mode.
            Assert.Equal(6, views.Length);
            Assert.Equal(3, views.Count(v => v.UiMode));
            Assert.Equal(new[] { "A", "B", "C" }, views.Where(v => v.UiMode).Select(v => v.m_pointName.text).OrderBy(n => n));

            // A second player, of the other team, stands alone in point B: its team fills the capture and holds B.
            BattleClient battle = BattleClient.EnterSecond(m_server);
            ItemReplicationSnapshot mine = battle.Mine;
            int team = (int)PropertyValue.ToTable(mine.m_properties)["team"];
            Assert.NotEqual(NetGame.Instance.Avatar.Team, team);
            // (1, 1, 0) lies inside point B.
            battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = mine.m_itemId, m_position = new MMO.Common.Mathv.Vec3(1f, 1f, 0f) });
            MMO.Server.World.Objects.DominationPoint b = rules.GetComponentsInChildren<MMO.Server.World.Objects.DominationPoint>().Single(p => p.m_name == "B");
            // Partway there: the progress is strictly between 0 and 1 and belongs to the second
            // player's team.
            Assert.True(Play.Until(() => b.captureTeam == team && b.captureProgress > 0f && b.captureProgress < 1f, 5f));
            Assert.True(Play.Until(() => b.teamId == team, 6f));
            // Once held, both of B's views show a full fill.
            Assert.All(views.Where(v => v.DominationPoint == b), v => Assert.Equal(1f, v.m_progress.fillAmount));
            // Holding it scores a point a second: the first to the maximum wins.
            Assert.True(Play.Until(() => winTeam == team, 5f));
            // The winner's score equals the maximum of 2; team 1 reads the first team's score, any
            // other team the second's.
            Assert.Equal(2, ((MMO.Client.Unity.World.Objects.SceneObjectWrapper)NetGame.Instance.Scene.RulesImpl).GetProperty(team == 1 ? MMO.Common.World.Rules.Domination.ScoreTeam1 : MMO.Common.World.Rules.Domination.ScoreTeam2));
            battle.Disconnect();
        }
    }
}
