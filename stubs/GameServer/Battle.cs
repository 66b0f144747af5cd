// Plain stand-in of the battle server's world (stubs/GameServer): one Battle per game, made when its first player enters.
// Its items are the players' avatars and a few bots (items with the "ai" property, which each client's AiControll
// drives), each with an id, a type, a team, hp and properties, and the level's objects of the mode (BattleModes.cs). It applies the loadout operations, moves, looks and jumps,
// and relays them to the other players; a player's loadout is only what its account owns, with the account's upgrades of
// the vehicle. Combat is in BattleCombat.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Common.Operations;
using MMO.DbProxy.StaticData;
using StaticData.Upgrades;

namespace GameServer
{
    // An item of a battle: a player's avatar or a bot.
    public class BattleItem
    {
        public int m_id;
        public EItemType m_type = EItemType.Player;
        public EItemStates m_state = EItemStates.Alive;
        public Vec3 m_position = new Vec3();
        public float m_rotation;
        public Dictionary<string, object> m_properties = new Dictionary<string, object>();
        // The weapon static data id in each slot, -1 where empty; the one in hand, -1 for none.
        public int[] m_weapons = new int[0];
        public int m_activeWeaponId = -1;
        // Its player's connection, null for a bot.
        public ServerPeer m_peer;
        // The loadout chosen for the next spawn (TryChangeVehicle, EquipWeapon).
        public int m_nextVehicleId;
        public Vec4 m_nextPrimary;
        public Vec4 m_nextSecondary;
        public int[] m_nextWeapons = new int[0];
        // Bullets left in each slot's weapon and in its store; the slots reloading.
        public int[] m_bullets = new int[0];
        public int[] m_storage = new int[0];
        public bool[] m_reloading = new bool[0];
        // A bullet: its static data id, its weapon's, the slot it left from, its caster and target (-1 for none).
        // A weapon lying in the world: m_dbId is the weapon's static data id.
        public int m_dbId;
        public int m_weaponDbId;
        public int m_slotId = -1;
        public int m_casterId = -1;
        public int m_targetId = -1;

        public int Team { get { return (int)m_properties[ItemPropertiesName.Team]; } }

        public ItemReplicationSnapshot Snapshot(bool bMine)
        {
            return new ItemReplicationSnapshot
            {
                m_itemId = m_id, m_type = m_type, m_isMine = bMine, m_state = (byte)m_state, m_position = m_position, m_rotation = m_rotation,
                m_properties = PropertyValue.FromTable(m_properties), m_weapons = WeaponSnapshots(), m_activeWeaponId = m_activeWeaponId,
                m_dbId = m_dbId, m_weaponDbId = m_weaponDbId, m_slotId = m_slotId, m_casterId = m_casterId, m_targetId = m_targetId,
            };
        }

        public WeaponSnapshot[] WeaponSnapshots()
        {
            return m_weapons.Select((id, slot) => id < 0 ? null : new WeaponSnapshot
            {
                m_weaponId = id, m_state = m_reloading[slot] ? EWeaponState.RELOAD : EWeaponState.READY, m_currBullets = m_bullets[slot], m_storageBullets = m_storage[slot],
            }).ToArray();
        }
    }

    // The world of one game.
    public partial class Battle
    {
        public const int BOTS = 3;
        public const int SLOTS = 7;
        // The slot whose weapon is in hand at spawn, as the client's Player takes it; else the first weapon.
        const int DEFAULT_ACTIVE_SLOT = 3;

        readonly List<BattleItem> m_items = new List<BattleItem>();
        int m_lastId;

        public Battle(string level)
        {
            Level = level;
            int[] vehicles = StaticDb.Instance.vehicle.Values.Where(v => v.show_in_game.Value != 0).Select(v => v.id.Value).OrderBy(id => id).ToArray();
            for (int i = 0; i < BOTS; i++)
            {
                BattleItem bot = NewItem(null, "Bot " + (i + 1));
                bot.m_properties[ItemPropertiesName.Ai] = true;
                int[] weapons = Enumerable.Repeat(-1, SLOTS).ToArray();
                weapons[DEFAULT_ACTIVE_SLOT] = StaticDb.Instance.weapon.Keys.Min();
                SetLoadout(bot, vehicles[i % vehicles.Length], new Vec4(0.5f, 0.5f, 0.5f, 1f), new Vec4(0.2f, 0.2f, 0.2f, 1f), -1, -1, weapons);
                m_items.Add(bot);
            }
            AddSceneObjects();
            AddLoot();
        }

