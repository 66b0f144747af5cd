using System;
using System.Linq;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Common;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Fighting in a battle: the player's shots, the bots' attacks, reloads, and weapons dropped and picked up.
    public class CombatTests : ServerTest, IDisposable
    {
        void IDisposable.Dispose()
        {
            // The attack is released and auto-attack turned off: PlayerPrefs keep their values
            // after the test, so the next test would still have them.
            CombatTests.PressAttack(false);
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_AutoAttack, 0);
            Core.GameSettings.ApplyAutoAttack();
            Core.Game.Instance.EndGame();
            Dispose();
        }

        // Matched from the hangar into a destroy-the-base battle (no drop), with the player's view and weapon there.
        LevelObjects.Player Enter(int weaponInHand = 0)
        {
            // The weapon (the rifle) in the slot that is in hand at spawn, and a grenade.
            LevelObjects.Player player = Play.Battle(m_server, "MapDestroyBase", slots =>
            {
                // The weapon set up in the AUTO2 slot is the one in hand at spawn; 0 is the rifle,
                // 5 the sniper rifle.
                slots[(int)Core.Weapon.ESlotType.AUTO2] = weaponInHand;
                slots[(int)Core.Weapon.ESlotType.GRENADE] = 3;
            });
            // Aiming needs the weapon and the camera, and both come some time after spawning.
            Assert.True(Play.Until(() => player.ActiveWeapon != null && LevelObjects.Player.ActiveCamera != null));
            return player;
        }

        // The player's finger on the HUD's attack stick, inside its dead zone: it fires without turning.
        internal static void PressAttack(bool down)
        {
            // The mouse button stays up, so only the pointer on the stick fires.
            Input.Set("Mouse0", 0f);
            // A frame after each change, so the input is seen before the next change.
            Play.Frames(1);
            Play.Pointer(new Vector3(1080f, 200f, 0f), down);
            Play.Frames(1);
        }

        // An enemy bot, once the world's items are all there.
        internal static Item EnemyBot()
        {
            // An AI player of the other team that already has its view.
            Func<Item> find = () => NetGame.Instance.Items[EItemType.Player].Values.FirstOrDefault(i => i.IsAiUser && i.Team != NetGame.Instance.Avatar.Team && i.UserData != null);
            Assert.True(Play.Until(() => find() != null));
            return find();
        }

        static Transform View(Item item)
        {
            return ((Core.ItemUserData)item.UserData).m_unityObject;
        }

        // The player turns the camera (the mouse) until its aim is on the item's body.
        internal static void AimAt(Item item)
        {
            Collider body = View(item).GetComponent<Collider>();
            Func<bool> onTarget = () =>
            {
                Transform camera = LevelObjects.Player.ActiveCamera.transform;
                RaycastHit hit;
                // The ray from the camera, 200 long, with the weapon's own layer mask, must hit
                // the body's collider.
                return Physics.Raycast(new Ray(camera.position, camera.forward), out hit, 200f, Core.Game.Instance.Rules.LocalPlayer.m_weaponsRayMode.value) && hit.collider == body;
            };
            // At most 300 frames of turning before the check fails.
            for (int i = 0; i < 300 && !onTarget(); i++)
            {
                Transform camera = LevelObjects.Player.ActiveCamera.transform;
                Vector3 to = Quaternion.LookRotation(View(item).position - camera.position).eulerAngles;
                // The yaw gap over 10, held to ±1: 30 degrees off gives full speed, 5 degrees
                // gives 0.5.
                Input.Set("Mouse X", Mathf.Clamp(Mathf.DeltaAngle(camera.eulerAngles.y, to.y) / 10f, -1f, 1f));
                // Negated, since a positive Euler x looks down.
                Input.Set("Mouse Y", Mathf.Clamp(-Mathf.DeltaAngle(camera.eulerAngles.x, to.x) / 10f, -1f, 1f));
                Play.Frames(1);
            }
            // The mouse stops so the camera holds its aim.
            Input.Set("Mouse X", 0f);
            Input.Set("Mouse Y", 0f);
            Assert.True(onTarget());
        }

        // The player aims at the item and walks up to it.
        static void WalkUpTo(Item item, float distance)
        {
            Transform player = Core.Game.Instance.Rules.LocalPlayer.transform;
            AimAt(item);
            Input.Set("Vertical", 1f);
            // Fifteen seconds to get near; a miss is reported only after the key is let go.
            bool near = Play.Until(() => Vector3.Distance(player.position, View(item).position) < distance, 15f);
            Input.Set("Vertical", 0f);
            Assert.True(near, "at " + player.position);
        }

        [Fact]
        public void TheHostAimsAtABotAndFiresTheBotsHpDropsAndItDies()
        {
            LevelObjects.Player player = Enter();
            Item bot = EnemyBot();
            int hp = (int)bot.Property["hp"];
            AimAt(bot);
            CombatTests.PressAttack(true);
            // Five seconds for the first hit, ten for the death; a dead bot shows hp 0.
            Assert.True(Play.Until(() => (int)bot.Property["hp"] < hp, 5f));
            Assert.True(Play.Until(() => bot.State != EItemStates.Alive, 10f), "hp " + bot.Property["hp"]);
            Assert.Equal(0, (int)bot.Property["hp"]);
        }
   
        // Walking up to the enemy bots, a wall (layer MapCell) across the field between them and the player holds their
        // fire; the same wall behind them does not.
        [Fact]
        public void BotsFireAtThePlayerOnlyWithNoWallBetween()
        {
            LevelObjects.Player player = Enter();
            Item bot = EnemyBot();
            BoxCollider wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.gameObject.layer = LayerMask.NameToLayer("MapCell");
            // A wall 100 wide, 20 high and 1 thick, 8 m in front of the bot along +z.
            wall.size = new Vector3(100f, 20f, 1f);
            wall.transform.position = View(bot).position + new Vector3(0f, 0f, 8f);
            Input.Set("Vertical", 1f);
            // Near enough for the bots to fire, had the wall not been there.
            Assert.True(Play.Until(() => Vector3.Distance(player.transform.position, View(bot).position) < 28f, 15f));
            Input.Set("Vertical", 0f);
            int hp = (int)player.Item.Property["hp"];
            // A plain 3-second wait: the hp must stay the same through it.
            Play.Until(() => (int)player.Item.Property["hp"] < hp, 3f);
            Assert.Equal(hp, (int)player.Item.Property["hp"]);
            // The same wall 8 m behind the bot no longer stops the fire.
            wall.transform.position = View(bot).position - new Vector3(0f, 0f, 8f);
            Assert.True(Play.Until(() => (int)player.Item.Property["hp"] < hp, 3f));
        }

        // The grenade leaves the hand before its half-second delay ends: it throws nothing then or later.
        [Fact]
        public void AGrenadePutAwayBeforeItsDelayThrowsNothing()
        {
            LevelObjects.Player player = Enter();
            Core.Weapon.WeaponController grenade = player.Weapons[(int)Core.Weapon.ESlotType.GRENADE];
            int count = grenade.BaseWeapon.CurrBulletsCount;
            player.SetActiveWeapon(grenade);
            CombatTests.PressAttack(true);
            // The throw has begun, but its delay has not run out yet.
            Assert.True(grenade.IsInFire);
            // Switching weapons takes the grenade out of the hand before the throw.
            player.SetActiveWeapon(player.Weapons[(int)Core.Weapon.ESlotType.AUTO2]);
            CombatTests.PressAttack(false);
            // Two seconds, well past the delay: the grenade count must not drop.
            Play.Until(() => grenade.BaseWeapon.CurrBulletsCount < count, 2f);
            Assert.Equal(count, grenade.BaseWeapon.CurrBulletsCount);
            Assert.False(grenade.IsInFire);
        }

        // A second player enters at (0, 1, -30), behind the weapon lying at (0, 1, 10): the player's shots pass the
        // weapon's pick-up zone and hurt it.
        [Fact]
        public void ShotsPassALyingWeaponsPickUpZoneAndHitAnotherPlayerBehindIt()
        {
            Enter();
            // The second player enters with weapon 0 in slot 3 and nothing else.
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, 0 });
            Item second = null;
            Assert.True(battle.Until(() => NetGame.Instance.TryGetItem(EItemType.Player, battle.Mine.m_itemId, out second) && second.UserData != null));
            int hp = (int)second.Property["hp"];
            AimAt(second);
            CombatTests.PressAttack(true);
            // battle.Until, so the second client keeps receiving while the first client waits.
            Assert.True(battle.Until(() => (int)second.Property["hp"] < hp));
            battle.Disconnect();
        }

        // Walking up to an enemy bot, the bots' clients aim them at the player, and the server fires for them until the
        // player dies; it comes back at its spawn point a few seconds later, with the shield of a respawn.
        [Fact]
        public void ABotsAttacksKillThePlayerWhoRespawnsWithTheShield()
        {
            LevelObjects.Player player = Enter();
            Item bot = EnemyBot();
            int hp = (int)player.Item.Property["hp"];
            bool died = false;
            Core.Game.Instance.OnLocalPlayerDeath += () => died = true;
            // 28 m brings the player within the bots' firing distance.
            WalkUpTo(bot, 28f);
            Assert.True(Play.Until(() => (int)player.Item.Property["hp"] < hp, 5f));
            Assert.True(Play.Until(() => died, 15f), "hp " + player.Item.Property["hp"]);
            Assert.Equal(0, (int)player.Item.Property["hp"]);
            Assert.True(Play.Until(() => player.State == EItemStates.Dead, 5f));
            // While dead, the player's view is hidden.
            Assert.False(player.View.gameObject.activeSelf);
            // The respawn comes within 8 seconds, with full hp.
            Assert.True(Play.Until(() => player.State == EItemStates.Visible, 8f));
            Assert.Equal(hp, (int)player.Item.Property["hp"]);
            Assert.True(player.View.gameObject.activeSelf);
            // More than 50 m from the bot, so the player is back at its spawn point and not where
            // it died.
            Assert.True(Vector3.Distance(player.transform.position, View(bot).position) > 50f, "at " + player.transform.position);
            // StartsWith, because Unity names an instantiated copy after its prefab with "(Clone)"
            // added.
            Assert.Contains(player.GetComponentsInChildren<Transform>(), t => t.name.StartsWith(LevelObjects.Factory.Instance.m_respShieldEffect.name));
        }

        // A grenade flies as a bullet item its whole range (40 m), and its explosion hurts the bot beside which it falls;
        // its trail's particles turn clear.
        [Fact]
        public void AThrownGrenadeExplodesAndHurtsTheBotInItsRadius()
        {
            LevelObjects.Player player = Enter();
            Item bot = EnemyBot();
            int hp = (int)bot.Property["hp"];
            // Within 40 m, the grenade's range, so it falls beside the bot.
            WalkUpTo(bot, 40f);
            player.SetActiveWeapon(player.Weapons[(int)Core.Weapon.ESlotType.GRENADE]);
            AimAt(bot);
            CombatTests.PressAttack(true);
            LevelObjects.Bullet grenade = null;
            Assert.True(Play.Until(() => (grenade = UnityEngine.Object.FindObjectOfType<LevelObjects.Bullet>()) != null, 3f));
            // Three particles, so the trail has something to check after the explosion.
            grenade.m_trailEffect.Emit(3);
            CombatTests.PressAttack(false);
            Assert.True(Play.Until(() => (int)bot.Property["hp"] < hp, 5f), "bullets " + NetGame.Instance.Items[EItemType.Bullet].Count);
            ParticleSystem.Particle[] trail = new ParticleSystem.Particle[3];
            // All three particles are still there, now clear.
            Assert.Equal(3, grenade.m_trailEffect.GetParticles(trail));
            Assert.All(trail, p => Assert.Equal(0f, p.color.a));
        }
   
        // With auto-attack on, the sniper rifle's targeting charges while an enemy is on its ray, and fires by itself
        // after two seconds.
        [Fact]
        public void TheSnipersTargetingChargesOnAnEnemyAndFiresByItself()
        {
            // Weapon 5, the sniper rifle, in hand.
            LevelObjects.Player player = Enter(5);
            // Turns auto-attack on; the teardown turns it off again.
            Core.Game.Instance.Rules.m_canvas.OnPressAutoAttack();
            Assert.True(Core.GameSettings.AutoAttackEnable);
            Item bot = EnemyBot();
            int hp = (int)bot.Property["hp"];
            Core.Weapon.TargeringModule targeting = player.ActiveWeapon.TargeringModule;
            Assert.IsType<Core.Weapon.SniperTargeting>(targeting);
            AimAt(bot);
            // More than half charged and no shot yet: the bot's hp is still the same.
            Assert.True(Play.Until(() => targeting.GetProgress() > 0.5f, 3f));
            Assert.Equal(hp, (int)bot.Property["hp"]);
            Assert.True(Play.Until(() => (int)bot.Property["hp"] < hp, 3f));
        }
    }
}
