using System;
using System.Linq;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The battle HUD: emojis, the scoreboard, the radar with the zone, and the team scores.
    public class BattleHudTests : ServerTest, IDisposable
    {
        /// <summary>
        /// Ends the game before the base teardown, so no battle carries over into the next test.
        /// </summary>
        void IDisposable.Dispose()
        {
            Core.Game.Instance.EndGame();
            Dispose();
        }

        // Matched from the hangar into a battle of that level, with that weapon in hand.
        void Enter(string level, int weaponInHand = -1)
        {
            // Only the AUTO2 slot is set, and it is the weapon the player holds; the rest of the
            // loadout stays as the callback receives it.
            Play.Battle(m_server, level, slots => slots[(int)Core.Weapon.ESlotType.AUTO2] = weaponInHand);
        }

        [Fact]
        public void AnEmojiPressedInTheDialogReachesTheOthersAndTheDialogStaysShutForFourSeconds()
        {
            Enter("Map");
            BattleClient battle = BattleClient.EnterSecond(m_server);
            int iSecond = battle.Mine.m_itemId;
            // The second player's emoji reaches the first one's item of it.
            Item second = null;
            string shown = null;
            Assert.True(battle.Until(() => NetGame.Instance.TryGetItem(EItemType.Player, iSecond, out second)));
            // Subscribed before the emoji is sent, so the show event cannot pass unseen.
            second.OnShowEmoji += e => shown = e;
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.SendEmojiMessage, new SendEmojiMessage.Request { m_emoji = "cry" }));
            Assert.True(battle.Until(() => shown == "cry"));

            // The first player opens the dialog and presses an emoji: the second sees it, and the dialog shuts.
            EmojiDlg dlg = UnityEngine.Object.FindObjectOfType<EmojiDlg>();
            dlg.OnPressOpenDlg();
            // One frame lets the opened dialog build its emoji views before they are searched.
            Play.Frames(1);
            // Single throws unless exactly one view shows "smile".
            EmojiItemView smile = dlg.m_dialogView.GetComponentsInChildren<EmojiItemView>().Single(v => v.Emoji == "smile");
            smile.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // The second client gets the event, and its item id must be the first player's avatar.
            Sv2Cl_ItemEmoji ev = battle.Event<Sv2Cl_ItemEmoji>(EGameEventCode.ItemShowEmoji, e => e.m_emoji == "smile");
            Assert.Equal(NetGame.Instance.Avatar.Id, ev.m_itemId);
            Assert.False(dlg.m_dialogView.gameObject.activeSelf);

            // Locked: the dialog does not open, so no emoji can be sent, until four seconds have passed.
            dlg.OnPressOpenDlg();
            Assert.False(dlg.m_dialogView.gameObject.activeSelf);
            // The condition never holds, so this waits the full 3.5 s: still under the four-second
            // lock.
            Play.Until(() => false, 3.5f);
            dlg.OnPressOpenDlg();
            Assert.False(dlg.m_dialogView.gameObject.activeSelf);
            // 3.5 s + 0.6 s = 4.1 s since the press, just past the lock, so the dialog opens
            // again.
            Play.Until(() => false, 0.6f);
            dlg.OnPressOpenDlg();
            Assert.True(dlg.m_dialogView.gameObject.activeSelf);
            battle.Disconnect();
        }

        [Fact]
        public void TheScoreboardHasARowForEachPlayerWhileItIsConnected()
        {
            Enter("Map");
            TeamListDlg list = UnityEngine.Object.FindObjectOfType<TeamListDlg>();
            Func<InGameTeamListElement[]> rows = () => list.m_myTeamList.GetComponentsInChildren<InGameTeamListElement>();
            // The avatar and the three bots, with their kills.
            Assert.True(Play.Until(() => rows().Length == 4));
            Assert.Contains(rows(), r => r.m_name.text == NetGame.Instance.Avatar.Name);
            Assert.All(rows(), r => Assert.Equal("0", r.m_kills.text));

            BattleClient battle = BattleClient.EnterSecond(m_server);
            int iSecond = battle.Mine.m_itemId;
            // The second player adds a fifth row.
            Assert.True(battle.Until(() => rows().Length == 5));
            Item second;
            Assert.True(NetGame.Instance.TryGetItem(EItemType.Player, iSecond, out second));
            Assert.Contains(rows(), r => r.m_name.text == second.Name);
            battle.Disconnect();
            // Its row goes once it disconnects.
            Assert.True(Play.Until(() => rows().Length == 4));

            // Hidden while it still fades in, the scoreboard goes.
            list.Show(false);
            Assert.True(Play.Until(() => !list.gameObject.activeSelf));
            list.Show(true);
            // Three frames in, the fade-in is still running when the next hide arrives.
            Play.Frames(3);
            list.Show(false);
            // Two seconds to go inactive, though the fade-in never finished.
            Assert.True(Play.Until(() => !list.gameObject.activeSelf, 2f));
        }

        [Fact]
        public void TheRadarShowsTheDeathmatchZoneShrinkingTowardItsTarget()
        {
            Enter("Map");
            MMO.Server.World.Objects.GameZone zone = UnityEngine.Object.FindObjectOfType<MMO.Server.World.Objects.GameZone>();
            UI.Battle.Radar radar = UnityEngine.Object.FindObjectOfType<UI.Battle.Radar>();
            // The target radius is set first; the radius itself starts shrinking afterwards.
            Assert.True(Play.Until(() => zone.targetRadius == GameServer.Battle.ZONE_TARGET_RADIUS, 3f));
            // A radius between zero and ZONE_RADIUS means the shrinking has started.
            Assert.True(Play.Until(() => zone.radius > 0f && zone.radius < GameServer.Battle.ZONE_RADIUS, 3f));
            float radius = zone.radius;
            // Taken a second time to see it keep shrinking, not just stand below the start.
            Assert.True(Play.Until(() => zone.radius < radius, 2f));
            // The death zone's width is the diameter: a radius of 40 gives a sizeDelta.x of 80.
            // The comparison is exact, so the radar must copy the value unrounded.
            Assert.True(Play.Until(() => radar.m_deathZone.sizeDelta.x == zone.radius * 2f, 1f));
            Assert.Equal(new Vector2(100f, 100f), radar.m_safeZone.sizeDelta);
            Assert.Equal(new Vector3(zone.targetCenterX, zone.targetCenterY, 0f), radar.m_safeZone.localPosition);
            Assert.Equal(new Vector3(zone.centerX, zone.centerY, 0f), radar.m_deathZone.localPosition);
        }

        [Fact]
        public void TheTeamScoresShowTheOwnTeamsAndTheEnemys()
        {
            // With a maximum of 3, one point fills a third of the bar.
            m_server.Battles.MaxScore = 3;
            Enter("MapDomination");
            UI.Battle.TeamScoreProgressView[] views = UnityEngine.Object.FindObjectsOfType<UI.Battle.TeamScoreProgressView>();
            UI.Battle.TeamScoreProgressView friend = views.Single(v => v.m_isFriend), enemy = views.Single(v => !v.m_isFriend);
            Assert.Equal("0", friend.m_cout.text);
            Assert.Equal("0", enemy.m_cout.text);

            // The second player, of the other team, holds point B: the enemy's score grows, the own team's stays.
            BattleClient battle = BattleClient.EnterSecond(m_server);
            int iSecond = battle.Mine.m_itemId;
            // (1, 1, 0) is the spot this test takes for point B.
            battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = iSecond, m_position = new MMO.Common.Mathv.Vec3(1f, 1f, 0f) });
            // Up to 8 s for the hold to score; a failure reports the text shown.
            Assert.True(Play.Until(() => enemy.m_cout.text == "1", 8f), enemy.m_cout.text);
            // 1/3 to three decimals, 0.333.
            Assert.Equal(1f / 3f, enemy.m_progress.fillAmount, 3);
            Assert.Equal("0", friend.m_cout.text);
            battle.Disconnect();
        }
   
        // The ping line; the view switch to first person; sprint held (the weapon is put away as the player runs) and
        // jump, and a tap on the jump button; the big map; a video recording.
        [Fact]
        public void TheHudShowsThePingAndItsButtonsSwitchTheViewSprintJumpOpenTheMapAndRecord()
        {
            Enter("MapDestroyBase", 0);
            UI.Battle.BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            LevelObjects.Player player = Core.Game.Instance.Rules.LocalPlayer;
            // The ping line reads "Ping: ... ms | fps: ...".
            Assert.True(Play.Until(() => ui.m_textPing.text.StartsWith("Ping: ") && ui.m_textPing.text.Contains("ms | fps:")));
            // Sprint is checked to put the weapon away, so it must first be in hand and equipped.
            Assert.True(Play.Until(() => player.ActiveWeapon != null && player.ActiveWeapon.IsEquipped));

            ui.OnChangeViewBtn();
            Assert.True(player.FPSCamMode);

            Vector3 start = player.transform.position;
            // The hold is called each frame for 15 frames, as a held button would call it.
            for (int i = 0; i < 15; i++)
            {
                ui.OnHoldSprintBtn();
                Play.Frames(1);
            }
            Assert.False(player.ActiveWeapon.IsEquipped);
            // More than a metre from the start shows the sprint moved the player.
            Assert.True(Vector3.Distance(start, player.transform.position) > 1f, start + " -> " + player.transform.position);
            Play.Frames(5);
            ui.OnHoldJumpBtn();
            // The jump must lift the player over 0.3 above the start within a second.
            Assert.True(Play.Until(() => player.transform.position.y > start.y + 0.3f, 1f), "at " + player.transform.position);
            // A tap on the jump button: its hold runs once, on the press, and its click fires.
            UI.Buttons.HoldButton jump = ui.m_gameControlls.Find("jump").GetComponent<UI.Buttons.HoldButton>();
            // The counters are hooked after the earlier OnHoldJumpBtn call, so that call is not
            // counted.
            int holds = 0, clicks = 0;
            jump.m_onHold.AddListener(() => holds++);
            jump.onClick.AddListener(() => clicks++);
            // Press and release a frame apart, as a tap; a hold repeated each frame would count
            // more than one.
            Play.Pointer(jump.transform.position, true);
            Play.Frames(1);
            Play.Pointer(jump.transform.position, false);
            Play.Frames(1);
            Assert.Equal((1, 1), (holds, clicks));

            Assert.False(ui.m_map.gameObject.activeSelf);
            ui.OnPressShowMap();
            Assert.True(ui.m_map.gameObject.activeSelf);
            ui.m_videorecordBtn.onClick.Invoke();
            Assert.True(Everyplay.IsRecording());
            // The button turns red within a second of the recording starting.
            Assert.True(Play.Until(() => ui.m_videorecordBtn.image.color == Color.red, 1f));
        }
    }
}