        public string Level { get; private set; }
        public IEnumerable<BattleItem> Items { get { return m_items; } }
        public bool HasPlayers { get { return m_items.Any(i => i.m_peer != null); } }

        public BattleItem AvatarOf(ServerPeer peer)
        {
            return m_items.FirstOrDefault(i => i.m_peer == peer);
        }

        // A known vehicle id, else the first vehicle.
        public static int ValidVehicle(int iVehicleId)
        {
            return StaticDb.Instance.vehicle.ContainsKey(iVehicleId) ? iVehicleId : StaticDb.Instance.vehicle.Keys.Min();
        }

        static int ValidWeapon(int iWeaponId)
        {
            return StaticDb.Instance.weapon.ContainsKey(iWeaponId) ? iWeaponId : -1;
        }

        BattleItem NewItem(ServerPeer peer, string name)
        {
            BattleItem item = new BattleItem { m_id = ++m_lastId, m_peer = peer };
            int team = 1 + m_items.Count % 2;
            item.m_properties[ItemPropertiesName.Name] = name;
            item.m_properties[ItemPropertiesName.Team] = team;
            item.m_properties[ItemPropertiesName.Kills] = 0;
            item.m_properties[ItemPropertiesName.Deads] = 0;
            PlaceAtSpawn(item);
            return item;
        }

        // Each team in a row on its own side of the level's centre, a few metres apart, facing the other.
        void PlaceAtSpawn(BattleItem item)
        {
            int place = m_items.Contains(item) ? m_items.IndexOf(item) : m_items.Count;
            item.m_position = new Vec3(place * 3f - 12f, 1f, item.Team == 1 ? -30f : 30f);
            item.m_rotation = item.Team == 1 ? 0f : (float)Math.PI;
        }

        // The id when the player's account owns it (a bot has everything), else the default.
        static int Owned(Account account, int id, Func<StaticData.item, int?> itemId, int iDefault)
        {
            return account == null || account.m_items.Any(i => itemId(i) == id) ? id : iDefault;
        }

        // The vehicle with the upgrades that the account has finished on it (a running one counts one level less), as the
        // arsenal shows them.
        static StaticData.vehicle Upgraded(Account account, int vehicleId)
        {
            StaticData.vehicle record = StaticDb.Instance.vehicle[vehicleId];
            StaticData.vehicle upgraded = StaticDb.InstantiateVehicleRecord;
            upgraded.damage.Value = record.damage.Value;
            upgraded.attackspeed.Value = record.attackspeed.Value;
            upgraded.hardness.Value = record.hardness.Value;
            upgraded.speed.Value = record.speed.Value;
            StaticData.item item = account == null ? null : account.m_items.FirstOrDefault(i => i.vehicle_id.Value == vehicleId);
            if (item != null)
            {
                Func<DbField<int>, int> done = level => Math.Abs(level.Value) + (level.Value < 0 ? -1 : 0);
                UpgradesInfo.ApplyUpgradeTower(upgraded, done(item.upgrade_tower));
                UpgradesInfo.ApplyUpgradeGun(upgraded, done(item.upgrade_gun));
                UpgradesInfo.ApplyUpgradeArmor(upgraded, done(item.upgrade_armor));
                UpgradesInfo.ApplyUpgradeTrack(upgraded, done(item.upgrade_track));
                UpgradesInfo.ApplyUpgradeEngine(upgraded, done(item.upgrade_engine));
            }
            return upgraded;
        }

