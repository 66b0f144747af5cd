// Plain stand-in of the battle server's combat (stubs/GameServer). A shot of a ray weapon hits the item that the shooter
// traced; a grenade or a rocket is a bullet item that the clients fly and that explodes where its caster's client (or,
// for a bot's, any client) reports it, hurting the living enemies and bases in its radius. Damage is the bullet's power
// (and its second effect's, for the effects that take hit points) times the shooter's damage multiplier; no friendly
// fire. At 0 hp an item dies: the killer is credited, everyone hears of the kill, and after a while it is dead until it
// spawns again. Weapons run out of bullets and reload from their store; they may be dropped and picked up, and a few
// lie in the level from the start. Bots fire where their clients' AiControll aims them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Common.Operations;
using MMO.DbProxy.StaticData;
using Cl2Sv_AiRequest = MMO.Common.Operations.Cl2Sv_AiRequest;
using ESlotType = Core.Weapon.ESlotType;

namespace GameServer
{
    public partial class Battle
    {
        public const float PICK_UP_RANGE = 5f;
        // How near its aim point a bot's ray finds its target.
        public const float BOT_HIT_RANGE = 2f;
        // The shortest time between two shots of a bot, which every client may drive.
        const double BOT_ATTACK_SECONDS = 0.4;
        public const int DYING_MS = 3000;
        // After dying, dead until it spawns again: 5 s in all, as the client's countdown shows.
        public const int RESPAWN_MS = 2000;

        readonly Dictionary<int, BattleItem> m_flying = new Dictionary<int, BattleItem>();
        readonly List<BattleItem> m_loot = new List<BattleItem>();
        readonly Dictionary<BattleItem, DateTime> m_botShots = new Dictionary<BattleItem, DateTime>();

        public IEnumerable<BattleItem> Loot { get { return m_loot; } }

        // The mech's slot of each slot number that a pick-up asks for (ActivePickUpViewSlot: MAIN 0 and 1, ADDITIONAL 2,
        // DAGGER 3, SECONDARY 4, GRENADE 5, HEAVY 6, MELEE 7).
        static readonly ESlotType[] PICK_UP_SLOTS = { ESlotType.AUTO1, ESlotType.AUTO2, ESlotType.PISTOL, ESlotType.MELEE, ESlotType.PISTOL, ESlotType.GRENADE, ESlotType.AUTO1, ESlotType.MELEE };

        // A weapon that reloads holds this many clips in store besides the one in it.
        const int STORE_CLIPS = 4;

        // The weapon goes into the slot with a full clip and its store.
        static void Arm(BattleItem item, int slot, int weaponId)
        {
            weapon record = weaponId < 0 ? null : StaticDb.Instance.weapon[weaponId];
            item.m_weapons[slot] = weaponId;
            item.m_bullets[slot] = record == null ? 0 : record.bullets_count.Value;
            item.m_storage[slot] = record == null || record.reload_time.Value <= 0 ? 0 : record.bullets_count.Value * STORE_CLIPS;
            item.m_reloading[slot] = false;
        }

        static bool IsBulletWeapon(int weaponId)
        {
            EWeaponType type = (EWeaponType)StaticDb.Instance.weapon[weaponId].weapon_type_id.Value;
            return type == EWeaponType.Granade || type == EWeaponType.ROCKET;
        }

        // The grenades and rockets lie in the level from the start.
        void AddLoot()
        {
            int i = 0;
            foreach (int weaponId in StaticDb.Instance.weapon.Keys.Where(IsBulletWeapon).OrderBy(id => id))
            {
                DropLoot(weaponId, new Vec3(6f * i++, 1f, 10f));
            }
        }

        void DropLoot(int weaponId, Vec3 position)
        {
            BattleItem loot = new BattleItem { m_id = ++m_lastId, m_type = EItemType.Weapon, m_dbId = weaponId, m_position = position };
            loot.m_properties[ItemPropertiesName.Name] = StaticDb.Instance.weapon[weaponId].name.Value;
            m_loot.Add(loot);
            SendAll(EGameEventCode.ItemCreated, loot.Snapshot(false));
        }

        void SendLoot(ServerPeer peer)
        {
            foreach (BattleItem loot in m_loot)
            {
                Send(peer, EGameEventCode.ItemCreated, loot.Snapshot(false));
            }
        }

        void Later(int ms, Action action)
        {
            Task.Delay(ms).ContinueWith(_ => { lock (Lock) { if (!Ended) action(); } });
        }

