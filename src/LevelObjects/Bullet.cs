/*
 * Shows a networked bullet item, moving it on each update-queue tick according to its database
 * record. Hits are found by a raycast, every 0.03 s, over the segment covered since the last
 * check. With a target, trajectory_id picks a fall from above the target, a climb-and-dive onto
 * the target's first position, or the same onto its current position; without one the bullet flies
 * straight. Once life_time runs out it explodes. Explosion spawns its effect once and reports to
 * the server once, through the avatar for locally owned bullets or as an AI HIT request for AI
 * casters, then stops the checks and hides the particles. The pool's awake callback resets the
 * per-shot state for reuse.
 */
using System;
using UnityEngine;
using Core;
using MMO.Common.NetData;
using MMO.Client.Unity.Items;
using Utils;
using UI.Battle;
using MMO.Client.Unity.Operations;

namespace LevelObjects
{
    public class Bullet : ItemView, IUpdatable
    {
        public ParticleSystem m_viewEffect = null;
        public ParticleSystem m_trailEffect = null;
        public Transform m_explosionEffect = null;
        public Transform m_hitExplosionEffect = null;

		/// <summary>
		/// Layers the swept raycast in CheckBulletCollision can hit.
		/// </summary>
		public LayerMask m_mask = 0;

		private Vector3 m_vOldPos;
        private bool m_bExplosion = false;
        private Vector3 m_vStartPos;

        private AudioSource m_audio;
        /// <summary>
        /// Stays -1 until OnStart or a pool wake sets it; DoUpdate does nothing while it is
        /// negative.
        /// </summary>
        private float m_fStartTime = -1;

        Utils.IUpdatable IUpdatable.next
        {
            get;
            set;
        }

		IUpdatable IUpdatable.prev
		{
			get;
			set;
		}

		public MMO.Client.Unity.Items.Bullet ItemBullet
		{
			get
			{
				return this.Item as MMO.Client.Unity.Items.Bullet;
			}
		}

        public override float DestroyDelay
        {
            get { return 1.0f; }
        }

        /// <summary>
        /// Time of the previous DoUpdate; the difference to the current time is the step that
        /// scales speed.
        /// </summary>
        private float m_fOldUpdateTime;
        /// <summary>
        /// Start of the next swept raycast, moved to the current position after every check.
        /// </summary>
        private Vector3 m_oldCheckPos;
        /// <summary>
        /// Anchor for trajectories 2 and 3; a squared length under 1 means it is not set yet, which
        /// is why every shot resets it to zero.
        /// </summary>
        private Vector3 m_startTargetPos;

        protected override void OnStart()
        {
            base.OnStart();
            // Reuse from the pool goes through OnAwakeFromPool, which repeats this reset; OnEnd
            // removes the handler.
            GetComponent<ObjectInPool>().onAwake += new System.Action<bool>(OnAwakeFromPool);
            m_bExplosion = false;
            m_fStartTime = Time.time;
            m_vStartPos = transform.position;
            m_oldCheckPos = transform.position;
            m_fOldUpdateTime = Time.time;
            m_startTargetPos = Vector3.zero;

            // Collision checks run on their own 0.03 s timer, separate from the update queue;
            // Explosion cancels them.
            InvokeRepeating("CheckBulletCollision", 0, 0.03f);
        }

        protected override void OnEnd()
        {
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            GetComponent<ObjectInPool>().onAwake -= new System.Action<bool>(OnAwakeFromPool);
            base.OnEnd();
            UpdateQueue.RemoveFromUpdateQueue(this);
        }

        protected void OnAwakeFromPool(bool bAwake)
        {
            if (bAwake)
            {
                m_bExplosion = false;
                m_fStartTime = Time.time;
                m_vStartPos = transform.position;
                m_oldCheckPos = transform.position;
                m_fOldUpdateTime = Time.time;
                m_startTargetPos = Vector3.zero;

                // Waking restarts the repeating check, and going back to sleep cancels it so
                // pooled bullets stop raycasting.
                InvokeRepeating("CheckBulletCollision", 0, 0.03f);
            }
            else
            {
                CancelInvoke("CheckBulletCollision");
            }
        }

        private void CheckBulletCollision()
        {
            // 进行碰撞检测
            if (ItemBullet == null)
            {
                return;
            }
			RaycastHit rayCastHit;
			// The ray runs from the last checked position along the current forward with the
			// length moved since then, so fast bullets cannot skip a collider between checks.
			// Example: at 300 units/s a 0.03 s interval gives a segment of about 9 units.
			Ray ray = new Ray(m_oldCheckPos, transform.forward);
			float fDist = (transform.position - m_oldCheckPos).magnitude;

			if (Physics.Raycast(ray, out rayCastHit, fDist, this.m_mask.value))
			{
                bool bHitOk = true;
                // A bullet owned by this client ignores colliders that carry a Player component.
                if (ItemBullet.IsMine && rayCastHit.collider.GetComponent<Player>() != null)
                {
                    bHitOk = false;
                }
                if (bHitOk)
                {
                    this.OnHit(rayCastHit.collider, rayCastHit.point);
                }
			}
            // This is advanced even after a hit, so the next sweep covers only new movement.
            m_oldCheckPos = transform.position;
        }