        // Of the loadout, the player takes only what its account owns, else the default; its body has the account's
        // upgrades of the vehicle.
        static void SetLoadout(BattleItem item, int iVehicleId, Vec4 primary, Vec4 secondary, int iHatId, int iParachuteId, int[] weapons)
        {
            Account account = item.m_peer == null ? null : item.m_peer.UserData as Account;
            int vehicleId = ValidVehicle(Owned(account, iVehicleId, i => i.vehicle_id.Value, Core.LocalStorage.DEF_VEHICLE));
            StaticData.vehicle vehicle = Upgraded(account, vehicleId);
            int hp = vehicle.hardness.Value;
            item.m_properties["vehicleId"] = vehicleId;
            item.m_properties["c0"] = primary ?? new Vec4(1f, 1f, 1f, 1f);
            item.m_properties["c1"] = secondary ?? new Vec4(1f, 1f, 1f, 1f);
            item.m_properties["hatId"] = Owned(account, iHatId, i => i.custom_item_id.Value, -1);
            item.m_properties["parId"] = Owned(account, iParachuteId, i => i.custom_item_id.Value, -1);
            item.m_properties["hp"] = hp;
            item.m_properties["hp.max"] = hp;
            // Metres a second at full move, as the client reckons it from the vehicle's speed (1 to 8).
            item.m_properties["move_speed"] = (int)(1f + 7f * vehicle.speed.Value / 100f);
            // The damage of the player's shots in hundredths of the vehicle's own.
            item.m_properties["damage_mult"] = 100 * vehicle.damage.Value / StaticDb.Instance.vehicle[vehicleId].damage.Value;
            item.m_weapons = Enumerable.Range(0, SLOTS).Select(i => weapons != null && i < weapons.Length ? Owned(account, ValidWeapon(weapons[i]), w => w.weapon_id.Value, -1) : -1).ToArray();
            item.m_bullets = new int[SLOTS];
            item.m_storage = new int[SLOTS];
            item.m_reloading = new bool[SLOTS];
            for (int slot = 0; slot < SLOTS; slot++)
            {
                Arm(item, slot, item.m_weapons[slot]);
            }
            int active = item.m_weapons[DEFAULT_ACTIVE_SLOT] >= 0 ? item.m_weapons[DEFAULT_ACTIVE_SLOT] : item.m_weapons.FirstOrDefault(id => id >= 0, -1);
            item.m_activeWeaponId = active;
            item.m_nextVehicleId = vehicleId;
            item.m_nextPrimary = (Vec4)item.m_properties["c0"];
            item.m_nextSecondary = (Vec4)item.m_properties["c1"];
            item.m_nextWeapons = (int[])item.m_weapons.Clone();
        }

        static void Send(ServerPeer peer, EGameEventCode code, object payload)
        {
            peer.SendEvent(new EventData { Code = (byte)code, Parameters = OperationCodec.Write(payload) });
        }

        // To every player but the one given.
        void SendOthers(ServerPeer except, EGameEventCode code, object payload)
        {
            foreach (BattleItem player in m_items.Where(i => i.m_peer != null && i.m_peer != except).ToList())
            {
                Send(player.m_peer, code, payload);
            }
        }

        void SendAll(EGameEventCode code, object payload)
        {
            SendOthers(null, code, payload);
        }

        // ---- operations; each returns false for an error ----

        // The player's avatar, made from its loadout: to the newcomer with every other item, and to the others.
        public bool EnterToWorld(ServerPeer peer, string name, EnterToWorld.Request request)
        {
            Leave(peer);
            BattleItem avatar = NewItem(peer, name);
            SetLoadout(avatar, request.m_vehicleId, request.m_primaryColor, request.m_secondaryColor, request.m_hatId, request.m_parachuteId, request.m_weapons);
            m_items.Add(avatar);
            Console.WriteLine("Battle (" + Level + "): " + name + " enters as item " + avatar.m_id + ", team " + avatar.Team + ", vehicle " + avatar.m_properties["vehicleId"]);
            SendRulesProperties(peer);
            Send(peer, EGameEventCode.ItemCreated, avatar.Snapshot(true));
            foreach (BattleItem other in m_items.Where(i => i != avatar))
            {
                Send(peer, EGameEventCode.ItemCreated, other.Snapshot(false));
            }
            SendSceneObjects(peer);
            SendLoot(peer);
            SendOthers(peer, EGameEventCode.ItemCreated, avatar.Snapshot(false));
            OnEntered(avatar);
            return true;
        }