        BattleItem FindItem(int id)
        {
            return m_items.Concat(m_sceneObjects).FirstOrDefault(i => i.m_id == id);
        }

        // The slot of the weapon, where the client says or else where the item has it; -1 if it has not.
        static int SlotOf(BattleItem item, int weaponId, int slot)
        {
            return slot >= 0 && slot < item.m_weapons.Length && item.m_weapons[slot] == weaponId ? slot : Array.IndexOf(item.m_weapons, weaponId);
        }

        // ---- operations; each returns false for an error ----

        public bool WeaponAttack(ServerPeer peer, WeaponAttack.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null || avatar.m_id != request.m_itemId || avatar.m_state != EItemStates.Alive)
            {
                return false;
            }
            return Fire(avatar, SlotOf(avatar, request.m_weaponId, request.m_slot), request.m_position, request.m_direction, request.m_targetItemId, request.m_hitItemId, request.m_chunkId);
        }

        // A shot from a slot: a bullet item for grenades and rockets (along vDirection), else a hit on the traced item.
        bool Fire(BattleItem shooter, int slot, Vec3 from, Vec3 direction, int targetId, int hitId, int chunk)
        {
            if (slot < 0 || shooter.m_reloading[slot] || shooter.m_bullets[slot] == 0)
            {
                return false;
            }
            int weaponId = shooter.m_weapons[slot];
            weapon record = StaticDb.Instance.weapon[weaponId];
            EWeaponType type = (EWeaponType)record.weapon_type_id.Value;
            if (type != EWeaponType.MELEE && type != EWeaponType.WELD && --shooter.m_bullets[slot] == 0)
            {
                Reload(shooter, slot);
            }
            if (IsBulletWeapon(weaponId))
            {
                BattleItem bullet = new BattleItem
                {
                    m_id = ++m_lastId, m_type = EItemType.Bullet, m_position = from, m_rotation = (float)Math.Atan2(direction.x, direction.z),
                    m_dbId = record.bullet_id.Value, m_weaponDbId = weaponId, m_slotId = slot, m_casterId = shooter.m_id, m_targetId = targetId,
                };
                bullet.m_properties[ItemPropertiesName.Team] = shooter.Team;
                m_flying[bullet.m_id] = bullet;
                foreach (BattleItem player in m_items.Where(i => i.m_peer != null).ToList())
                {
                    Send(player.m_peer, EGameEventCode.ItemCreated, bullet.Snapshot(player == shooter));
                }
                Later((int)(StaticDb.Instance.bullet[bullet.m_dbId].life_time.Value * 1000) + 2000, () => RemoveBullet(bullet));
                return true;
            }
            BattleItem target = hitId >= 0 ? FindItem(hitId) : null;
            if (target != null)
            {
                Damage(target, record.bullet_id.Value, shooter, chunk);
            }
            return true;
        }

        // The clip fills from the store, when it has any, after the weapon's reload time.
        void Reload(BattleItem item, int slot)
        {
            int weaponId = item.m_weapons[slot];
            int bullets = Math.Min(StaticDb.Instance.weapon[weaponId].bullets_count.Value - item.m_bullets[slot], item.m_storage[slot]);
            if (item.m_reloading[slot] || bullets <= 0)
            {
                return;
            }
            item.m_reloading[slot] = true;
            SendWeaponState(item, slot, EWeaponState.RELOAD);
            Later((int)(StaticDb.Instance.weapon[weaponId].reload_time.Value * 1000), () =>
            {
                if (item.m_weapons[slot] == weaponId && item.m_reloading[slot])
                {
                    item.m_reloading[slot] = false;
                    item.m_bullets[slot] += bullets;
                    item.m_storage[slot] -= bullets;
                    SendWeaponState(item, slot, EWeaponState.READY);
                }
            });
        }

        void SendWeaponState(BattleItem item, int slot, EWeaponState state, ServerPeer except = null)
        {
            SendOthers(except, EGameEventCode.WeaponState, new Sv2Cl_WeaponState
            {
                m_itemId = item.m_id, m_slot = slot, m_state = state, m_currBullets = item.m_bullets[slot], m_storageBullets = item.m_storage[slot],
            });
        }