        public void DoUpdate()
        {
            // The guards come first because the code below reads DbRecord fields and the local
            // player's team.
            if (m_fStartTime < 0)
            {
                return;
            }

			if (m_bExplosion)
			{
				return;
			}

            if (ItemBullet == null)
            {
                return;
            }

			if (ItemBullet.DbRecord == null)
			{
				return;
			}

            if (Game.Instance.Rules.LocalPlayer == null)
            {
                return;
            }
            
			// fDif is the real time since the previous tick, so the distance moved stays
			// proportional to elapsed time even if ticks are uneven.
			float fDif = Time.time - m_fOldUpdateTime;
			if (Time.time - m_fStartTime < ItemBullet.DbRecord.life_time.Value)
			{
				if (!m_bExplosion)
				{
					if (ItemBullet.Target == null)
					{
                        // No target: a straight flight along forward at speed units per second.
                        transform.position = transform.position + transform.forward * ItemBullet.DbRecord.speed.Value * fDif;
					}
					else
					{
                        Core.ItemUserData data = ItemBullet.Target.UserData as Core.ItemUserData;
						// If the target has no Unity object, the bullet does not move on this
						// tick.
						if (data.m_unityObject != null)
						{
							if (ItemBullet.DbRecord.trajectory_id.Value == 2)
                            {
                                // 直线弹道 自上而下
                                if (m_startTargetPos.sqrMagnitude < 1)
                                {
                                    // On the first tick the bullet jumps to 140 units above the
                                    // target. The sweep origin is set 0.1 higher, so the next
                                    // raycast starts just above the new position instead of
                                    // spanning the jump from the launch point.
                                    m_oldCheckPos = data.m_unityObject.transform.position + new Vector3(0f, 140.1f, 0f);
                                    m_startTargetPos = data.m_unityObject.transform.position + new Vector3(0f, 140f, 0f);
                                    transform.position = m_startTargetPos;
                                }
                                // Falls straight down and explodes below y 10. Example: for a
                                // target at y 0 and speed 70, the 130-unit drop takes about 1.86
                                // s.
                                transform.position = transform.position - Vector3.up * ItemBullet.DbRecord.speed.Value * fDif;
                                transform.rotation = Quaternion.LookRotation(-Vector3.up);
                                if (transform.position.y < 10)
                                {
                                    Explosion(transform.position);
                                }
                            }
                            else if (ItemBullet.DbRecord.trajectory_id.Value == 3)
                            {
                                // 炸到当时位置
                                if (m_startTargetPos.sqrMagnitude < 1)
                                {
                                    // The target position is captured once, so the bullet lands
                                    // where the target stood on the first tick.
                                    m_startTargetPos = data.m_unityObject.transform.position;
                                }
                                Vector3 targetDir = m_startTargetPos - transform.position;
                                targetDir.Normalize();
                                // The horizontal x/z distance picks the phase. Beyond 15 units it
                                // climbs along up plus the target direction; within 15 it bends
                                // forward toward the target.
                                float fDistance = Vector2.Distance(new Vector2(m_startTargetPos.x, m_startTargetPos.z), new Vector2(transform.position.x, transform.position.z));
                                if (fDistance > 15)
                                {
                                    // For a level target direction such as (1,0,0), (up + dir)
                                    // normalized is (0.71,0.71,0), a 45-degree climb.
                                    transform.position = transform.position + (Vector3.up + targetDir).normalized * ItemBullet.DbRecord.speed.Value * fDif;
                                    transform.rotation = Quaternion.LookRotation(Vector3.up + targetDir);
                                }
                                else
                                {
                                    // The lerp factor grows as the bullet closes in: with
                                    // deltaTime 0.02 it is 0.2 at 5 units and 0 at 15. The blend
                                    // of two unit vectors is not renormalized, so the step can be
                                    // shorter than speed * fDif.
                                    Vector3 moveVec = Vector3.Lerp(transform.forward, targetDir, Time.deltaTime * (15 - fDistance)) * ItemBullet.DbRecord.speed.Value * fDif;
                                    transform.position = transform.position + moveVec;
                                    transform.rotation = Quaternion.LookRotation(moveVec);
                                }
                            }
                            else if (ItemBullet.DbRecord.trajectory_id.Value == 1)
                            {
                                // 直线弹道 指哪打哪
                                Vector3 targetDir = data.m_unityObject.transform.position - transform.position;
                                targetDir.Normalize();
                                // This uses the same two phases as trajectory 3 but reads the
                                // target's current position each tick, so it follows a moving
                                // target.
                                float fDistance = Vector2.Distance(new Vector2(data.m_unityObject.transform.position.x, data.m_unityObject.transform.position.z), new Vector2(transform.position.x, transform.position.z));
                                if (fDistance > 15)
                                {
                                    transform.position = transform.position + (Vector3.up + targetDir).normalized * ItemBullet.DbRecord.speed.Value * fDif;
                                    transform.rotation = Quaternion.LookRotation(Vector3.up + targetDir);
                                }
                                else
                                {
                                    Vector3 moveVec = Vector3.Lerp(transform.forward, targetDir, Time.deltaTime * (15 - fDistance)) * ItemBullet.DbRecord.speed.Value * fDif;
                                    transform.position = transform.position + moveVec;
                                    transform.rotation = Quaternion.LookRotation(moveVec);
                                }
                            }
						}
					}
				}
			}
			else
			{
				Explosion(transform.position);
			}
            // For bullet_type 2 the view is hidden when the local player's team differs from the
            // bullet's team. It is also put back at its start position on every tick, which
            // overrides the movement above.
            if (ItemBullet != null && ItemBullet.DbRecord.bullet_type_id.Value == 2)
            {
                if (Game.Instance.Rules.LocalPlayer.Item.Team != this.Item.Team)
                {
                    gameObject.SetActive(false);
                }
                transform.position = m_vStartPos;
            }

            m_fOldUpdateTime = Time.time;
        }

