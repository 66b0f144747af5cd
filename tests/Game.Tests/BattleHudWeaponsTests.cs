/*
 * Drives a client from the hangar into a destroy-the-base battle on the test server and checks the
 * HUD's weapon slots, pickups, kill feed, respawn countdown, battle menu, kill counter and hit
 * markers. Enter fills the loadout from its arguments and waits until a weapon is in hand. Slot
 * and PickUps find HUD views by slot type and by visibility. Shoot has a second client's rifle hit
 * a target until its hp falls to a threshold, while Fire and Bot make the local player shoot a
 * chosen bot.
 */
using System;
using System.Linq;
using MMO.Client.Unity;
using MMO.Common;
using MMO.Client.Unity.Operations;
using MMO.Common.Operations;
using UI;
using UnityEngine;
using Xunit;
using ESlotType = Core.Weapon.ESlotType;

namespace Tests
{
    // The battle HUD's weapons (slots to pick up, the player's slots, ammo, drops), the kill feed, the dialogs, and the
    // kill counter, reload and hit marker.
    public class BattleHudWeaponsTests : ServerTest, IDisposable
    {
        void IDisposable.Dispose()
        {
            // The attack press goes first, because the tests that fire can end with it still held.
            CombatTests.PressAttack(false);
            Core.Game.Instance.EndGame();
            Dispose();
        }

        // Matched from the hangar into a destroy-the-base battle with the rifle in hand and the loadout's other weapons.
        LevelObjects.Player Enter(params int[] slots)
        {
            // The arguments are copied over the loadout from index 0, so Enter(-1, 1, -1, 0, 3)
            // sets its first five entries and any later entries keep their loadout values.
            LevelObjects.Player player = Play.Battle(m_server, "MapDestroyBase", loadout => slots.CopyTo(loadout, 0));
            Assert.True(Play.Until(() => player.ActiveWeapon != null));
            // Two more frames pass after a weapon is in hand before the caller reads the HUD.
            Play.Frames(2);
            return player;
        }

        static LocalPlayerWeaponSlot Slot(ESlotType type)
        {
            // Single throws when no slot view has that type or more than one does, so the test
            // fails here on such a HUD.
            return UnityEngine.Object.FindObjectsOfType<LocalPlayerWeaponSlot>().Single(s => s.m_type == type);
        }

        static ActivePickUpViewSlot[] PickUps()
        {
            // The array's length is the number of pickup slots visible on the HUD, which the tests
            // compare to 0 or 1.
            return UnityEngine.Object.FindObjectsOfType<ActivePickUpViewSlot>().Where(s => s.gameObject.activeInHierarchy).ToArray();
        }

        // The second player's rifle shoots the item until its hp is down to that.
        static void Shoot(BattleClient battle, int iShooter, Item target, int hp = 0)
        {
            // Each poll sends one attack only while hp is above the threshold, then reports
            // whether it has been reached. With hp 0 it fires until the target dies; with current
            // hp minus 1, as below, one hit ends it.
            Assert.True(battle.Until(() =>
            {
                // Weapon 0 in slot 3 is the rifle that the second client's loadout puts at index
                // 3.
                if ((int)target.Property["hp"] > hp) battle.Send(EGameOperationCode.WeaponAttack, new WeaponAttack.Request { m_itemId = iShooter, m_weaponId = 0, m_slot = 3,
                    m_position = new MMO.Common.Mathv.Vec3(), m_direction = new MMO.Common.Mathv.Vec3(), m_hitItemId = target.Id });
                return (int)target.Property["hp"] <= hp;
            }));
        }

        // The player aims at the item's body, and fires.
        static void Fire(Item item)
        {
            CombatTests.AimAt(item);
            CombatTests.PressAttack(true);
        }

        // A bot of the team, else of the player's enemies.
        static Item Bot(int iTeam = -1)
        {
            // With no team given it picks the first bot outside the avatar's team, otherwise the
            // first bot of that team. First throws when there is none.
            return NetGame.Instance.Items[EItemType.Player].Values.First(i => i.IsAiUser && (iTeam < 0 ? i.Team != NetGame.Instance.Avatar.Team : i.Team == iTeam));
        }

