using System;
using System.Linq;
using MMO.Client.Unity;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The battle level's own objects: props, the radar's tower and hiding bushes, the dark area, the interactors' views
    // on a hit, and the mech's view with its hat.
    public class LevelObjectsTests : ServerTest, IDisposable
    {
        /// <summary>
        /// The input, the hat and the running game are static or singleton state, so they are reset
        /// here before the base teardown, or they would reach the next test.
        /// </summary>
        void IDisposable.Dispose()
        {
            CombatTests.PressAttack(false);
            Input.Set("Vertical", 0f);
            Core.LocalStorage.Instance.m_hatId = -1;
            Core.Game.Instance.EndGame();
            Dispose();
        }

        // Matched from the hangar into a destroy-the-base battle, with that weapon in hand and that grenade.
        LevelObjects.Player Enter(int weaponInHand = 0, int grenade = 3)
        {
            // Only the auto slot and the grenade slot are overridden; the other slots stay as the
            // battle set them.
            LevelObjects.Player player = Play.Battle(m_server, "MapDestroyBase", slots =>
            {
                slots[(int)Core.Weapon.ESlotType.AUTO2] = weaponInHand;
                slots[(int)Core.Weapon.ESlotType.GRENADE] = grenade;
            });
            // Tests steer through the camera and fire the active weapon, so both must exist first.
            Assert.True(Play.Until(() => player.ActiveWeapon != null && LevelObjects.Player.ActiveCamera != null));
            return player;
        }

        static T Object<T>(string name) where T : Component
        {
            // true includes inactive objects, which the far crate is. Single throws if the name is
            // missing or appears twice.
            return Core.Game.Instance.Rules.GetComponentsInChildren<T>(true).Single(c => c.name == name);
        }

        // The player turns (the mouse) to the point, walking or not, until the condition holds.
        static bool TurnTo(Func<Vector3> to, Func<bool> until, float walk = 1f, float seconds = 20f)
        {
            Transform player = Core.Game.Instance.Rules.LocalPlayer.transform;
            Input.Set("Vertical", walk);
            bool done = Play.Until(() =>
            {
                Vector3 dir = to() - player.position;
                // Steering input is the signed yaw gap divided by 10 and clamped, so 10° or more
                // turns at full speed, and 5° turns at 0.5.
                Input.Set("Mouse X", Mathf.Clamp(Mathf.DeltaAngle(LevelObjects.Player.ActiveCamera.transform.eulerAngles.y, Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.z)).eulerAngles.y) / 10f, -1f, 1f));
                return until();
            }, seconds);
            // The walk and turn inputs are cleared whether the condition held or the time ran out.
            Input.Set("Vertical", 0f);
            Input.Set("Mouse X", 0f);
            return done;
        }

        // The props near the player are shown, the far one is not; the walking one wanders, and the one the player walks
        // into breaks into its effect.
        [Fact]
        public void PropsNearThePlayerShowTheCowWandersAndTheTrashBreaksWhenThePlayerWalksIntoIt()
        {
            Enter();
            LevelObjects.DestructibleEnv trash = Object<LevelObjects.DestructibleEnv>("Trash"), cow = Object<LevelObjects.DestructibleEnv>("Cow");
            Vector3 cowAt = cow.transform.position, trashAt = trash.transform.position;
            Assert.True(Play.Until(() => trash.gameObject.activeSelf && cow.gameObject.activeSelf));
            Assert.False(Object<LevelObjects.DestructibleEnv>("FarCrate").gameObject.activeSelf);
            Assert.True(Play.Until(() => cow.transform.position != cowAt, 3f));
            // A destroyed Unity object compares equal to null, so this waits for the trash to be
            // destroyed.
            Assert.True(TurnTo(() => trashAt, () => trash == null), "at " + Core.Game.Instance.Rules.LocalPlayer.transform.position);
            // The break effect comes from the pool and is placed at the trash's position.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Utils.ObjectInPool>(), e => e.name.StartsWith("ObjectInPool") && Vector3.Distance(e.transform.position, trashAt) < 0.01f);
            Assert.NotNull(Object<LevelObjects.DestructibleEnv>("WaterTower"));
        }

        // The radar tower shows for half a second every five, and the ground light darkens while the camera looks into the
        // dark area in the level's centre, and comes back as it looks away.
        [Fact]
        public void TheRadarTowerBlinksAndTheDarkAreaDarkensTheGroundLight()
        {
            RenderSettings.ambientGroundColor = Color.gray;
            Enter();
            MeshRenderer tower = Object<LevelObjects.EnamyRadarView>("RadarTower").GetComponent<MeshRenderer>();
            Assert.True(Object<LevelObjects.EnamyRadarHideZone>("Bushes").GetComponent<BoxCollider>().isTrigger);
            Assert.True(Play.Until(() => !tower.enabled, 2f));
            // Waiting up to 6 s covers one five-second blink cycle.
            Assert.True(Play.Until(() => tower.enabled, 6f));
            LevelObjects.LightingArea area = Object<LevelObjects.LightingArea>("DarkArea");
            // The player's position mirrored away from the area: a point directly opposite the
            // dark area.
            Vector3 away = 2f * Core.Game.Instance.Rules.LocalPlayer.transform.position - area.transform.position;
            // With a walk input of 0, the player only turns on the spot.
            Assert.True(TurnTo(() => away, () => RenderSettings.ambientGroundColor == Color.gray, 0f, 8f), "ground " + RenderSettings.ambientGroundColor);
            Assert.True(TurnTo(() => area.transform.position, () => RenderSettings.ambientGroundColor == area.m_color, 0f, 8f), "ground " + RenderSettings.ambientGroundColor);
        }

        // The frost grenade freezes the enemy bot (interactor 3) for 4 s, the flamethrower's hit sets it on fire (interactor 2)
        // for 3 s: each shows its view on the bot while it lasts.
        [Fact]
        public void AFrostGrenadeFreezesTheBotAndAFlameHitBurnsItEachViewGoingWhenItEnds()
        {
            LevelObjects.Player player = Enter(7, 12);
            Item bot = CombatTests.EnemyBot();
            Transform view = ((Core.ItemUserData)bot.UserData).m_unityObject;
            Func<int, LevelObjects.InteractorView> effect = id => view.GetComponentsInChildren<LevelObjects.InteractorView>().FirstOrDefault(i => i.InteractorId == id);
            // The player turns and walks towards the bot until within that many metres.
            Func<float, bool> near = metres => TurnTo(() => view.position, () => Vector3.Distance(player.transform.position, view.position) < metres);
            Assert.True(near(40f));
            player.SetActiveWeapon(player.Weapons[(int)Core.Weapon.ESlotType.GRENADE]);
            CombatTests.AimAt(bot);
            CombatTests.PressAttack(true);
            Assert.True(Play.Until(() => effect(3) != null, 6f));
            CombatTests.PressAttack(false);
            Assert.IsType<LevelObjects.InteractorModuleMoveSpeed>(effect(3));
            // The player closes in while the freeze lasts; the view must then go within 6 s.
            Assert.True(near(10f));
            Assert.True(Play.Until(() => effect(3) == null, 6f));
            player.SetActiveWeapon(player.Weapons[(int)Core.Weapon.ESlotType.AUTO2]);
            CombatTests.AimAt(bot);
            CombatTests.PressAttack(true);
            Assert.True(Play.Until(() => effect(2) != null, 5f));
            CombatTests.PressAttack(false);
            // The burn uses the base view type itself, unlike the freeze's move-speed module.
            Assert.Equal(typeof(LevelObjects.InteractorView), effect(2).GetType());
            Assert.True(Play.Until(() => effect(2) == null, 6f));
        }

        // The hat chosen in the hangar is on the mech's head in place of its own; the first-person view hides the body,
        // its armour and hats, and the leg landing raises dust at the leg while the body is seen.
        [Fact]
        public void TheMechWearsTheChosenHatHiddenWithTheBodyInFirstPersonAndItsLegsRaiseDust()
        {
            Core.LocalStorage.Instance.m_hatId = 4;
            LevelObjects.Player player = Enter();
            Func<LevelObjects.HatView> worn = () => player.View.GetWeaponSlot((int)Core.Weapon.ESlotType.ARMOR_HEAD).GetComponentInChildren<LevelObjects.HatView>();
            Assert.True(Play.Until(() => worn() != null));
            LevelObjects.TankView tank = player.View;
            LevelObjects.HatView hat = worn();
            Assert.StartsWith(LevelObjects.Factory.Instance.m_hats[4].name, hat.name);
            // The worn hat replaces default hat 0 only; default hat 1 stays shown.
            Assert.False(tank.m_defaultHats[0].gameObject.activeSelf);
            Assert.True(tank.m_defaultHats[1].gameObject.activeSelf);

            // Switching to first person returns true, and back returns false. In first person
            // every body part is moved to layer 9.
            Assert.True(player.OnChangeViewMode());
            Assert.All(tank.m_bodyView, b => Assert.Equal(9, b.gameObject.layer));
            Assert.False(hat.gameObject.activeSelf || tank.m_defaultHats[1].gameObject.activeSelf || tank.GetWeaponSlot((int)Core.Weapon.ESlotType.ARMOR_BODY).gameObject.activeSelf);
            Assert.False(player.OnChangeViewMode());
            Assert.True(hat.gameObject.activeSelf && tank.m_defaultHats[1].gameObject.activeSelf && !tank.m_defaultHats[0].gameObject.activeSelf);

            LevelObjects.Visual.RoboAnimationEffects legs = tank.GetComponentInChildren<LevelObjects.Visual.RoboAnimationEffects>();
            Play.Frames(1);
            legs.gameObject.SendMessage("Walk_OnLegLandingL");
            // The dust is a clone of the landing effect prefab at the exact position of the left
            // leg.
            Func<bool> dust = () => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name.StartsWith(legs.m_legLandingEffectPref.name + "(Clone)") && t.position == legs.m_Leg_L.position);
            Assert.True(dust());
            // The dust must go by itself within 2 s.
            Assert.True(Play.Until(() => !dust(), 2f));
        }
    }
}
