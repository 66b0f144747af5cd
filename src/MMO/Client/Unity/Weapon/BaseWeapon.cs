using System;
using UnityEngine;
using MMO.Common.NetData;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity.Weapon
{
    // A weapon of a player: its state and ammunition as the server sends them, and the attacks it may make. The
    // server's record of the weapon (static data) gives its bullet, cooldown and reload time.
    public class BaseWeapon
    {
        NetGame m_netGame;
        /// <summary>
        /// MinValue lets the first attack through at once: Time.time minus it is far above any
        /// cooldown.
        /// </summary>
        float m_lastAttackTime = float.MinValue;
        float m_reloadStartTime;
        float m_reloadTime;

        public BaseWeapon(NetGame netGame, Item owner, WeaponSnapshot snapshot)
        {
            m_netGame = netGame;
            Owner = owner;
            Id = snapshot.m_weaponId;
            var record = StaticDb.Instance.weapon[Id];
            BulletId = record.bullet_id.Value;
            Cooldown = record.cooldown.Value;
            m_reloadTime = record.reload_time.Value;
            var bullet = StaticDb.Instance.bullet[BulletId];
            BulletLifeTime = bullet.life_time.Value;
            BulletSpeed = bullet.speed.Value;
            // This runs before anyone can set onChangeState, so a first state that differs from
            // the default raises no callback. A snapshot in RELOAD starts its reload timing now.
            ApplyState(snapshot.m_state, snapshot.m_currBullets, snapshot.m_storageBullets);
        }

        // The weapon's static data id.
        public int Id { get; private set; }
        public int BulletId { get; private set; }
        public Item Owner { get; private set; }
        public EWeaponState State { get; private set; }
        // Bullets in the weapon and in store; negative for no limit.
        public int CurrBulletsCount { get; private set; }
        public int StorageBulletsCount { get; private set; }
        // Seconds between two attacks.
        public float Cooldown { get; private set; }
        public float? BulletLifeTime { get; private set; }
        public float? BulletSpeed { get; private set; }

        // 0 right after an attack, 1 once the weapon may attack again.
        public float CooldownProgress
        {
            // A cooldown of 0 or less reads as ready and avoids dividing by zero. For example, 0.2
            // s after an attack with a 0.5 s cooldown gives 0.4.
            get { return Cooldown > 0 ? Mathf.Clamp01((Time.time - m_lastAttackTime) / Cooldown) : 1f; }
        }

        // 0 when the reload starts, 1 when it is done.
        public float ReloadProgress
        {
            get
            {
                if (State != EWeaponState.RELOAD)
                {
                    return 1f;
                }
                // This stays at 1 after m_reloadTime until ApplyState brings a state other than
                // RELOAD.
                return m_reloadTime > 0 ? Mathf.Clamp01((Time.time - m_reloadStartTime) / m_reloadTime) : 1f;
            }
        }

        // Called with the old state after each change.
        public Action<EWeaponState> onChangeState;

        public bool IsCanAttack()
        {
            // The test is != 0 rather than > 0, so a negative count (no limit) never blocks an
            // attack.
            return State != EWeaponState.RELOAD && CurrBulletsCount != 0 && Time.time - m_lastAttackTime >= Cooldown;
        }

        // An attack from vPos along vDirOrEnd (a ray weapon gives its end point). With bSend the owner sends it to the
        // server; without, a copy of another player's weapon only keeps its pace.
        public bool TryAttack(Vector3 vPos, Vector3 vDirOrEnd, int iSlot, bool bSend)
        {
            return Attack(vPos, vDirOrEnd, iSlot, bSend, -1, -1, 0);
        }

        public bool TryAttack(Vector3 vPos, Vector3 vDirOrEnd, int iSlot, bool bSend, int iTargetItemId)
        {
            return Attack(vPos, vDirOrEnd, iSlot, bSend, iTargetItemId, -1, 0);
        }

        public bool TryAttack(Vector3 vPos, Vector3 vDirOrEnd, int iSlot, bool bSend, int iHitItemId, int iChunkId)
        {
            return Attack(vPos, vDirOrEnd, iSlot, bSend, -1, iHitItemId, iChunkId);
        }

        /// <summary>
        /// The overloads pass -1 for an item id they don't use and 0 for an unused chunk.
        /// </summary>
        bool Attack(Vector3 vPos, Vector3 vDirOrEnd, int iSlot, bool bSend, int iTargetItemId, int iHitItemId, int iChunkId)
        {
            if (!IsCanAttack())
            {
                return false;
            }
            // The cooldown starts even when nothing is sent, so a copy of another player's weapon
            // keeps the same pace.
            m_lastAttackTime = Time.time;
            // Only a limited magazine is spent. The next ApplyState overwrites this count with the
            // server's.
            if (CurrBulletsCount > 0)
            {
                CurrBulletsCount--;
            }
            if (bSend)
            {
                Cl2Sv_WeaponAttack.SendRequest(m_netGame, Owner.Id, Id, iSlot, vPos, vDirOrEnd, iTargetItemId, iHitItemId, iChunkId, null);
            }
            return true;
        }

        internal void ApplyState(EWeaponState state, int iCurrBullets, int iStorageBullets)
        {
            // Counts are taken even when the state is unchanged, since ammunition changes on its
            // own.
            CurrBulletsCount = iCurrBullets;
            StorageBulletsCount = iStorageBullets;
            if (state == State)
            {
                return;
            }
            EWeaponState oldState = State;
            State = state;
            if (state == EWeaponState.RELOAD)
            {
                // Reload timing counts from when this state arrives here.
                m_reloadStartTime = Time.time;
            }
            if (onChangeState != null)
            {
                // State is already the new one here; handlers get the old one as the argument.
                onChangeState(oldState);
            }
        }
    }
}