        protected override void OnAttachItem()
        {
            // These subscriptions are undone in OnDetachItem.
            Item.Moved += new Action<MMO.Client.Unity.Item, ItemMoved>(Item_Moved);
            Item.LookingTo += Item_LookingTo;
            // Item.Rotation is in radians about the vertical axis and is converted to degrees for
            // the starting heading.
            transform.rotation = Quaternion.Euler(0f, Item.Rotation * Mathf.Rad2Deg, 0f);
            if (ItemBullet.Caster != null)
            {
                Core.ItemUserData data = ItemBullet.Caster.UserData as Core.ItemUserData;
                if (data.m_unityObject != null)
                {
                    // This moves the sweep origin to the caster, so the next check covers the
                    // segment from the caster to the bullet.
                    m_oldCheckPos = data.m_unityObject.position;
                    ItemView view = data.m_unityObject.GetComponent<ItemView>();
                    view.OnCastBullet(ItemBullet);
                }
            }
            // From here DoUpdate runs from the update queue until OnDetachItem or OnEnd removes
            // it.
            UpdateQueue.AddToUpdateQueue(this);

            if (m_viewEffect != null)
            {
                // The particles get the bullet's world velocity, forward times speed, and so
                // travel with a straight-flying bullet.
                var vel = m_viewEffect.velocityOverLifetime;
                vel.enabled = true;

                vel.x = transform.forward.x * ItemBullet.DbRecord.speed.Value;
                vel.y = transform.forward.y * ItemBullet.DbRecord.speed.Value;
                vel.z = transform.forward.z * ItemBullet.DbRecord.speed.Value;
                vel.space = ParticleSystemSimulationSpace.World;
            }

            if (m_trailEffect != null)
            {
                var vel = m_trailEffect.velocityOverLifetime;
                vel.enabled = true;
                vel.x = transform.forward.x * ItemBullet.DbRecord.speed.Value;
                vel.y = transform.forward.y * ItemBullet.DbRecord.speed.Value;
                vel.z = transform.forward.z * ItemBullet.DbRecord.speed.Value;
                vel.space = ParticleSystemSimulationSpace.World;
            }

        }
        protected override void OnDetachItem()
        {
            base.OnDetachItem();
            Item.Moved -= new Action<MMO.Client.Unity.Item, ItemMoved>(Item_Moved);
            Item.LookingTo -= Item_LookingTo;

            // The m_bExplosion checks in Explosion stop a detach after an earlier hit from
            // spawning a second effect or sending a second report.
            Explosion(transform.position);

            UpdateQueue.RemoveFromUpdateQueue(this);
        }

        protected override void OnCollision(Collision col)
        {
            // The first contact point is used as the hit position.
            OnHit(col.collider, col.contacts[0].point);
        }