        // Firing starts or stops (the others see it), or the player reloads.
        public bool ChangeWeaponState(ServerPeer peer, ChangeWeaponState.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            int slot = avatar == null ? -1 : SlotOf(avatar, request.m_weaponId, -1);
            if (slot < 0)
            {
                return false;
            }
            if (request.m_state != EWeaponState.RELOAD)
            {
                SendWeaponState(avatar, slot, request.m_state, peer);
            }
            else
            {
                Reload(avatar, slot);
            }
            return true;
        }

        // The caster's client reports where its bullet exploded.
        public bool CreateExplosion(ServerPeer peer, CreateExplosion.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            BattleItem bullet;
            if (avatar == null || !m_flying.TryGetValue(request.m_bulletItemId, out bullet) || bullet.m_casterId != avatar.m_id)
            {
                return false;
            }
            Explode(bullet, request.m_position);
            return true;
        }

        // A bot attacks toward a point, or a client saw a bot's bullet explode.
        public bool AiRequest(ServerPeer peer, Cl2Sv_AiRequest.Request request)
        {
            if (AvatarOf(peer) == null)
            {
                return false;
            }
            if (request.m_reqType == Cl2Sv_AiRequest.EAiReqType.HIT)
            {
                BattleItem bullet;
                if (m_flying.TryGetValue(request.m_itemId, out bullet))
                {
                    Explode(bullet, request.m_to);
                }
                return true;
            }
            BattleItem bot = m_items.FirstOrDefault(i => i.m_id == request.m_itemId && i.m_peer == null);
            if (bot == null || bot.m_state != EItemStates.Alive || bot.m_activeWeaponId < 0 || request.m_from == null || request.m_to == null)
            {
                return false;
            }
            DateTime last;
            if (m_botShots.TryGetValue(bot, out last) && (DateTime.UtcNow - last).TotalSeconds < BOT_ATTACK_SECONDS)
            {
                return true;
            }
            m_botShots[bot] = DateTime.UtcNow;
            BattleItem target = m_items.Where(i => i.m_state == EItemStates.Alive && i.Team != bot.Team && Distance(i.m_position, request.m_to) <= BOT_HIT_RANGE)
                .OrderBy(i => Distance(i.m_position, request.m_to)).FirstOrDefault();
            Vec3 direction = new Vec3(request.m_to.x - request.m_from.x, request.m_to.y - request.m_from.y, request.m_to.z - request.m_from.z);
            return Fire(bot, Array.IndexOf(bot.m_weapons, bot.m_activeWeaponId), request.m_from, direction, target == null ? -1 : target.m_id, target == null ? -1 : target.m_id, 0);
        }

        void RemoveBullet(BattleItem bullet)
        {
            if (m_flying.Remove(bullet.m_id))
            {
                SendAll(EGameEventCode.ItemDestroyed, new Sv2Cl_ItemDestroyed { m_itemId = bullet.m_id });
            }
        }

        // The living enemies and enemy bases in the bullet's radius (at least a direct hit's) are hurt.
        void Explode(BattleItem bullet, Vec3 position)
        {
            RemoveBullet(bullet);
            BattleItem caster = FindItem(bullet.m_casterId);
            float radius = Math.Max(2f, StaticDb.Instance.bullet[bullet.m_dbId].explosion_radius.Value);
            foreach (BattleItem target in m_items.Concat(m_sceneObjects).Where(i => i.m_properties.ContainsKey("hp") && Distance(i.m_position, position) <= radius).ToList())
            {
                Damage(target, bullet.m_dbId, caster, 0);
            }
        }

        static float Distance(Vec3 a, Vec3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }

        // The bullet's damage to a living enemy (none to the caster's team); at 0 hp a player dies.
        void Damage(BattleItem target, int bulletId, BattleItem caster, int chunk)
        {
            if (target.m_state != EItemStates.Alive || !target.m_properties.ContainsKey("hp") || (caster != null && caster.Team == target.Team))
            {
                return;
            }
            StaticData.bullet record = StaticDb.Instance.bullet[bulletId];
            float power = StaticDb.Instance.interactor[record.interactor_id.Value].is_damage.Value != 0 ? record.power.Value : 0f;
            if (record.interactor2_id != null)
            {
                int instance = ++m_lastId;
                Sv2Cl_ItemInteractor effect = new Sv2Cl_ItemInteractor { m_itemId = target.m_id, m_interactorId = record.interactor2_id.Value, m_instanceId = instance };
                SendAll(EGameEventCode.ItemAddInteractor, effect);
                Later((int)(record.interactor2_time.Value * 1000), () => SendAll(EGameEventCode.ItemRemoveInteractor, effect));
                power += StaticDb.Instance.interactor[record.interactor2_id.Value].is_damage.Value != 0 ? record.power2.Value : 0f;
            }
            object mult;
            int damage = (int)Math.Round(power * (caster != null && caster.m_properties.TryGetValue("damage_mult", out mult) ? (int)mult / 100f : 1f));
            int hp = Math.Max(0, (int)target.m_properties["hp"] - damage);
            SetProperty(target, "hp", hp);
            Console.WriteLine("Battle (" + Level + "): " + (caster == null ? "?" : caster.m_properties[ItemPropertiesName.Name]) + " hits "
                + target.m_properties[ItemPropertiesName.Name] + ", hp " + hp);
            if (target.m_peer != null)
            {
                Send(target.m_peer, EGameEventCode.PlayerDamage, new Sv2Cl_PlayerDamage { m_casterId = caster == null ? -1 : caster.m_id, m_chunk = chunk });
            }
            if (hp > 0 || target.m_type != EItemType.Player)
            {
                return;
            }
            SetState(target, EItemStates.Disapearing);
            SetProperty(target, ItemPropertiesName.Deads, (int)target.m_properties[ItemPropertiesName.Deads] + 1);
            if (caster != null && caster.m_type == EItemType.Player)
            {
                SetProperty(caster, ItemPropertiesName.Kills, (int)caster.m_properties[ItemPropertiesName.Kills] + 1);
            }
            string killer = caster == null ? "" : (string)caster.m_properties[ItemPropertiesName.Name];
            Console.WriteLine("Battle (" + Level + "): " + killer + " kills " + target.m_properties[ItemPropertiesName.Name]);
            SendAll(EGameEventCode.Kill, new Sv2Cl_Kill { m_killer = killer, m_target = (string)target.m_properties[ItemPropertiesName.Name] });
            SendAlive();
            Later(DYING_MS, () =>
            {
                if (target.m_state != EItemStates.Disapearing)
                {
                    return;
                }
                SetState(target, EItemStates.Dead);
                Later(RESPAWN_MS, () => { if (m_items.Contains(target) && target.m_state == EItemStates.Dead) Spawn(target); });
            });
        }

        // A weapon in the world goes into the mech's slot that the pick-up asks for; the slot's weapon is dropped in its place.
        public bool PickUp(ServerPeer peer, TryPickUp.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            BattleItem loot = m_loot.FirstOrDefault(w => w.m_id == request.m_weaponItemId);
            if (avatar == null || avatar.m_state != EItemStates.Alive || loot == null || request.m_slot < 0 || request.m_slot >= PICK_UP_SLOTS.Length
                || Distance2D(avatar.m_position, loot.m_position) > PICK_UP_RANGE)
            {
                return false;
            }
            int slot = (int)PICK_UP_SLOTS[request.m_slot];
            int old = avatar.m_weapons[slot];
            m_loot.Remove(loot);
            SendAll(EGameEventCode.ItemDestroyed, new Sv2Cl_ItemDestroyed { m_itemId = loot.m_id });
            if (old >= 0)
            {
                DropLoot(old, loot.m_position);
            }
            Arm(avatar, slot, loot.m_dbId);
            if (avatar.m_activeWeaponId < 0 || avatar.m_activeWeaponId == old)
            {
                avatar.m_activeWeaponId = loot.m_dbId;
            }
            SendWeapons(avatar);
            return true;
        }

        public bool DropWeapon(ServerPeer peer, Cl2Sv_DropWeapon.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            int slot = avatar == null ? -1 : SlotOf(avatar, request.m_weaponId, request.m_slot);
            if (slot < 0 || avatar.m_state != EItemStates.Alive)
            {
                return false;
            }
            Arm(avatar, slot, -1);
            if (avatar.m_activeWeaponId == request.m_weaponId)
            {
                avatar.m_activeWeaponId = avatar.m_weapons.FirstOrDefault(id => id >= 0, -1);
            }
            DropLoot(request.m_weaponId, new Vec3(avatar.m_position.x + 2f, avatar.m_position.y, avatar.m_position.z));
            SendWeapons(avatar);
            return true;
        }

        void SendWeapons(BattleItem avatar)
        {
            SendAll(EGameEventCode.ItemWeapons, new Sv2Cl_ItemWeapons { m_itemId = avatar.m_id, m_weapons = avatar.WeaponSnapshots(), m_activeWeaponId = avatar.m_activeWeaponId });
        }
    }
}