        [Fact]
        public void TheSlotsShowAmmoSelectAndReloadAndADroppedRifleLiesInReachToBePickedUpIntoTheFirstAutoSlot()
        {
            LevelObjects.Player player = Enter(-1, 1, -1, 0, 3);
            LocalPlayerWeaponSlot rifle = Slot(ESlotType.AUTO2), pistol = Slot(ESlotType.PISTOL);
            // The rifle starts with 30 rounds and the pistol with 12. Only the text before the
            // slash is checked.
            Assert.StartsWith("30/", rifle.m_bulletsCount.text);
            Assert.StartsWith("12/", pistol.m_bulletsCount.text);
            Assert.Equal(Color.white, rifle.m_icon.color);
            Assert.False(Slot(ESlotType.GRENADE).m_canvasGroup.interactable);
            // An empty slot shows a black icon, as the rifle's slot does once the rifle is
            // dropped.
            Assert.Equal(Color.black, Slot(ESlotType.MELEE).m_icon.color);
            Assert.Empty(PickUps());

            // The pistol's slot is pressed: it is in hand; after a shot, the reload button reloads it, filling its slot's
            // cooldown.
            pistol.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // Index 1 holds the pistol, the loadout's second entry.
            Assert.Equal(player.Weapons[1], player.ActiveWeapon);
            CombatTests.PressAttack(true);
            Assert.True(Play.Until(() => player.Weapons[1].BaseWeapon.CurrBulletsCount < 12, 2f));
            CombatTests.PressAttack(false);
            Play.Frames(1);
            Assert.Same(player.Weapons[1].m_icon, UnityEngine.Object.FindObjectOfType<LocalPLayerActiveSlotView>().m_icon.sprite);
            UnityEngine.Object.FindObjectOfType<UI.Battle.BattleUi>().m_inGameGui.Find("ReloadBtn").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // The fill must be seen strictly between 0 and 1 while the reload runs. A fill of 0
            // alone would already pass before the reload started.
            Assert.True(Play.Until(() => pistol.m_cooldown.fillAmount > 0f && pistol.m_cooldown.fillAmount < 1f, 2f));
            Assert.True(Play.Until(() => pistol.m_cooldown.fillAmount == 0f, 2f));

            rifle.m_dropWeapon.onClick.Invoke();
            // Dropping empties index 3, the rifle's entry, and offers exactly one pickup in reach.
            Assert.True(Play.Until(() => player.Weapons[3] == null && PickUps().Length == 1, 5f));
            Assert.Equal(Color.black, rifle.m_icon.color);
            Assert.False(rifle.m_dropWeapon.gameObject.activeSelf);

            PickUps()[0].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(Play.Until(() => player.Weapons[2] != null && PickUps().Length == 0, 5f));
            // The rifle (id 0) comes back into index 2, the AUTO1 slot, not into index 3 where it
            // was, and that slot shows a full magazine.
            Assert.Equal(0, player.Weapons[2].Id);
            Assert.StartsWith("30/", Slot(ESlotType.AUTO1).m_bulletsCount.text);
        }

        // Each weapon picked up goes into its kind's slot: the pistol into PISTOL; a main weapon into the AUTO slot left
        // empty beside the full one.
        [Fact]
        public void APickedUpWeaponGoesIntoItsKindsSlotAndAMainOneIntoTheEmptyAutoSlot()
        {
            LevelObjects.Player player = Enter(2, 1, 14, 0);
            Slot(ESlotType.PISTOL).DropWeapon();
            Assert.True(Play.Until(() => player.Weapons[1] == null && PickUps().Length == 1, 5f));
            PickUps()[0].OnPressPickUp();
            Assert.True(Play.Until(() => player.Weapons[1] != null && PickUps().Length == 0, 5f));
            // The pistol returns to index 1 and the other entries keep their order.
            Assert.Equal(new[] { 2, 1, 14, 0 }, player.Weapons.Take(4).Select(w => w.Id));
            Slot(ESlotType.AUTO2).DropWeapon();
            Assert.True(Play.Until(() => player.Weapons[3] == null && PickUps().Length == 1, 5f));
            PickUps()[0].OnPressPickUp();
            Assert.True(Play.Until(() => player.Weapons[3] != null && PickUps().Length == 0, 5f));
            // The weapon dropped from AUTO2 returns to index 3, the AUTO slot left empty, while
            // weapon 14 stays at index 2.
            Assert.Equal(new[] { 2, 1, 14, 0 }, player.Weapons.Take(4).Select(w => w.Id));
        }