        protected void OnHit(Collider col, Vector3 vPos)
        {
            if (this.Item == null)
			{
				return;
			} 
			// bullet_type 1 ignores hits on the caster's own view, looked up on the collider or
			// its parent. Any other hit explodes at the hit point, with an extra hit effect when
			// the collider belongs to an item view.
			if (ItemBullet.DbRecord.bullet_type_id.Value == 1)
			{
                ItemView view = col.GetComponent<ItemView>();
                if (view == null && col.gameObject.transform.parent != null)
                {
                    view = col.gameObject.transform.parent.GetComponent<ItemView>();
                }
                if (view != null && view.Item != null && ItemBullet.Caster != null)
                {
                    if (view.Item.Id == ItemBullet.Caster.Id)
                    {
                        return;
                    }
                }
                if (view != null)
                {
                    // vDir is the reverse flight direction flattened to horizontal; the hit effect
                    // is placed 1 unit back along it, facing that way.
                    Vector3 vDir = -transform.forward;
                    vDir.y = 0;
                    vDir.Normalize();
                    if (m_hitExplosionEffect != null)
                    {
                        ObjectInPool pool = Factory.Instance.SpawnEffect(m_hitExplosionEffect,
                                                                         vPos + vDir, 
                                                                         Quaternion.LookRotation(vDir),
                                                                         5f);

                    }
                }
                Explosion(vPos);
			}
			else if (ItemBullet.DbRecord.bullet_type_id.Value == 2)
			{
                // bullet_type 2 explodes only on item views of a different team, at its own
                // position rather than the hit point; other colliders do not stop it.
                ItemView view = col.GetComponent<ItemView>();
                if (view == null && col.transform.parent != null)
                {
                    view = col.transform.parent.GetComponent<ItemView>();
                }
                if (view != null && view.Item != null)
                {
                    if (view.Item.Team != ItemBullet.Team)
                    {
                        Explosion(transform.position);
                    }
                }
			}
        }

        private void Explosion(Vector3 vPos)
        {
            // The effect spawns once, at the bullet's position; vPos is used only for the server
            // report.
            if (!m_bExplosion)
            {
                if (m_explosionEffect != null)
                {
                    ObjectInPool pool = Factory.Instance.SpawnEffect(m_explosionEffect, 
                                                                     transform.position,
                                                                     Quaternion.Euler(90, 0, 0),
                                                                     7f);
                }
            }

            // Both branches require m_bExplosion to be false, so each shot is reported at most
            // once. Bullets that are neither owned locally nor cast by an AI user report nothing.
            if (!m_bExplosion && Item != null && Item.IsMine)
            {
                Core.Game.Instance.NetGame.Avatar.TryCreateExplosion(vPos, Item.Id, -1, ItemBullet.WeaponDbId);

            }
            else if (Item != null)
            {
                MMO.Client.Unity.Item Caster = ItemBullet.Caster;
                if (Caster != null
                    && !m_bExplosion
                    && Caster.IsAiUser) // 服务器控制
                {
                    MMO.Client.Unity.Operations.Cl2Sv_AiRequest.SendRequest(Core.Game.Instance.NetGame,
                                                    Item.Id,
                                                    MMO.Common.Operations.Cl2Sv_AiRequest.EAiReqType.HIT,
                                                    vPos,
                                                    vPos);
                }
            }

            CancelInvoke("CheckBulletCollision");

            m_bExplosion = true;
            if (m_viewEffect != null)
            {
                // Up to 10 live particles are read and their remaining lifetime is set to 0, which
                // removes them from the view effect.
                ParticleSystem.Particle[] parts = new ParticleSystem.Particle[10];
                int nCount = m_viewEffect.GetParticles(parts);
                if (nCount > 0)
                {
                    for (int i = 0; i < nCount; i++)
                    {
                        parts[i].remainingLifetime = 0f;
                    }

                    m_viewEffect.SetParticles(parts, nCount);
                }
            }

            if (m_trailEffect != null)
            {
                // The trail is stopped by zeroing its velocity, and its particles are made fully
                // transparent instead of being removed.
                var vel = m_trailEffect.velocityOverLifetime;
                vel.enabled = true;
                vel.x = 0f;
                vel.y = 0f;
                vel.z = 0f;
                vel.space = ParticleSystemSimulationSpace.World;
                ParticleSystem.Particle[] parts = new ParticleSystem.Particle[10];
                int nCount = m_trailEffect.GetParticles(parts);
                if (nCount > 0)
                {
                    for (int i = 0; i < nCount; i++)
                    {
                        parts[i].color = new Color(0f, 0f, 0f, 0f);
                    }
                    m_trailEffect.SetParticles(parts, nCount);
                }
            }

        }

        private void Item_Moved(MMO.Client.Unity.Item item, ItemMoved moved)
        {
            m_vOldPos = transform.position;
        }

        private void Item_LookingTo(MMO.Client.Unity.Item item, Vector3 point)
        {
        }
    }
}
