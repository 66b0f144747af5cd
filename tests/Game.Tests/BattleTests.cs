/*
 * Tests of a player's entry into a battle, its loadout and spawn, the bots, and how two players
 * see each other. BattleTests.Enter drives the client from the hangar into a map, writes the
 * vehicle and weapon slots to local storage, and only then calls OnLoadingWorldComplite to enter
 * the world, so the entry takes those values. BattleClient is a second connection to the battle
 * host: EnterSecond first matches the account "second" through the reception, then enters its
 * world and keeps the ItemCreated snapshot of its own avatar in Mine. The tests then compare what
 * each side sees of the other through item properties, moves and events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UnityEngine;
using Xunit;

namespace Tests
{
    // A second player's battle connection, as a small Photon client.
    class BattleClient : PhotonClient
    {
        public BattleClient(GameServer.Reception server)
            : base(server.BattleHost)
        {
        }

        public EOpRet Send(EGameOperationCode code, object request)
        {
            // The game operation code is sent as its byte, and the response's ReturnCode is read
            // back as an EOpRet, which the tests compare with EOpRet.Success or EOpRet.Error.
            return (EOpRet)Request((byte)code, request).ReturnCode;
        }

        public T Event<T>(EGameEventCode code, Func<T, bool> match)
        {
            // Narrows the base Event to the game's event codes; match picks which event of that
            // code is returned, for example the ItemCreated of a given item id.
            return Event((byte)code, match);
        }

        // The second player's avatar, once it has entered.
        public ItemReplicationSnapshot Mine { get; private set; }

        // The account "second", matched into the running game, enters its battle with that loadout (the weapon ids by
        // slot).
        public static BattleClient EnterSecond(GameServer.Reception server, int[] weapons = null)
        {
            OtherPlayer other = new OtherPlayer(server, "second");
            // The reception request comes first, so that the account is matched into the running
            // game with vehicle 1 before the battle connection enters.
            Assert.NotNull(other.Send<GameRequest.Response>(EOperationCode.GameRequest, new GameRequest.Request { m_iVehicleId = 1 }));
            BattleClient battle = new BattleClient(server);
            // The access token is the account's name; hat and parachute are -1, and weapons stays
            // null when the caller gives no loadout.
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.EnterToWorld, new EnterToWorld.Request
            {
                m_accessToken = "second", m_vehicleId = 1, m_hatId = -1, m_parachuteId = -1, m_weapons = weapons,
            }));
            // Among the ItemCreated events, only the one flagged m_isMine is this client's own
            // avatar; the others are items already in the world.
            battle.Mine = battle.Event<ItemReplicationSnapshot>(EGameEventCode.ItemCreated, s => s.m_isMine);
            return battle;
        }
    }

    public class BattleTests : ServerTest, IDisposable
    {
        void IDisposable.Dispose()
        {
            // The client's game ends before the shared server test state is disposed.
            Core.Game.Instance.EndGame();
            Dispose();
        }

        // Matched from the hangar into a battle; once its level is loaded, enters the world with that vehicle.
        static MyItem Enter(GameServer.Reception server, int iVehicleId, int[] arWeapons = null)
        {
            server.SetGameServers("EU");
            Play.Hangar(server);
            Play.Click("SelectCharacterScreen/m_startBtn");
            // Waits for the map level and the battle connection only; the avatar comes after the
            // entry below.
            Assert.True(Play.Until(() => Application.loadedLevelName.StartsWith("Map") && NetGame.Instance != null && NetGame.Instance.IsConnected));
            Core.LocalStorage.Instance.m_selectedMech = iVehicleId;
            // Seven slots; by default only slot 3 holds weapon 0, which the first test then finds
            // in hand.
            Core.LocalStorage.Instance.m_mechSlots = arWeapons ?? new[] { -1, -1, -1, 0, -1, -1, -1 };
            // Starts the entry by hand with the values just stored.
            Core.Game.Instance.OnLoadingWorldComplite();
            Assert.True(Play.Until(() => NetGame.Instance.Avatar != null));
            return NetGame.Instance.Avatar;
        }

        static int Int(Item item, string name)
        {
            // The property value is boxed; the cast assumes it holds an int.
            return (int)item.Property[name];
        }

        [Fact]
        public void AMatchedPlayerEntersTheWorldWithItsLoadoutsVehicle()
        {
            MyItem avatar = Enter(m_server, 1);
            Assert.True(avatar.IsMine);
            Assert.Equal(EItemStates.Alive, avatar.State);
            Assert.Equal(1, Int(avatar, "vehicleId"));
            // The avatar enters with full hp: its vehicle's hardness, which is also its maximum.
            Assert.Equal(StaticDb.Instance.vehicle[1].hardness.Value, Int(avatar, "hp"));
            Assert.Equal(Int(avatar, "hp"), Int(avatar, "hp.max"));
            Assert.InRange(avatar.Team, 1, 2);
            Assert.Equal(0, avatar.Weapons[3].Id);
            Assert.Equal(0, avatar.ActiveWeaponId);
            // The primary colour's red channel travels as the x of property c0.
            Assert.Equal(Core.LocalStorage.Instance.m_primaryColor.r, ((Vec4)avatar.Property["c0"]).x);
        }

        // Of the loadout the server takes only what the account owns, else the default: the vehicle not bought gives the
        // default one, the hat and the weapon not bought none. A respawn's body has the armour the account has upgraded.
        [Fact]
        public void TheBodyTakesOnlyWhatTheAccountOwnsWithItsUpgrades()
        {
            // The hat is set before Enter, because the entry reads local storage.
            Core.LocalStorage.Instance.m_hatId = 4;
            MyItem avatar = Enter(m_server, 2, new[] { -1, -1, -1, 5, -1, -1, -1 });
            // The expected body is the default vehicle with that vehicle's hardness as its hp.
            int vehicle = Core.LocalStorage.DEF_VEHICLE, hp = StaticDb.Instance.vehicle[vehicle].hardness.Value;
            Assert.Equal(vehicle, Int(avatar, "vehicleId"));
            Assert.Equal(-1, Int(avatar, "hatId"));
            Assert.Null(avatar.Weapons[3]);
            Assert.Equal(hp, Int(avatar, "hp.max"));
            MMO.Client.Unity.Reseption.Rc rc = Reseption.RcClient.Instance.Rc;
            // The armour upgrade is started and then ended, each time waiting for ActiveUpgrade to
            // appear and to clear, so the account holds armour level 1 before the respawn.
            Cl2Rc_TryStartUpgrade.SendRequest(rc, EUpgradeType.Armor, vehicle, false, null);
            Assert.True(Play.Until(() => rc.ActiveUpgrade != null));
            Cl2Rc_TryEndUpgrade.SendRequest(rc, EUpgradeType.Armor, rc.ActiveUpgrade.ItemId, true, null);
            Assert.True(Play.Until(() => rc.ActiveUpgrade == null));
            // The respawn rebuilds the same avatar item, so its hp properties change in place:
            // hardness h becomes h + 150 for both hp and hp.max.
            Cl2Sv_TrySpawn.SendRequest(NetGame.Instance, null);
            // Armour level 1: +150.
            Assert.True(Play.Until(() => Int(avatar, "hp.max") == hp + 150 && Int(avatar, "hp") == hp + 150));
        }

        [Fact]
        public void BotsAppearAsAiPlayersWithHp()
        {
            Enter(m_server, 1);
            // Bots are player items flagged IsAiUser.
            Item[] bots = NetGame.Instance.Items[EItemType.Player].Values.Where(i => i.IsAiUser).ToArray();
            Assert.Equal(GameServer.Battle.BOTS, bots.Length);
            Assert.All(bots, b => Assert.IsType<ForeignItem>(b));
            // Each bot starts at full hp: the hardness of its own vehicle.
            Assert.All(bots, b => Assert.True(Int(b, "hp") > 0 && Int(b, "hp") == StaticDb.Instance.vehicle[Int(b, "vehicleId")].hardness.Value));
            Assert.False(NetGame.Instance.Avatar.IsAiUser);
        }

        [Fact]
        public void SpawnTakesTheChosenVehicleAndWeapons()
        {
            MyItem avatar = Enter(m_server, 1);
            bool bought = false;
            // Vehicle 0 is bought first, since the spawn takes only vehicles the account owns.
            Reseption.RcClient.Instance.Rc.TryBuyVehicle(0, null, null, null, (h, r) => bought = ((TryBuyVehicle.Handler)h).Response.m_bSuccess);
            Assert.True(Play.Until(() => bought));
            // The vehicle change and the weapon 1 in slot 3 take effect at the spawn that follows.
            Cl2Sv_TryChangeVehicle.SendRequest(NetGame.Instance, 0, Color.red, Color.blue);
            Cl2Sv_EquipWeapon.SendRequest(NetGame.Instance, 1, 3);
            EOpRet? ret = null;
            // The nullable return code tells an unanswered request apart from any answer.
            Cl2Sv_TrySpawn.SendRequest(NetGame.Instance, (h, r) => ret = r);
            Assert.True(Play.Until(() => ret != null));
            Assert.Equal(EOpRet.Success, ret);
            Assert.Equal(0, Int(avatar, "vehicleId"));
            Assert.Equal(StaticDb.Instance.vehicle[0].hardness.Value, Int(avatar, "hp.max"));
            // Red as the primary colour gives c0.x equal to 1.
            Assert.Equal(1f, ((Vec4)avatar.Property["c0"]).x);
            Assert.Equal(1, avatar.Weapons[3].Id);
        }

        // The battle HUD's loadout panel opens on its button with a weapon in each slot; its spawn button spawns with them
        // through the server and hides it.
        [Fact]
        public void TheBattlesLoadoutPanelSpawnsWithItsWeaponsAndHides()
        {
            // The slots callback empties AUTO1, so the avatar spawns without a weapon there.
            Play.Battle(m_server, "MapDestroyBase", slots => slots[(int)Core.Weapon.ESlotType.AUTO1] = -1);
            Assert.Null(NetGame.Instance.Avatar.Weapons[(int)Core.Weapon.ESlotType.AUTO1]);
            Play.Click("DestroyBase/BattleUi/m_inGameGui/LoadoutBtn");
            UI.MechSetup.SetupWeapons loadout = UnityEngine.Object.FindObjectOfType<UI.MechSetup.SetupWeapons>();
            Play.Click("DestroyBase/BattleUi/Loadout/m_buttonsPanel/SpawnBtn");
            Assert.True(Play.Until(() => !loadout.gameObject.activeSelf));
            // The spawn used the slots as the panel left them in local storage, so AUTO1 now holds
            // that weapon.
            Assert.Equal(Core.LocalStorage.Instance.m_mechSlots[(int)Core.Weapon.ESlotType.AUTO1], NetGame.Instance.Avatar.Weapons[(int)Core.Weapon.ESlotType.AUTO1].Id);
        }

        // The second player, come without weapons, walks to the grenade lying at (0, 1, 10) and picks it up: its view holds
        // it in hand. When its walk's moves stop coming, the view stops a second later where the server last put it.
        [Fact]
        public void AnotherPlayersViewHoldsThePickedUpWeaponAndStopsWhenItsMovesStop()
        {
            Play.Battle(m_server, "MapDestroyBase");
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, -1, -1, -1, -1 });
            Item second = null;
            // Waits until this client has the second player's item and its view object.
            Assert.True(battle.Until(() => NetGame.Instance.TryGetItem(EItemType.Player, battle.Mine.m_itemId, out second) && second.UserData != null));
            LevelObjects.ForeignPlayer view = ((Core.ItemUserData)second.UserData).m_unityObject.GetComponent<LevelObjects.ForeignPlayer>();
            // The grenade is found by its exact position; Single fails if no weapon, or more than
            // one, lies there.
            Item grenade = NetGame.Instance.Items[EItemType.Weapon].Values.Single(w => w.Position == new Vector3(0f, 1f, 10f));
            Vec3 at = new Vec3(0f, 1f, 10f);
            // The move to the grenade's spot comes before the pick-up.
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = second.Id, m_position = at }));
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.PickUp, new TryPickUp.Request { m_itemId = second.Id, m_weaponItemId = grenade.Id, m_slot = 5 }));
            Assert.True(battle.Until(() => view.WeaponControllers[(int)Core.Weapon.ESlotType.GRENADE] != null));
            Assert.Same(view.WeaponControllers[(int)Core.Weapon.ESlotType.GRENADE], view.ActiveWeapon);

            Vector3 from = view.transform.position;
            // A move with m_move 1 starts a walk, but the server position stays at (0, 1, 10) and
            // no further moves follow.
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = second.Id, m_move = 1f, m_position = at }));
            // The view runs ahead of the server by more than a metre within two seconds.
            Assert.True(Play.Until(() => Vector3.Distance(view.transform.position, from) > 1f, 2f));
            // A condition that is never true makes this a plain two-second wait.
            Play.Until(() => false, 2f);
            // After the wait the view is back within half a metre of where it started, where the
            // server last put it.
            Assert.True(Vector3.Distance(view.transform.position, from) < 0.5f, "at " + view.transform.position);
            battle.Disconnect();
        }

        [Fact]
        public void ASecondPlayerSeesTheFirstAndItsMoveAndTheFirstSeesTheSecond()
        {
            MyItem avatar = Enter(m_server, 1);
            BattleClient battle = BattleClient.EnterSecond(m_server, new[] { -1, -1, -1, 0, -1, -1, -1 });
            ItemReplicationSnapshot mine = battle.Mine;
            // The first player's avatar as the second client sees it: created, and not its own.
            ItemReplicationSnapshot first = battle.Event<ItemReplicationSnapshot>(EGameEventCode.ItemCreated, s => s.m_itemId == avatar.Id);
            Assert.False(first.m_isMine);
            // ToTable turns the snapshot's property list into a lookup by name.
            Assert.Equal(1, PropertyValue.ToTable(first.m_properties)["vehicleId"]);

            // The first player moves through its own client; the second sees it.
            avatar.RequestMove(1f, 0.5f, new Vector3(3f, 1f, 7f));
            // Filtering on z 7 skips any earlier move events of the avatar.
            ItemMoved moved = battle.Event<ItemMoved>(EGameEventCode.ItemMoved, m => m.m_itemId == avatar.Id && m.m_position.z == 7f);
            Assert.Equal(7f, moved.m_position.z);
            Assert.Equal(0.5f, moved.m_rotation);
            // The requested velocity is packed into a signed byte; unpacked, it matches 1 to two
            // decimal places.
            Assert.Equal(1f, Flt.UnPackSByte(moved.m_requestVel), 2);

            // The first sees the second, its move, and its leaving.
            Item second = null;
            Assert.True(battle.Until(() => NetGame.Instance.TryGetItem(EItemType.Player, mine.m_itemId, out second)));
            Assert.IsType<ForeignItem>(second);
            Assert.False(second.IsAiUser);
            Assert.Equal(1, Int(second, "vehicleId"));
            Assert.Equal(EOpRet.Success, battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = mine.m_itemId, m_move = 1f, m_position = new Vec3(-5f, 1f, 2f) }));
            // The first client's copy of the second player takes the position the server accepted.
            Assert.True(battle.Until(() => second.Position == new Vector3(-5f, 1f, 2f)));
            // Nobody moves another player's item.
            Assert.Equal(EOpRet.Error, battle.Send(EGameOperationCode.MoveItem, new MoveItem.Request { m_itemId = avatar.Id, m_move = 1f, m_position = new Vec3(0f, 0f, 0f) }));
            battle.Disconnect();
            // On disconnect the second player's item is removed from the first client's world.
            Assert.True(Play.Until(() => !NetGame.Instance.TryGetItem(EItemType.Player, mine.m_itemId, out second)));
        }
    }
}
