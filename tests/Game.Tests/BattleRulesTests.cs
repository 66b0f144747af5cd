using System;
using System.Linq;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using UI;
using UI.Battle;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The battle server's rules of the deathmatch round: the drop at the start, the round timer and the end with the result.
    public class BattleRulesTests : ServerTest, IDisposable
    {
        void IDisposable.Dispose()
        {
            Core.Game.Instance.EndGame();
            Dispose();
        }

        static MMO.Client.Unity.Reseption.Rc Rc { get { return Reseption.RcClient.Instance.Rc; } }

        // Matched from the hangar into a battle of a round of this length; the level enters the world by itself.
        LevelObjects.Player Enter(int roundSeconds)
        {
            m_server.Battles.RoundSeconds = roundSeconds;
            m_server.Battles.SyncSeconds = 1;
            m_server.SetGameServers("EU");
            Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_startBtn");
            Assert.True(Play.Until(() => Application.loadedLevelName.StartsWith("Map") && NetGame.Instance != null && NetGame.Instance.Avatar != null));
            Assert.True(Play.Until(() => Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.LocalPlayer != null));
            return Core.Game.Instance.Rules.LocalPlayer;
        }

        [Fact]
        public void TheDropAtTheStartFliesTheAircraftThatCarriesThePlayerOutUnderAParachute()
        {
            LevelObjects.Player player = Enter(120);
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<LevelObjects.Aircraft>() != null));
            LevelObjects.Aircraft aircraft = UnityEngine.Object.FindObjectOfType<LevelObjects.Aircraft>();
            Play.Frames(2);
            // The player was carried up to the aircraft's seat, at the drop's start, and dropped from it under a parachute
            // (the avatar is ACTIVE, so the Aircraft lets it jump at once) with the camera's offset given back.
            Vector3 start = new Vector3(GameServer.Battle.DropStart.x, GameServer.Battle.DropStart.y, GameServer.Battle.DropStart.z);
            Assert.True(Core.Game.Instance.Rules.transform == player.transform.parent, "parent " + (player.transform.parent == null ? "null" : player.transform.parent.name) + " at " + player.transform.position + " aircraft " + aircraft.transform.position);
            Assert.True(player.transform.position.y > 20f, "player at " + player.transform.position);
            Assert.True(Mathf.Abs(player.transform.position.x - start.x) < 5f && Mathf.Abs(player.transform.position.z - start.z) < 10f, "player at " + player.transform.position);
            Assert.NotEqual(new Vector3(0f, 0f, 50f), player.GetComponent<Build3D.Camera3d>().Offset);
            Assert.True(((Core.BaseVehicleMovement)player.MovementCtrl).InParachuteMode);
            // The aircraft flies on from the start toward the target.
            Vector3 first = aircraft.transform.position;
            Play.Frames(10);
            Assert.True(aircraft.transform.position.z >= first.z, first + " -> " + aircraft.transform.position);
            Assert.True(aircraft.transform.forward.z > 0.99f);
        }

        [Fact]
        public void TheRoundTimerAndTheAliveCountReachTheHud()
        {
            Enter(120);
            BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            Assert.True(Play.Until(() => ui.m_roundTime.gameObject.activeSelf && ui.m_roundTime.text == "2:00"));
            Assert.True(Play.Until(() => ui.m_roundTime.text == "1:58", 5f), ui.m_roundTime.text);
            // The avatar and the three bots.
            Assert.Equal("4", ui.m_aliveCount.text);
        }

        [Fact]
        public void TheRoundsEndShowsTheResultAndReturnsToTheHangarWhereTheRewardReachesTheAccount()
        {
            Enter(3);
            int money = Rc.Money;
            BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            // The dialog made from the prefab, beside the level's placeholder of the prefab.
            Func<GameFinalDlg> shown = () => UnityEngine.Object.FindObjectsOfType<GameFinalDlg>().FirstOrDefault(d => d != ui.m_finalDlgPref);
            Assert.True(Play.Until(() => shown() != null));
            GameFinalDlg dlg = shown();
            Assert.False(ui.m_roundTime.gameObject.activeSelf);
            Assert.False(ui.m_inGameGui.gameObject.activeSelf);
            // No kills: everyone shares the first place.
            Assert.Equal("#1", dlg.m_rank.text);
            Assert.Equal("WINNER WINNER CHICKEN DINNER!", dlg.m_message.text);
            Assert.Contains("100", dlg.m_addMoney.text);
            Assert.Contains("50", dlg.m_addXp.text);
            // The player presses Exit: back in the hangar, where the reward is waiting and taken.
            dlg.OnPressExit();
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar" && UnityEngine.Object.FindObjectOfType<RewardEndGameDlg>() != null));
            Assert.True(Play.Until(() => Rc.Rewards.Count == 2));
            UnityEngine.Object.FindObjectOfType<RewardEndGameDlg>().OnPressGetReward();
            Assert.True(Play.Until(() => Rc.Money == money + 100), "money " + Rc.Money);
        }
    }
}
