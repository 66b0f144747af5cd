using System;
using System.Linq;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The host's battle level: its rules, the world entered by itself, the avatar's view, and moves with the keys.
    public class BattleLevelTests : ServerTest, IDisposable
    {
        /// <summary>
        /// The key is released first, so a test stopped mid-move leaves no key held.
        /// </summary>
        void IDisposable.Dispose()
        {
            Input.Set("Vertical", 0f);
            Core.Game.Instance.EndGame();
            Dispose();
        }

        // Matched from the hangar into a battle of the destroy-the-base mode (no drop: the players stand on the ground
        // from the start); the level enters the world by itself.
        MyItem Enter()
        {
            // With only this map listed, the match can only land in it.
            m_server.Maps = new[] { "MapDestroyBase" };
            m_server.SetGameServers("EU");
            Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_startBtn");
            // Any level whose name starts with "Map" counts, once the game and its avatar exist.
            Assert.True(Play.Until(() => Application.loadedLevelName.StartsWith("Map") && NetGame.Instance != null && NetGame.Instance.Avatar != null));
            return NetGame.Instance.Avatar;
        }

        static LevelObjects.Player View(Item item)
        {
            Core.ItemUserData data = item.UserData as Core.ItemUserData;
            // Null when the item has no user data of this type, or its object is gone or has no
            // Player.
            return data == null || data.m_unityObject == null ? null : data.m_unityObject.GetComponent<LevelObjects.Player>();
        }

        [Fact]
        public void TheBattleLevelLoadsWithItsRulesAndEntersTheWorldByItselfWhereTheBasesHpShow()
        {
            MyItem avatar = Enter();
            Rules.DestroyBase rules = Assert.IsType<Rules.DestroyBase>(UnityEngine.Object.FindObjectOfType<Rules.GameRules>());
            Assert.Same(rules, Core.Game.Instance.Rules);
            Assert.NotNull(Camera.main);
            // The camera's shadows render each frame: the screen shadow map that their camera draws is the shaders' own.
            Texture screenShadow = Shader.GetGlobalTexture("_CustomScreenShadow");
            // The global shadow texture must be the very target of the shadow map camera, found
            // once by name.
            Assert.True(screenShadow != null && screenShadow == UnityEngine.Object.FindObjectsOfType<Camera>().Single(c => c.name == "ScreenShadowMapCamera").targetTexture);
            // The level entered the world without an enter listener.
            Assert.Null(UnityEngine.Object.FindObjectOfType<LevelObjects.EnterToWorldListener>());
            Assert.True(avatar.IsMine);
            // Each base's bar is filled from the hp of the server's object of its name.
            Assert.True(Play.Until(() => rules.m_redFlagHpView.fillAmount == 1f && rules.m_blueFlagHpView.fillAmount == 1f));
            Assert.Equal(GameServer.Battle.BASE_HP, rules.m_redFlag.hpMax);
            // The own base's marker shows to the local team only.
            MMO.Client.Unity.World.Objects.Destroyable own = avatar.Team == 1 ? rules.m_redFlag : rules.m_blueFlag, other = own == rules.m_redFlag ? rules.m_blueFlag : rules.m_redFlag;
            Assert.True(own.transform.Find("OwnBaseMark").gameObject.activeSelf);
            Assert.False(other.transform.Find("OwnBaseMark").gameObject.activeSelf);
        }

        [Fact]
        public void TheAvatarsViewIsInTheLevel()
        {
            MyItem avatar = Enter();
            Assert.True(Play.Until(() => Core.Game.Instance.Rules.LocalPlayer != null));
            LevelObjects.Player player = Core.Game.Instance.Rules.LocalPlayer;
            Assert.Same(player, View(avatar));
            Assert.Same(avatar, player.Item);
            Assert.Same(Core.Game.Instance.Rules.transform, player.transform.parent);
            Assert.NotNull(player.GetComponent<CharacterController>());
            // The camera component appears later, so it is waited for.
            Assert.True(Play.Until(() => player.GetComponent<Build3D.Camera3d>() != null));
            Assert.NotNull(player.View);
        }

        [Fact]
        public void AKeyPressMovesThePlayerAndTheServersItem()
        {
            MyItem avatar = Enter();
            Assert.True(Play.Until(() => Core.Game.Instance.Rules.LocalPlayer != null));
            LevelObjects.Player player = Core.Game.Instance.Rules.LocalPlayer;
            // Ten frames let the player settle before the start is taken.
            Play.Frames(10);
            Vector3 start = player.transform.position;

            Input.Set("Vertical", 1f);
            Play.Until(() => false, 1f);
            Input.Set("Vertical", 0f);
            Vector3 moved = player.transform.position;
            // Only the horizontal step counts, so a fall or a rise is not read as a move.
            Vector3 step = new Vector3(moved.x - start.x, 0f, moved.z - start.z);
            Assert.True(step.magnitude > 1f, "moved " + start + " -> " + moved);
            // Waits past the once-a-second move requests, so the server holds the last position.
            Play.Until(() => false, 1.5f);
            moved = player.transform.position;

            // A second player, matched into the same battle, finds the avatar where the server keeps it.
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, 0, -1, -1, -1 });
            ItemReplicationSnapshot first = battle.Event<ItemReplicationSnapshot>(EGameEventCode.ItemCreated, s => s.m_itemId == avatar.Id);
            // Agreeing to one decimal allows for rounding in what the server keeps.
            Assert.Equal(moved.x, first.m_position.x, 1);
            Assert.Equal(moved.z, first.m_position.z, 1);

            // And sees the next move as it happens.
            Input.Set("Vertical", 1f);
            // The move's first request leaves from where the player stands; those that follow, each second, carry it on.
            battle.Event<ItemMoved>(EGameEventCode.ItemMoved, m => m.m_itemId == avatar.Id
                && Mathf.Abs(m.m_position.x - first.m_position.x) + Mathf.Abs(m.m_position.z - first.m_position.z) > 1f);
            Input.Set("Vertical", 0f);
            battle.Disconnect();
        }

        // A second player's moves, a few metres at a time, move its view in the level: it walks there at the
        // vehicle's move_speed rather than standing until it is far enough off to be snapped.
        [Fact]
        public void ASecondPlayersViewWalksWithItsMoves()
        {
            Enter();
            Assert.True(Play.Until(() => Core.Game.Instance.Rules.LocalPlayer != null));
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, 0, -1, -1, -1 });
            ItemReplicationSnapshot mine = battle.Mine;
            Item second = null;
            // A second player's object is not a Player, so View returns null for it though its
            // user data is set.
            Assert.True(battle.Until(() => NetGame.Instance.TryGetItem(EItemType.Player, mine.m_itemId, out second) && View(second) == null && second.UserData != null));
            Transform view = ((Core.ItemUserData)second.UserData).m_unityObject;
            Assert.NotNull(view.GetComponent<LevelObjects.ForeignPlayer>());
            // A speed of zero would leave the view standing.
            Assert.True(((int)second.Property["move_speed"]) > 0);
            float startZ = view.position.z;

            // Four moves, from z + 0 to z + 3, 0.3 s apart.
            for (int i = 0; i <= 3; i++)
            {
                Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request
                {
                    m_itemId = mine.m_itemId, m_move = 1f, m_rotate = 0f,
                    m_position = new MMO.Common.Mathv.Vec3(mine.m_position.x, mine.m_position.y, mine.m_position.z + i),
                }));
                Play.Until(() => false, 0.3f);
            }
            // Over 2.5 of the 3 metres shows the view walked there.
            Assert.True(Play.Until(() => view.position.z > startZ + 2.5f, 2f), "at " + view.position);
            battle.Disconnect();
            // The view is destroyed once the second player leaves.
            Assert.True(Play.Until(() => view == null));
        }
   
        // A move far off the view's place is not walked: the view is snapped there.
        [Fact]
        public void AMoveFarOffSnapsTheViewThere()
        {
            Enter();
            BattleClient battle = BattleClient.EnterSecond(m_server);
            ItemReplicationSnapshot mine = battle.Mine;
            Item second = null;
            Assert.True(battle.Until(() => NetGame.Instance.TryGetItem(EItemType.Player, mine.m_itemId, out second) && second.UserData != null));
            Transform view = ((Core.ItemUserData)second.UserData).m_unityObject;
            // 30 metres ahead is far enough to be snapped rather than walked.
            Vector3 far = view.position + new Vector3(0f, 0f, 30f);
            battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = mine.m_itemId, m_position = new MMO.Common.Mathv.Vec3(far.x, far.y, far.z) });
            // Two seconds to arrive within half a metre.
            Assert.True(Play.Until(() => Vector3.Distance(view.position, far) < 0.5f, 2f), "at " + view.position);
            battle.Disconnect();
        }

        // The battle server goes away: the connection lost dialog, whose exit goes back to the start and the hangar.
        [Fact]
        public void ALostBattleConnectionShowsItsDialogWhoseExitGoesBackToTheHangar()
        {
            Enter();
            UI.Battle.BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            m_server.StopBattle();
            Assert.True(Play.Until(() => ui.m_connectionLostDlg.gameObject.activeSelf));
            // The rules read the local player's item each frame while the level lasts: the item stays with its view.
            Play.Frames(2);
            Assert.NotNull(Core.Game.Instance.Rules.LocalPlayer.Item);
            ui.OnPressGameExit();
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar"));
        }
   
        // An enemy's grenade explodes at the player's own base: its hp drop, and its bar flashes with the alarm.
        [Fact]
        public void AGrenadeAtTheOwnBaseLowersItsHpAndSoundsTheAlarm()
        {
            MyItem avatar = Enter();
            Rules.DestroyBase rules = (Rules.DestroyBase)Core.Game.Instance.Rules;
            MMO.Client.Unity.World.Objects.Destroyable own = avatar.Team == 1 ? rules.m_redFlag : rules.m_blueFlag;
            // The alarm sounds at most every 5 s of the game's time.
            Assert.True(Play.Until(() => rules.m_blueFlagHpView.fillAmount == 1f && Time.time > 5f));
            // Weapon 3 at index 4 matches the slot 4 and weapon 3 of the attack.
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, -1, 3, -1, -1 });
            ItemReplicationSnapshot mine = battle.Mine;
            MMO.Common.Mathv.Vec3 at = new MMO.Common.Mathv.Vec3(own.transform.position.x, 0f, own.transform.position.z);
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.WeaponAttack, new WeaponAttack.Request
            {
                m_itemId = mine.m_itemId, m_weaponId = 3, m_slot = 4, m_position = at, m_direction = new MMO.Common.Mathv.Vec3(0f, 0f, 1f),
            }));
            // The attack creates the grenade as a bullet item of the second player's.
            ItemReplicationSnapshot grenade = battle.Event<ItemReplicationSnapshot>(EGameEventCode.ItemCreated, s => s.m_isMine && s.m_type == EItemType.Bullet);
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.CreateExplosion, new CreateExplosion.Request
            {
                m_position = at, m_bulletItemId = grenade.m_itemId, m_hitItemId = -1, m_weaponDbId = 3,
            }));
            Assert.True(Play.Until(() => own.hp < own.hpMax && rules.m_blueFlagHpView.fillAmount < 1f));
            Assert.True(rules.m_audioBaseAttaked.isPlaying);
            // The bar's colour must change within a second.
            Assert.True(Play.Until(() => rules.m_blueFlagHpView.color != Color.white, 1f));
            battle.Disconnect();
        }
    }
}