        // The player's item leaves the world.
        public void Leave(ServerPeer peer)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar != null)
            {
                m_items.Remove(avatar);
                SendOthers(peer, EGameEventCode.ItemDestroyed, new Sv2Cl_ItemDestroyed { m_itemId = avatar.m_id });
            }
        }

        public bool TryChangeVehicle(ServerPeer peer, ChangeVehicle.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null)
            {
                return false;
            }
            avatar.m_nextVehicleId = ValidVehicle(request.m_vehicleId);
            avatar.m_nextPrimary = ToVec4(request.m_primaryColor) ?? avatar.m_nextPrimary;
            avatar.m_nextSecondary = ToVec4(request.m_secondaryColor) ?? avatar.m_nextSecondary;
            return true;
        }

        public bool EquipWeapon(ServerPeer peer, EquipWeapon.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null || request.m_slot < 0 || request.m_slot >= SLOTS)
            {
                return false;
            }
            avatar.m_nextWeapons[request.m_slot] = ValidWeapon(request.m_weaponDbId);
            return true;
        }

        // Takes the chosen loadout and (re)spawns at the team's spawn point, full hp.
        public bool TrySpawn(ServerPeer peer)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null)
            {
                return false;
            }
            Spawn(avatar);
            return true;
        }

        void Spawn(BattleItem avatar)
        {
            SetLoadout(avatar, avatar.m_nextVehicleId, avatar.m_nextPrimary, avatar.m_nextSecondary, (int)avatar.m_properties["hatId"], (int)avatar.m_properties["parId"], avatar.m_nextWeapons);
            foreach (string name in new[] { "vehicleId", "c0", "c1", "hp.max", "hp", "move_speed", "damage_mult" })
            {
                SendAll(EGameEventCode.ItemPropertyChanged, new Sv2Cl_ItemProperty { m_itemId = avatar.m_id, m_property = PropertyValue.Create(name, avatar.m_properties[name]) });
            }
            SendWeapons(avatar);
            Land(avatar);
            if (avatar.m_state != EItemStates.Alive)
            {
                SetState(avatar, EItemStates.Alive);
            }
        }

        // The item is put at its spawn point, where every client sees it.
        void Land(BattleItem item)
        {
            PlaceAtSpawn(item);
            SendAll(EGameEventCode.ItemTeleported, new Sv2Cl_ItemTeleported { m_itemId = item.m_id, m_position = item.m_position, m_rotation = item.m_rotation });
        }

        // Only the player's own item moves, looks and jumps.
        public bool MoveItem(ServerPeer peer, MoveItem.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null || avatar.m_id != request.m_itemId || request.m_position == null)
            {
                return false;
            }
            avatar.m_position = request.m_position;
            avatar.m_rotation = request.m_rotate;
            SendOthers(peer, EGameEventCode.ItemMoved, new ItemMoved { m_itemId = avatar.m_id, m_position = avatar.m_position, m_requestVel = Flt.PackSByte(request.m_move), m_rotation = avatar.m_rotation });
            return true;
        }

        public bool LookToPoint(ServerPeer peer, LookToPoint.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null || avatar.m_id != request.m_itemId)
            {
                return false;
            }
            SendOthers(peer, EGameEventCode.ItemLookingTo, new Sv2Cl_ItemLookingTo { m_itemId = avatar.m_id, m_point = request.m_point });
            return true;
        }

        public bool Jump(ServerPeer peer, Jump.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null || avatar.m_id != request.m_itemId)
            {
                return false;
            }
            SendOthers(peer, EGameEventCode.ItemJump, new Sv2Cl_ItemJump { m_itemId = avatar.m_id });
            return true;
        }

        // The weapon in hand must be one of the avatar's.
        public bool ChangeActiveWeapon(ServerPeer peer, ChangeActiveWeapon.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null || !avatar.m_weapons.Contains(request.m_weaponId))
            {
                return false;
            }
            avatar.m_activeWeaponId = request.m_weaponId;
            SendOthers(peer, EGameEventCode.ItemActiveWeapon, new Sv2Cl_ItemActiveWeapon { m_itemId = avatar.m_id, m_weaponId = request.m_weaponId });
            return true;
        }

        static Vec4 ToVec4(float[] v)
        {
            return v != null && v.Length == 4 ? new Vec4(v[0], v[1], v[2], v[3]) : null;
        }
    }
}
