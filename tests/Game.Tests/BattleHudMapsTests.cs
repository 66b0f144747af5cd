using System;
using System.Linq;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UnityEngine;
using Utils.Joystick;
using Xunit;

namespace Tests
{
    // The battle HUD's mini-map and radar, its joysticks and hold buttons pressed as a touch would, the teammates'
    // labels, and the hangar's camera drag.
    public class BattleHudMapsTests : ServerTest, IDisposable
    {
        void IDisposable.Dispose()
        {
            // Releases the mouse button and plays a frame so that no press carries into the next
            // test. The game is ended before the rest is torn down.
            Input.Set("Mouse0", 0f);
            Play.Frames(1);
            Core.Game.Instance.EndGame();
            Dispose();
        }

        [Fact]
        public void TheMiniMapDrawsTheTilesMirroredForTeamOneAndTheRadarShowsThePlayersWithin200m()
        {
            Play.Battle(m_server, "MapDomination");
            Rules.GameRules rules = Core.Game.Instance.Rules;
            UI.MiniMap.View view = rules.MiniMap;
            // An icon for each of the 64 tiles on the layer of its kind: 28 walls round, one building, at its cell (2, 5)
            // drawn at (y, -x) cells of 10 px, or mirrored on the map's size for team 1.
            Assert.True(Play.Until(() => view.m_layers.Sum(l => l.childCount) == 64));
            // Layer 1 holds the 28 walls, out of the 64 tiles counted above.
            Assert.Equal(28, view.m_layers[1].childCount);
            Transform building = view.m_layers[3].GetChild(0);
            Assert.Equal(Color.grey, building.GetComponent<UnityEngine.UI.Image>().color);
            // Cell (2, 5) drawn at (y, -x) cells of 10 px gives (50, -20). Team 1 sees it
            // mirrored, at (20, -50).
            Func<int, Vector3> drawn = team => team == 1 ? new Vector3(20f, -50f, 0f) : new Vector3(50f, -20f, 0f);
            Assert.Equal(drawn(NetGame.Instance.Avatar.Team), building.localPosition);
            // 3 - team swaps 1 and 2.
            int other = 3 - NetGame.Instance.Avatar.Team;
            // No frame is played, so the team change must redraw the tiles at once.
            rules.OnCangePlayerTeam(rules.LocalPlayer, other);
            Assert.Equal(drawn(other), building.localPosition);

            // The second player, near: a blip of its side at its offset, half a pixel a metre; gone once 200 m away.
            BattleClient battle = BattleClient.EnterSecond(m_server);
            int iSecond = battle.Mine.m_itemId;
            UI.MiniMap.RadarView radar = UnityEngine.Object.FindObjectOfType<UI.MiniMap.RadarView>();
            Item second = null;
            Assert.True(battle.Until(() => NetGame.Instance.TryGetItem(EItemType.Player, iSecond, out second)));
            string kind = second.Team == NetGame.Instance.Avatar.Team ? "m_friendPref(Clone)" : "m_enamyPref(Clone)";
            Func<bool> shown = () =>
            {
                // Half a pixel a metre, with the world x and z drawn as the radar's x and y.
                Vector3 d = (second.Position - Core.Game.Instance.LocalPlayerPos) * 0.5f;
                // The blip must be of the second player's side and within half a pixel of its
                // offset.
                return radar.m_elementsRoot.Cast<Transform>().Any(b => b.name == kind && (b.localPosition - new Vector3(d.x, d.z, 0f)).magnitude < 0.5f);
            };
            Assert.True(battle.Until(shown));
            int blips = radar.m_elementsRoot.childCount;
            // 250 m along z is past the radar's 200 m.
            Vector3 far = Core.Game.Instance.LocalPlayerPos + new Vector3(0f, 0f, 250f);
            battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = iSecond, m_position = new MMO.Common.Mathv.Vec3(far.x, 1f, far.z) });
            // The count must drop by one and the second player's blip must be gone, so an
            // unrelated blip can't pass the check.
            Assert.True(battle.Until(() => radar.m_elementsRoot.childCount == blips - 1 && !shown()));
            battle.Disconnect();
        }

        [Fact]
        public void TheJoysticksAndHoldButtonsPressedWithThePointerMoveAndJumpThePlayer()
        {
            Play.Battle(m_server, "MapDestroyBase");
            LevelObjects.Player player = Core.Game.Instance.Rules.LocalPlayer;
            Assert.True(Play.Until(() => Core.Game.Instance.Rules.m_canvas.m_gameControlls.gameObject.activeInHierarchy));
            Joystick move = UnityEngine.Object.FindObjectsOfType<Joystick>().Single(j => j.m_name == "move");
            Play.Frames(30);
            Vector3 start = player.transform.position;

            // Pressed above its centre: the value points up, and the player walks; released, it springs back.
            Play.Pointer(move.transform.position + new Vector3(0f, 80f, 0f), true);
            Play.Frames(2);
            Assert.True(move.IsUsing);
            Assert.Equal(0f, Joystick.GetValue("move").x, 3);
            // 80 px up over 113.137 gives y of about 0.707, with x at 0, to three places.
            Assert.Equal(80f / 113.137f, Joystick.GetValue("move").y, 3);
            // The player must walk more than 2 m within 5 s. The message shows both positions on
            // failure.
            Assert.True(Play.Until(() => (player.transform.position - start).magnitude > 2f, 5f), start + " " + player.transform.position);
            Play.Pointer(move.transform.position, false);
            Play.Frames(2);
            // All four components go back to zero on release.
            Assert.Equal(Vector4.zero, Joystick.GetValue("move"));

            // The jump button held: the player leaves the ground.
            float ground = player.transform.position.y;
            Play.Pointer(GameObject.Find("jump").transform.position, true);
            // The player must rise half a metre above its starting height within 2 s.
            Assert.True(Play.Until(() => player.transform.position.y > ground + 0.5f, 2f), "y " + player.transform.position.y);
            Play.Pointer(GameObject.Find("jump").transform.position, false);

            // In edit mode, a press on the panel moves the joystick there and keeps its place.
            Utils.Joystick.JoystickPanel panel = move.GetComponentInParent<Utils.Joystick.JoystickPanel>();
            Vector3 place = move.transform.localPosition;
            panel.SwitchEditMode();
            Play.Pointer(new Vector3(400f, 500f, 0f), true);
            Play.Frames(1);
            Play.Pointer(new Vector3(400f, 500f, 0f), false);
            Play.Frames(1);
            // A press and release on the same spot is enough to move the joystick there in edit
            // mode.
            Assert.Equal(new Vector3(400f, 500f, 0f), move.transform.position);
            // The place is saved as the local position under "Joystick1.move.x" and ".y".
            Assert.Equal(move.transform.localPosition.x, PlayerPrefs.GetFloat("Joystick1.move.x"));
            Assert.Equal(move.transform.localPosition.y, PlayerPrefs.GetFloat("Joystick1.move.y"));
            // Puts the saved place back so that the move doesn't carry into other tests.
            PlayerPrefs.SetFloat("Joystick1.move.x", place.x);
            PlayerPrefs.SetFloat("Joystick1.move.y", place.y);
        }

        [Fact]
        public void TheBlinkingJumpFromTheAircraftSinksItsContentWhilePressedAndDropsThePlayer()
        {
            Play.Battle(m_server, "Map");
            UI.Battle.BattleUi ui = Core.Game.Instance.Rules.m_canvas;
            // The aircraft controls can take up to 20 s to show.
            Assert.True(Play.Until(() => ui.m_airControlls.gameObject.activeSelf, 20f));
            UI.ButtonContentAnimator button = ui.m_airControlls.GetComponentInChildren<UI.ButtonContentAnimator>();
            UnityEngine.UI.Image image = button.GetComponent<UnityEngine.UI.Image>();
            Sprite lit = button.GetComponent<UI.AnimateBtn>().m_animSprite, dark = image.sprite;
            // Each phase of the blink must come within a second: lit, then dark again.
            Assert.True(Play.Until(() => image.sprite == lit, 1f));
            Assert.True(Play.Until(() => image.sprite == dark, 1f));

            Transform icon = button.transform.GetChild(0);
            Vector3 up = icon.localPosition;
            Play.Pointer(button.transform.position, true);
            Play.Frames(1);
            // The icon sinks 9 px while pressed and goes back up on release.
            Assert.Equal(up + new Vector3(0f, -9f, 0f), icon.localPosition);
            Play.Pointer(button.transform.position, false);
            Play.Frames(1);
            Assert.Equal(up, icon.localPosition);
            // The release is the jump: the game controls replace the aircraft's.
            Assert.True(ui.m_gameControlls.gameObject.activeSelf);
            Assert.False(ui.m_airControlls.gameObject.activeSelf);
            // The player is dropped once it is parented to the rules' transform.
            Assert.True(Play.Until(() => Core.Game.Instance.Rules.LocalPlayer.transform.parent == Core.Game.Instance.Rules.transform));
        }

        [Fact]
        public void ATeammatesLabelFollowsItOnScreenWithItsHpLockOnAndEmojiAndTheCamerasFollowTheirSettings()
        {
            Play.Battle(m_server, "MapDomination");
            Rules.GameRules rules = Core.Game.Instance.Rules;
            // Each teammate's view has a label under the rules' label root, in the friend's colour; enemies have none.
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectsOfType<LevelObjects.ForeignPlayer>().Length == GameServer.Battle.BOTS));
            LevelObjects.ForeignPlayer[] others = UnityEngine.Object.FindObjectsOfType<LevelObjects.ForeignPlayer>();
            // There is one label per teammate, so enemies get none.
            Assert.True(Play.Until(() => rules.m_lablesRoot.GetComponentsInChildren<UI.ObjectLable>().Length == others.Count(p => p.Item.Team == NetGame.Instance.Avatar.Team)));
            UI.ObjectLable label = rules.m_lablesRoot.GetComponentsInChildren<UI.ObjectLable>().First();
            // Single: exactly one player owns this label's anchor.
            LevelObjects.ForeignPlayer mate = others.Single(p => p.m_lableAnchore == label.Anchore);
            Assert.Equal(mate.Item.Team, NetGame.Instance.Avatar.Team);
            Assert.False(label.IsEnemy);
            Assert.Equal(label.m_friendColor, label.m_hpProgress.color);
            Assert.Equal(Color.white, label.m_name.color);
            // hp and hp.max are read as ints and divided as floats. For example, 80 of 100 gives
            // 0.8.
            Assert.Equal((int)mate.Item.Property["hp"] / (float)(int)mate.Item.Property["hp.max"], label.m_hpProgress.fillAmount);

            // On screen where its anchor is, as the player's camera sees it.
            Play.Frames(2);
            Camera camera = rules.LocalPlayer.Camera3d.Camera;
            Assert.Same(Camera.main, camera);
            Vector3 at = camera.WorldToScreenPoint(label.Anchore.position);
            // At z <= 0 the anchor is behind the camera and the content hides. The position is
            // checked only in front.
            Assert.Equal(at.z > 0f, label.m_content.gameObject.activeSelf);
            if (at.z > 0f) Assert.Equal(at, label.transform.position);

            // A hit: the hp bar drops at once, the old hp bar a second later, over a second.
            label.SetHpProgress(0.5f);
            Assert.Equal(0.5f, label.m_hpProgress.fillAmount);
            // The old bar still shows the full hp right after the hit.
            Assert.Equal(1f, label.m_OldHpProgress.fillAmount);
            // 2.5 s covers the one-second wait, the one-second drop and a margin.
            Assert.True(Play.Until(() => label.m_OldHpProgress.fillAmount == 0.5f, 2.5f));

            // Locking on: the lock shows past 5 %, shrinks toward its size, and blinks red when locked.
            label.StartTargeting();
            label.SetTargetingProgress(0.5f);
            Assert.True(label.m_targetMask.gameObject.activeSelf && label.m_targetLock.gameObject.activeSelf);
            // At 0.5 progress the lock is at 1.5 times its size; at 1 it is at its own size.
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), label.m_targetLock.transform.localScale);
            label.SetTargetingProgress(1f);
            Assert.Equal(Vector3.one, label.m_targetLock.transform.localScale);
            // The colour depends on the frame's parity: red on even frames, white on odd, both at
            // 0.6 alpha.
            Assert.Equal(Time.frameCount % 2 == 0 ? new Color(1f, 0f, 0f, 0.6f) : new Color(1f, 1f, 1f, 0.6f), label.m_targetLock.color);
            label.StopTargeting();
            Assert.False(label.m_targetMask.gameObject.activeSelf);

            // An emoji shows in its cloud, hidden until then, for four seconds.
            Assert.False(label.m_emojiCloud.gameObject.activeSelf);
            label.OnShowEmoji("smile");
            Assert.True(label.m_emojiCloud.gameObject.activeSelf);
            Assert.Same(LevelObjects.Factory.Instance.FindEmoji("smile").Value.m_sprite, label.m_emojiView.sprite);
            // 4.5 s allows for the four seconds the emoji shows.
            Assert.True(Play.Until(() => !label.m_emojiCloud.gameObject.activeSelf, 4.5f));

            // The radar camera renders every 0.2 s; its tactics switch zooms out and hides the shadow projector, and back
            // in game mode the quality check shows it again unless the quality is the lowest.
            GameObject radarCamera = GameObject.Find("RadarCamera");
            // Within 0.5 s the camera must turn both on and off, since it renders every 0.2 s.
            Assert.True(Play.Until(() => radarCamera.GetComponent<Camera>().enabled, 0.5f));
            Assert.True(Play.Until(() => !radarCamera.GetComponent<Camera>().enabled, 0.5f));
            LevelObjects.TacticsCameraSwitcher switcher = radarCamera.GetComponent<LevelObjects.TacticsCameraSwitcher>();
            Transform projector = radarCamera.GetComponent<CameraQualityCheck>().m_projector;
            Assert.True(projector.gameObject.activeSelf);
            switcher.SwitchMode();
            // Tactics mode zooms out to 38; game mode is back at 31.
            Assert.Equal(38f, radarCamera.GetComponent<Camera>().orthographicSize);
            Assert.False(projector.gameObject.activeSelf);
            switcher.SwitchMode();
            Assert.Equal(31f, radarCamera.GetComponent<Camera>().orthographicSize);
            Assert.True(projector.gameObject.activeSelf);
            // The quality check runs on the switch, so the setting is restored before the assert
            // without changing the projector's state.
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_RenderQuality, 2);
            switcher.SwitchMode();
            switcher.SwitchMode();
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_RenderQuality, 0);
            Assert.False(projector.gameObject.activeSelf);
        }

        [Fact]
        public void ADragOnTheHangarsScreenOrbitsItsCamera()
        {
            Play.Hangar(m_server);
            UI.CameraController controller = UnityEngine.Object.FindObjectOfType<UI.CameraController>();
            Assert.Same(Camera.main.transform.parent, controller.m_cameraPivontH);
            Quaternion start = controller.m_cameraPivont.rotation;
            // A tenth of the screen to the right turns it 20 degrees, a tenth down tilts it 20 more, held while pressed.
            Play.Pointer(new Vector3(640f, 360f, 0f), true);
            Play.Frames(1);
            Play.Pointer(new Vector3(768f, 288f, 0f), true);
            Play.Frames(1);
            // The yaw is compared against start turned 20 degrees, to one decimal.
            Assert.Equal((start * Quaternion.Euler(0f, 20f, 0f)).eulerAngles.y, controller.m_cameraPivont.rotation.eulerAngles.y, 1);
            Assert.Equal(50f, controller.m_cameraPivontH.localRotation.eulerAngles.x, 1);
            Play.Pointer(new Vector3(768f, 288f, 0f), false);
            Play.Frames(1);
            // A pointer moved while released leaves the camera where the drag left it.
            Play.Pointer(new Vector3(640f, 360f, 0f), false);
            Play.Frames(1);
            Assert.Equal((start * Quaternion.Euler(0f, 20f, 0f)).eulerAngles.y, controller.m_cameraPivont.rotation.eulerAngles.y, 1);
        }
    }
}