        // The zoomed sniper, the only main weapon, is dropped: nothing is in hand and its scope's auto-aim bar stays
        // quiet. Picked up into the AUTO1 slot, which has no drop button, as a scene may leave it: the slot shows its ammo.
        [Fact]
        public void ADroppedZoomedSniperLeavesTheScopeQuietAndASlotWithoutDropButtonShowsItsAmmo()
        {
            LevelObjects.Player player = Enter(-1, 1, -1, 5);
            UI.Battle.BattleUi hud = UnityEngine.Object.FindObjectOfType<UI.Battle.BattleUi>();
            // With the sniper (weapon 5) as the only main weapon, switching the view shows the
            // reticle.
            hud.OnChangeViewBtn();
            Assert.True(hud.m_sniperReticle.gameObject.activeSelf);
            string error = null;
            // Only the first exception is kept, with its stack, so a fault thrown during the HUD's
            // frames fails the assertion below instead of going unseen.
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) error = error ?? message + stack; };
            Application.logMessageReceived += onLog;
            // Clearing the slot's drop button makes it a slot that has none, whose ammo must still
            // be refreshed.
            Slot(ESlotType.AUTO1).m_dropWeapon = null;
            Slot(ESlotType.AUTO2).DropWeapon();
            Assert.True(Play.Until(() => player.Weapons[3] == null && PickUps().Length == 1, 5f));
            Assert.Null(player.ActiveWeapon);
            PickUps()[0].OnPressPickUp();
            Assert.True(Play.Until(() => player.Weapons[2] != null && PickUps().Length == 0, 5f));
            Play.Frames(2);
            Application.logMessageReceived -= onLog;
            Assert.Equal("5/20", Slot(ESlotType.AUTO1).m_bulletsCount.text);
            Assert.Null(error);
            // Still nothing in hand: the reload and view buttons do nothing.
            Assert.Null(player.ActiveWeapon);
            Play.Click(hud.m_inGameGui.Find("ReloadBtn"));
            hud.OnChangeViewBtn();
            // With nothing in hand, the reload click and the view switch leave the reticle hidden.
            Assert.False(hud.m_sniperReticle.gameObject.activeSelf);
        }

        [Fact]
        public void AKillShowsARowInTheKillFeedForTwoAndAHalfSeconds()
        {
            Enter(-1, -1, -1, 0);
            // The second client carries only the rifle at index 3, which is what Shoot fires.
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, 0 });
            int iSecond = battle.Mine.m_itemId;
            Item bot = Bot(NetGame.Instance.Avatar.Team);
            Shoot(battle, iSecond, bot);
            KillList list = UnityEngine.Object.FindObjectOfType<KillList>();
            Item second = NetGame.Instance.Items[EItemType.Player][iSecond];
            Assert.True(Play.Until(() => list.GetComponentsInChildren<KillListElement>().Length == 1, 2f));
            // The shooter's name comes first, then the rest of the line in red.
            Assert.Equal(second.Name + "<color=red> kills " + bot.Name + "</color>", list.GetComponentInChildren<KillListElement>().m_target.text);
            // The row is still there after 2.2 s and gone within the next 0.5 s, bracketing its
            // two-and-a-half-second life.
            Play.Until(() => false, 2.2f);
            Assert.Single(list.GetComponentsInChildren<KillListElement>());
            Assert.True(Play.Until(() => list.GetComponentsInChildren<KillListElement>().Length == 0, 0.5f));
            battle.Disconnect();
        }

        [Fact]
        public void TheDeadPlayerCountsDownToRespawnAndTheBattleMenuOpensOptionsSupportAndExit()
        {
            Enter(-1, -1, -1, 0);
            UI.Battle.BattleUi hud = UnityEngine.Object.FindObjectOfType<UI.Battle.BattleUi>();
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, 0 });
            int iSecond = battle.Mine.m_itemId;
            Shoot(battle, iSecond, NetGame.Instance.Avatar);
            Assert.True(Play.Until(() => hud.m_respTimeDlg.gameObject.activeSelf, 2f));
            // The countdown starts at 5, and the dialog must be gone within 6 s.
            Assert.Equal("5", hud.m_respTimeDlg.m_text.text);
            Assert.True(Play.Until(() => !hud.m_respTimeDlg.gameObject.activeSelf, 6f));
            battle.Disconnect();

            // Escape is held for one frame and then released, so one press reaches the HUD.
            Input.Set("Escape", 1f);
            Play.Frames(1);
            Input.Set("Escape", 0f);
            Play.Frames(1);
            Assert.True(hud.m_battleMenu.gameObject.activeSelf);
            Func<string, UnityEngine.UI.Button> button = name => hud.m_battleMenu.transform.Find(name).GetComponent<UnityEngine.UI.Button>();
            button("OptionsBtn").onClick.Invoke();
            Assert.NotNull(hud.m_battleMenu.m_owner.GetComponentInChildren<OptionsDlg>());
            // Console output is captured around the support button to read the line it writes. It
            // is restored before the assertion, so a failure leaves the console as it was.
            System.IO.TextWriter console = Console.Out;
            System.IO.StringWriter output = new System.IO.StringWriter();
            Console.SetOut(output);
            button("SupportBtn").onClick.Invoke();
            Console.SetOut(console);
            Assert.StartsWith("OpenURL: mailto:support@mail.example?subject=", output.ToString());
            button("OkBtn").onClick.Invoke();
            Assert.False(hud.m_battleMenu.gameObject.activeSelf);

            hud.OnShowBattleMenu();
            button("ExitBtn").onClick.Invoke();
            // Exit must both load the start level and drop the game connection.
            Assert.True(Play.Until(() => Application.loadedLevelName == "Start" && !NetGame.Instance.IsConnected, 5f));
        }

        [Fact]
        public void TheHudCountsThePlayersKillsAndFlashesAndMarksTheSideOfAHit()
        {
            Enter(-1, -1, -1, 0);
            UI.Battle.BattleUi hud = UnityEngine.Object.FindObjectOfType<UI.Battle.BattleUi>();
            Item bot = Bot();
            Fire(bot);
            // On failure the message shows the bot's remaining hp.
            Assert.True(Play.Until(() => hud.m_killsCount.text == "1", 10f), "hp " + bot.Property["hp"]);
            CombatTests.PressAttack(false);

            // The second player hits it: the blood flashes, and the marker turns toward the shooter's side, then both fade.
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, 0 });
            int iSecond = battle.Mine.m_itemId;
            // Before the hit, neither blood overlay is active.
            Assert.False(hud.m_blood.gameObject.activeSelf || hud.m_bloodTarget.gameObject.activeSelf);
            // The threshold is the avatar's current hp minus 1, so one hit is enough and the
            // avatar survives.
            Shoot(battle, iSecond, NetGame.Instance.Avatar, (int)NetGame.Instance.Avatar.Property["hp"] - 1);
            Assert.True(Play.Until(() => hud.m_blood.gameObject.activeSelf && hud.m_bloodTarget.gameObject.activeSelf, 2f));
            // A rotation other than identity shows the marker turned toward the shooter.
            Assert.NotEqual(Quaternion.identity, hud.m_bloodTarget.transform.rotation);
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<LocalPlayerHpBar>().m_progress.fillAmount < 1f, 1f));
            // Both overlays must hide again within 2 s.
            Assert.True(Play.Until(() => !hud.m_blood.gameObject.activeSelf && !hud.m_bloodTarget.gameObject.activeSelf, 2f));
            battle.Disconnect();
        }
    }
}
