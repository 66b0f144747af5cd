/*
 * Drives a held weapon on the client, for both the local player and remote players.
 * WeaponController.Init binds a BaseWeapon, its static record and a slot, and builds the visual.
 * Equipped then sets the ray layer mask. After that, Attack, BeginFire and EndFire, or
 * state-change events from the BaseWeapon, switch the fire state. While firing, Update runs a
 * wind-up delay and then fires a ray or bullet shot each frame. Locally owned weapons send state
 * changes to the server and trace hits; remote ones only replay the visuals. WeaponView animates
 * the model and WeaponViewEffect drives particles, sound and line renderers.
 */
using UnityEngine;
using Utils;
using MMO.Common;
using MMO.Common.Operations;
using MMO.Client.Unity.Weapon;
using MMO.Client.Unity.Operations;
using LevelObjects;

namespace Core.Weapon
{

	/// <summary>
	/// Slot.Type is cast to byte for state requests and to int for TryAttack, so the declaration
	/// order sets the numeric values that are sent.
	/// </summary>
	public enum ESlotType
	{
		MELEE,
		PISTOL,
		AUTO1,
		AUTO2,
		GRENADE,
		ARMOR_HEAD,
		ARMOR_BODY,
		ITEM
	}

	public class WeaponSlot : MonoBehaviour
	{
		public ESlotType m_type;

		public ESlotType Type { get { return m_type; } }

		public bool m_visual;

		/// <summary>
		/// AUTO1 and AUTO2 both map to the single AUTO slot type; armor, ITEM and any other value
		/// fall through to WEAPON_SLOT_TYPE_NONE.
		/// </summary>
		public static MMO.DbProxy.StaticData.EWeaponSlotType GetWeaponSlotType(ESlotType type)
		{
			switch (type)
			{
				case ESlotType.PISTOL: return MMO.DbProxy.StaticData.EWeaponSlotType.PISTOL;
				case ESlotType.MELEE: return MMO.DbProxy.StaticData.EWeaponSlotType.MELEE;
				case ESlotType.GRENADE: return MMO.DbProxy.StaticData.EWeaponSlotType.GRENADE;

				case ESlotType.AUTO1: return MMO.DbProxy.StaticData.EWeaponSlotType.AUTO;
				case ESlotType.AUTO2: return MMO.DbProxy.StaticData.EWeaponSlotType.AUTO;
			}

			return MMO.DbProxy.StaticData.EWeaponSlotType.WEAPON_SLOT_TYPE_NONE;
		}
	}

	public class WeaponController : MonoBehaviour
	{
		/// <summary>
		/// A counter shared by every controller; each Init takes its current value and then
		/// increments it, so the first weapon gets id 0.
		/// </summary>
		private static int s_oldGenInstanceId = 0;

		public TargeringModule TargeringModule { get { return m_targeting; } }
		#region Properties

		public int InstanceId { get; private set; }
		// equipped on weapon libo in building
		public bool IsEquipped { get; private set; }


		public WeaponViewEffect m_fireEffect;
		public WeaponViewEffect m_endFireEffect;

		public ParticleSystem m_shootDelayEffectPref;

		public EWeaponShootType m_shootType = EWeaponShootType.RAY;

		public int AnimationItemId { get { return m_animationItemId; } }
		public float Range { get { return m_traceDist; } }

		private BaseWeapon m_baseWeapon = null;
		/// <summary>
		/// Maximum trace length, set in Init as bullet speed times life time; for example, speed
		/// 100 and life time 0.5 give 50 units.
		/// </summary>
		private float m_traceDist = 0;
		private bool m_inFire = false;
		private Transform m_bulletSpawnPoint;
		private WeaponView m_weaponView;
		private WeaponViewEffect m_fireEffects;
		private TargeringModule m_targeting;
		private Vector3 m_rayTraceEndPoint = Vector3.zero;
		private float m_shootEffectSpawnTime = 0;

		private ParticleSystem m_shootDelayEffect;

		public WeaponView m_viewPref;
		public Sprite m_icon;
		public TargeringModule m_targetingPref;
		public WeaponView View { get { return m_weaponView; } }
		public Transform BulletSpawnPoint { get { return m_bulletSpawnPoint; } }

		public bool IsInFire { get { return m_inFire; } }

		// SlotType 
		public WeaponSlot Slot { get; private set; }

		public int Id { get { return m_baseWeapon.Id; } }
		public MMO.DbProxy.StaticData.EWeaponSlotType SlotType { get { return (MMO.DbProxy.StaticData.EWeaponSlotType)WeaponRecord.weapon_slot_type_id.Value; } }
		public MMO.DbProxy.StaticData.EWeaponType WeaponType { get { return (MMO.DbProxy.StaticData.EWeaponType)WeaponRecord.weapon_type_id.Value; } }

		public bool m_activeOnlyInSuccessHit = false;
		public bool IsEnable { get; set; }

		/// <summary>
		/// Stays 0 until Equipped sets it, and Physics.Raycast with mask 0 matches no layers, so no
		/// ray hits anything before equipping.
		/// </summary>
		private int m_rayLayerMask = 0;

		public BaseWeapon BaseWeapon { get { return m_baseWeapon; } }
		public StaticData.weapon WeaponRecord { get; private set; }

		public float BeginFireTime { get; private set; }

		public int m_animationItemId;

		// object wich wear weapon
		public ItemView Owner { get; private set; }

		/// <summary>
		/// Counts the shots made since BeginFire; EndFire reads it to see whether a remote weapon
		/// fired at all.
		/// </summary>
		private int m_shootCount = 0;

		public bool IsInReload { get { return BaseWeapon.State == EWeaponState.RELOAD; } }

		#endregion

		#region Init

		public AudioSource m_equippedSoundSource;
		public Audio.AudioEvent m_equippedSound;

		/// <summary>
		/// Order matters here: WeaponRecord, Slot and Owner must be set before InitVisual and
		/// before SlotType or WeaponType are read. The targeting module is created only for locally
		/// owned weapons, so it stays null for remote ones.
		/// </summary>
		public void Init(BaseWeapon baseWeapon, WeaponSlot slot, ItemView owner)
		{
			InstanceId = s_oldGenInstanceId;
			Owner = owner;
			s_oldGenInstanceId++;

			IsEnable = true;

			m_baseWeapon = baseWeapon;
			WeaponRecord = StaticDb.Instance.weapon[BaseWeapon.Id];
			// OnDestroy removes this handler again, so the BaseWeapon keeps no reference to a
			// destroyed controller.
			m_baseWeapon.onChangeState += BaseWeapon_OnChangeState;
			m_traceDist = StaticDb.Instance.bullet[baseWeapon.BulletId].speed.Value * StaticDb.Instance.bullet[baseWeapon.BulletId].life_time.Value;

			Slot = slot;

			InitVisual();

			if (baseWeapon.Owner.IsMine)
			{

				if (m_targetingPref != null)
				{
					m_targeting = Instantiate<TargeringModule>(m_targetingPref, transform, false);
				}

				if (m_targeting != null)
				{
					m_targeting.Init(this);
				}
			}
		}
		#endregion

		#region Public

		/// <summary>
		/// With no targeting module, firing is always allowed.
		/// </summary>
		public bool IsCanFire()
		{
			if (m_targeting == null)
				return true;

			return m_targeting.IsCanBeginFire();
		}

		/// <summary>
		/// Weld weapons never start fire through this path, and BeginFire rejects them too.
		/// </summary>
		public void Attack()
		{
			if (!IsEnable) return;

			if (WeaponType == MMO.DbProxy.StaticData.EWeaponType.WELD) return;

			if (IsCanFire())
			{
				BeginFire();
			}
		}

		/// <summary>
		/// With no shoot delay, a single bullet attack goes out at once through UpdateBulletWeapon
		/// without entering the fire state. With a delay, it goes through BeginFire so that Update
		/// can run the wind-up first.
		/// </summary>
		public void OneShoot()
		{
			if (!IsEnable) return;

			if (IsCanFire())
			{
				float delay = WeaponRecord.shoot_delay.Value;
				if (delay > 0)
				{
					BeginFire();
				}
				else
				{
					UpdateBulletWeapon();
				}
			}
		}

		public void OnDeath()
		{
			if (IsInFire)
			{
				EndFire(true);
			}
		}

		/// <summary>
		/// Ignored while already firing or reloading, so repeated calls do not reset BeginFireTime
		/// or resend the state. Immediate effects are created only when there is no wind-up and
		/// effects are not limited to successful hits.
		/// </summary>
		public void BeginFire()
		{
			if (!IsEnable) return;

			if (m_inFire)
				return;
			if (BaseWeapon.State == EWeaponState.RELOAD)
				return;
			if (WeaponType == MMO.DbProxy.StaticData.EWeaponType.WELD) return;

			m_inFire = true;
			BeginFireTime = Time.time;
			m_shootCount = 0;

			float delay = WeaponRecord.shoot_delay.Value;

			if (delay <= 0 && !m_activeOnlyInSuccessHit)
			{
				CreateFireEffects();
			}

			if (m_baseWeapon.Owner.IsMine)
			{
				Cl2Sv_ChangeWeaponState.SendRequest(Game.Instance.NetGame, BaseWeapon.Id, (byte)Slot.Type, EWeaponState.WORK, null);
			}
		}

		public void EndFire(bool bFromSv = false)
		{
			if (!IsEnable) return;

			if (!m_inFire)
				return;
			// Gives a remote weapon that has not fired yet one pass of the per-frame fire logic
			// before it stops, so a short burst still gets a chance to show a shot.
			if (!m_baseWeapon.Owner.IsMine && m_shootCount == 0)
			{
				Update();
			}

			float delay = WeaponRecord.shoot_delay.Value;
			// A local stop before the wind-up ends is ignored. With delay 0.5 and BeginFireTime
			// 10, a call at 10.3 gives -0.2 and returns. A call at 10.995 gives -0.005 and stops.
			// Server-driven stops skip this check.
			if (!bFromSv && Time.time - BeginFireTime - delay < -0.01)
			{
				return;
			}

			m_inFire = false;
			if (m_shootDelayEffect != null)
			{
				// Emission is cut first and the object is removed two seconds later, so particles
				// already emitted can fade instead of vanishing.
				m_shootDelayEffect.emissionRate = 0;
				Destroy(m_shootDelayEffect.gameObject, 2);
			}

			// stop shooting
			if (m_shootType == EWeaponShootType.RAY)
			{
				// Effects are created just before they are destroyed so the end-of-fire visuals
				// still play when fire stopped before any effect existed.
				if (m_fireEffects == null && !m_activeOnlyInSuccessHit)
				{
					CreateFireEffects();
				}

				DestroyFireEffects();

				if (m_weaponView != null)
				{
					m_weaponView.EndFire();
				}
			}

			if (m_baseWeapon.Owner.IsMine)
			{
				Cl2Sv_ChangeWeaponState.SendRequest(Game.Instance.NetGame, BaseWeapon.Id, (byte)Slot.Type, EWeaponState.READY, null);
			}
		}

		public void SetRayTargetPoint(Vector3 rayPoint)
		{
			m_rayTraceEndPoint = rayPoint;
		}

		/// <summary>
		/// Only non-ray weapons react. Calls arriving within 0.1 seconds of the last one are
		/// dropped, so at most ten muzzle effects spawn per second.
		/// </summary>
		public void OnCastBullet()
		{
			// bullet spawn
			if (m_shootType != EWeaponShootType.RAY)
			{
				if (Time.time - m_shootEffectSpawnTime < 0.1f)
					return;

				m_shootEffectSpawnTime = Time.time;

				if (m_fireEffect != null)
				{
					m_fireEffects = Instantiate(m_fireEffect, m_bulletSpawnPoint);
					m_fireEffects.transform.localPosition = Vector3.zero;
					m_fireEffects.transform.localRotation = Quaternion.identity;
					Destroy(m_fireEffects.gameObject, 4.5f);
				}

				if (m_weaponView != null)
				{
					m_weaponView.PlayFireAnimation();
				}
			}
		}

		#endregion

		#region MonoBehaviour

		private void OnDestroy()
		{
			if (m_baseWeapon != null)
			{
				m_baseWeapon.onChangeState -= BaseWeapon_OnChangeState;
			}
			// The view is parented under the slot or a joint rather than under this object, so it
			// has to be destroyed explicitly.
			if (m_weaponView != null)
			{
				Destroy(m_weaponView.gameObject);
			}
		}

		/// <summary>
		/// The targeting module updates every frame even when not firing; all later steps run only
		/// while firing and not reloading.
		/// </summary>
		private void Update()
		{
			if (m_targeting != null)
			{
				m_targeting.OnUpdate();
			}

			if (!m_inFire)
				return;
			if (BaseWeapon.State == EWeaponState.RELOAD)
				return;

			float delay = WeaponRecord.shoot_delay.Value;
			if (!m_baseWeapon.Owner.IsMine)
			{
				// Remote weapons shorten the wind-up by 0.1 seconds, so a 0.5 delay becomes 0.4.
				delay = delay - 0.1f;
			}
			// During the wind-up the delay particle effect is created once under the spawn point
			// and no shot is made.
			if (delay > 0 && Time.time - BeginFireTime < delay)
			{
				if (m_shootDelayEffect == null && m_shootDelayEffectPref != null)
				{
					m_shootDelayEffect = UnityEngine.Object.Instantiate(m_shootDelayEffectPref, m_bulletSpawnPoint);
					m_shootDelayEffect.transform.localPosition = Vector3.zero;
					m_shootDelayEffect.transform.localRotation = Quaternion.identity;
				}
				return;
			}

			// Effects are shown and shots made only while the forward ray hits something within
			// range; otherwise the effects are wound down and this frame's shot is skipped.
			if (m_activeOnlyInSuccessHit)
			{
				RaycastHit hit;
				Ray shootRay = new Ray(m_bulletSpawnPoint.position, m_bulletSpawnPoint.forward);

				if (!Physics.Raycast(shootRay, out hit, m_traceDist, m_rayLayerMask))
				{
					DestroyFireEffects(true);
					return;
				}
			}


			// DestroyFireEffects clears the reference, so effects are rebuilt here on the next
			// firing frame.
			if (m_fireEffects == null)
			{
				CreateFireEffects();
			}

			if (m_shootType == EWeaponShootType.RAY)
			{
				UpdateRayWeapon();
			}
			else
			{
				UpdateBulletWeapon();
			}
		}

		/// <summary>
		/// Only ray weapons build a continuous effect. If the effect is not in local space, it is
		/// detached so it stays in world space instead of following the spawn point.
		/// </summary>
		void CreateFireEffects()
		{
			if (m_shootType == EWeaponShootType.RAY && m_fireEffect != null)
			{
				m_fireEffects = Instantiate(m_fireEffect, m_bulletSpawnPoint);
				m_fireEffects.transform.localPosition = Vector3.zero;
				m_fireEffects.transform.localRotation = Quaternion.identity;
				if (!m_fireEffects.m_localSpace)
					m_fireEffects.transform.parent = null;
				if (m_bulletSpawnPoint.lossyScale.z < 0)
				{
					m_bulletSpawnPoint.localScale = new Vector3(1, 1, -1);
				}
				m_fireEffects.BeginFire();

				if (m_weaponView != null)
				{
					m_weaponView.BeginFire();
				}
			}
		}
		/// <summary>
		/// If the effect is still firing or waiting was requested, its EndFire gives a delay so the
		/// fade can play; otherwise the effect is destroyed at once. Both paths clear the
		/// reference.
		/// </summary>
		void DestroyFireEffects(bool bWait = false)
		{
			if (m_fireEffects != null)
			{
				float endDelay = 0f;
				if (m_fireEffects.InFire || bWait)
					endDelay = m_fireEffects.EndFire();
				Destroy(m_fireEffects.gameObject, endDelay);
				m_fireEffects = null;
			}
		}

		/// <summary>
		/// Only the local owner attacks; remote bullet weapons do nothing here. A negative lossy Z
		/// scale means the spawn point is mirrored, so forward is flipped.
		/// </summary>
		void UpdateBulletWeapon()
		{
			if (m_baseWeapon == null)
			{
				return;
			}

			if (m_bulletSpawnPoint == null)
			{
				return;
			}

			if (m_baseWeapon.Owner.IsMine)
			{
				Vector3 forward = m_bulletSpawnPoint.forward;
				if (m_bulletSpawnPoint.lossyScale.z < 0f)
				{
					forward = -forward;
				}

				if (m_targeting == null)
				{
					m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, forward, (int)Slot.m_type, true);
				}
				else
				{
					// With a targeting module, the attack goes out only while it has a target, and
					// that target's item id is sent with it.
					if (m_targeting.GetTarget() != null)
					{
						m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, forward, (int)Slot.m_type, true, m_targeting.GetTarget().Item.Id);
					}
				}
			}
		}

		/// <summary>
		/// Traces toward the current ray target point without spawning effects; the result is true
		/// only when a living item on another team was hit.
		/// </summary>
		public bool CheckAttack()
		{
			int chunkId;
			Vector3 vEndPoint;
			int hitItemId = TraiceBullet(m_bulletSpawnPoint, out chunkId, out vEndPoint, false);
			return hitItemId >= 0;
		}

		void UpdateRayWeapon()
		{
			// forward
			Vector3 forward = m_bulletSpawnPoint.forward;
			if (m_bulletSpawnPoint.lossyScale.z < 0f)
			{
				forward = -forward;
			}


			if (m_fireEffects != null)
			{
				RaycastHit hit;
				Ray shootRay = new Ray(m_bulletSpawnPoint.position, forward);

				// The effect length is cut to the hit distance, or set to the full bullet range of
				// life time times speed on a miss.
				if (Physics.Raycast(shootRay, out hit, m_traceDist, m_rayLayerMask))
				{
					m_fireEffects.MaxDist = hit.distance;
				}
				else
				{
					m_fireEffects.MaxDist =
						  StaticDb.Instance.bullet[m_baseWeapon.BulletId].life_time.Value *
						  StaticDb.Instance.bullet[m_baseWeapon.BulletId].speed.Value;
				}
			}
			// not me

			if (!m_baseWeapon.Owner.IsMine)
			{
				// Remote weapons attack with no direction and the remote flag, which here serves
				// only to play the shot visuals and count the shot.
				if (m_baseWeapon.IsCanAttack())
				{
					if (m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, Vector3.zero, (int)Slot.m_type, false))
					{
						if (m_fireEffects != null)
							m_fireEffects.OnShoot();
						m_shootCount++;
					}
				}
				return;
			}

			// owner
			if (m_baseWeapon.IsCanAttack())
			{
				int chunkItemId;
				Vector3 vEndPoint;
				// The owner sends the traced end point, the hit item id (-1 for none) and the
				// chunk id with the attack, and the effect is turned to face that end point.
				int hitItemId = TraiceBullet(m_bulletSpawnPoint, out chunkItemId, out vEndPoint);

				if (m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, vEndPoint, (int)Slot.m_type, true, hitItemId, chunkItemId))
				{
					if (m_fireEffects != null)
					{
						m_fireEffects.transform.forward = (vEndPoint - m_bulletSpawnPoint.position).normalized;
						// визуер
						m_fireEffects.OnShoot();
						m_shootCount++;
					}

					if (m_targeting != null)
					{
						m_targeting.OnShoot();
					}
				}
			}
		}

		/// <summary>
		/// Aims from the spawn point toward m_rayTraceEndPoint, which SetRayTargetPoint sets,
		/// rather than along the spawn point's forward. The hit point defaults to the full trace
		/// distance along that direction.
		/// </summary>
		int TraiceBullet(Transform from, out int chunkId, out Vector3 hitPoint, bool createEffects = true)
		{
			chunkId = 0;

			Vector3 forward = from.forward;
			if (from.lossyScale.z < 0)
			{
				forward = -forward;
			}

			var rayDir = (m_rayTraceEndPoint - from.position).normalized;
			hitPoint = from.position + rayDir * m_traceDist;
			RaycastHit hit;
			var ray = new Ray(from.position, rayDir);
			if (Physics.Raycast(ray, out hit, m_traceDist, m_rayLayerMask))
			{
				hitPoint = hit.point;
				// A layer 0 hit gets a ground effect and never counts as a target.
				if (hit.collider.gameObject.layer == 0)
				{
					if (createEffects && m_fireEffect != null)
					{
						m_fireEffect.CreareGroundEffect(hit, rayDir);
					}
					return -1;
				}

				// The chunk id is 0 by default, 1 for the body hit layer and 2 for layer 19, and
				// it picks the hit effect.
				if (hit.collider.gameObject.layer == Game.BODY_HIT_LAYER)
				{
					chunkId = 1;
				}
				if (hit.collider.gameObject.layer == 19)
				{
					chunkId = 2;
				}

				if (createEffects && m_fireEffect != null)
				{
					m_fireEffect.CreareHitEffect(chunkId, hit, rayDir);
				}

				var targetRb = hit.collider.attachedRigidbody;
				if (targetRb != null)
				{
					var targetItem = targetRb.transform.GetComponent<ItemView>();
					if (targetItem)
					{
						// A hit on the owner's own team returns -1; an enemy counts only while its
						// state is ALIVING, and any other state falls through to -1.
						if (targetItem.Item.Team == Owner.Item.Team)
						{
							// swith off friendly fire
							return -1;
						}
						else
						{
							if (targetItem.Item.State == EItemStates.ALIVING)
							{
								return targetItem.Item.Id;
							}
						}
					}

				}
			}
			return -1;
		}
		#endregion

		/// <summary>
		/// Must be called before firing so rays have a layer mask. The view, if any, moves onto the
		/// given joint.
		/// </summary>
		public void Equipped(Transform joint, int rayLayerMask)
		{
			IsEquipped = true;
			m_rayLayerMask = rayLayerMask;
			if (Slot.m_visual && m_weaponView != null)
			{
				m_weaponView.transform.parent = joint;
				m_weaponView.transform.localPosition = Vector3.zero;
				m_weaponView.transform.localRotation = Quaternion.identity;
			}
		}

		public void UnEquipped()
		{
			IsEquipped = false;

			if (Slot.m_visual && m_weaponView != null)
			{
				m_weaponView.transform.parent = Slot.transform;
				m_weaponView.transform.localPosition = Vector3.zero;
				m_weaponView.transform.localRotation = Quaternion.identity;
			}

			// Passes true so the wind-up check in EndFire cannot keep a put-away weapon firing.
			EndFire(true);
		}

		public void PlayPickupEffect()
		{
			if (m_equippedSoundSource != null && m_equippedSound != null)
			{
				m_equippedSound.Play(m_equippedSoundSource);
			}
		}


		protected void InitVisual()
		{
			// A visual is built only for visual slots whose owner view does not override that
			// slot. Otherwise the controller's own transform becomes the spawn point.
			if (Slot.m_visual &&
				!Owner.View.IsOwerrideVisual(Slot.m_type)
			)
			{
				WeaponView viewInst = Instantiate(m_viewPref, Slot.transform);
				viewInst.transform.localPosition = Vector3.zero;
				viewInst.transform.localRotation = Quaternion.identity;

				viewInst.Init(false);

				m_bulletSpawnPoint = viewInst.m_bulletSpawnPoint;
				m_weaponView = viewInst;
			}
			else
			{
				m_bulletSpawnPoint = transform;
			}
		}

		/// <summary>
		/// A remote weapon starts firing when its state goes from READY to WORK. Any weapon stops
		/// on WORK to READY or on entering RELOAD, which is treated as a server-driven stop.
		/// </summary>
		protected void BaseWeapon_OnChangeState(EWeaponState oldState)
		{
			if (oldState == EWeaponState.READY && m_baseWeapon.State == EWeaponState.WORK && !BaseWeapon.Owner.IsMine)
			{
				BeginFire();
			}
			if (oldState == EWeaponState.WORK && m_baseWeapon.State == EWeaponState.READY)
			{
				EndFire(true);
			}
			if (m_baseWeapon.State == EWeaponState.RELOAD)
			{
				EndFire(true);
			}
		}
	}

	public enum EWeaponAnimationType { MOVE_BACK, SAW, ROTATE, PARTICLES };

	public class WeaponView : MonoBehaviour
	{
		public Transform m_bulletSpawnPoint;
		public EWeaponAnimationType m_animType;

		public float m_animationPower;
		public float m_animationTime;
		public Transform m_animationElement;
		public Transform m_reflectModel;
		public Vector3 m_spawnElerAngles;

		private ParticleSystem[] m_arParticles;

		// Use this for initialization
		void Start()
		{
			// In PARTICLES mode all child particle systems start inactive and not emitting until
			// SetModuleActive turns them on.
			if (m_animType == EWeaponAnimationType.PARTICLES)
			{
				m_arParticles = m_animationElement.GetComponentsInChildren<ParticleSystem>();
				foreach (var item in m_arParticles)
				{
					item.gameObject.SetActive(false);
					item.enableEmission = false;
				}
			}
		}

		public void Init(bool isRigth)
		{
			// Only a right-hand view with a reflect model is mirrored, by flipping its Z scale.
			if (m_reflectModel != null && isRigth)
			{
				m_reflectModel.localScale = new Vector3(1, 1, -1);
			}
		}

		public void BeginFire()
		{
			StartCoroutine(AnimateFire(true));

		}
		/// <summary>
		/// Stopping every coroutine ends any looping animation, and the reset returns the model
		/// from a MOVE_BACK offset.
		/// </summary>
		public void EndFire()
		{
			StopAllCoroutines();
			transform.localPosition = Vector3.zero;
		}
		public void PlayFireAnimation()
		{
			StartCoroutine(AnimateFire());
		}

		public void SetModuleActive(bool active)
		{
			if (active)
			{
				foreach (var item in m_arParticles)
				{
					item.gameObject.SetActive(true);
					item.enableEmission = true;
				}
			}
			else
			{
				foreach (var item in m_arParticles)
				{
					item.enableEmission = false;
				}
			}
		}

		/// <summary>
		/// Waits one frame before animating. With loop false, SAW and ROTATE do nothing, and
		/// MOVE_BACK runs only until twice m_animationTime has passed.
		/// </summary>
		System.Collections.IEnumerator AnimateFire(bool loop = false)
		{
			yield return null;
			if (m_animType == EWeaponAnimationType.MOVE_BACK)
			{
				Vector3 offset = new Vector3(m_animationPower, 0, 0);
				float startTime = Time.time;
				while (true)
				{
					// PingPong over Time.time swings the model between rest and the recoil offset;
					// with time 0.1 it goes back and forth every 0.2 seconds.
					transform.localPosition =
						Vector3.Lerp(
							Vector3.zero, offset,
							Mathf.PingPong(Time.time, m_animationTime));

					if (!loop && Time.time - startTime > m_animationTime * 2)
						yield break;
					yield return null;
				}
			}
			else if (m_animType == EWeaponAnimationType.SAW)
			{
				// 0 object is rotating

				Transform saw = m_animationElement.GetChild(0);
				float startTime = Time.time;
				while (loop)
				{
					// Rotation angle grows with absolute time, so m_animationTime works as a speed
					// in degrees per second.
					saw.localRotation = Quaternion.Euler(0, 0, -Time.time * m_animationTime);
					yield return null;
				}
			}
			else if (m_animType == EWeaponAnimationType.ROTATE)
			{
				while (loop)
				{
					m_animationElement.localRotation =
						Quaternion.Euler(
							Time.time * m_animationTime, 0, 0
						);

					yield return null;
				}
			}
		}

	}

	public class WeaponViewEffect : MonoBehaviour
	{
		public bool m_synchWithShoot = false;

		public ParticleSystem[] m_particles;
		public SoundLooper m_sound;
		public ParticleSystem[] m_bullets;
		public LineRenderer[] m_lines;
		public bool m_linesStartAnim = true;
		public bool m_linesFadeAnim = false;
		public float m_linesEndAnimTime = 0.2f;
		public Transform m_groundExplosion;
		public bool m_localSpace = true;

		public bool InFire { get; private set; }

		// for synch visual effects
		public float MaxDist
		{
			set
			{
				foreach (var bullet in m_bullets)
				{
					var particleMain = bullet.main;
					// Lifetime is scaled so particles travel exactly the given distance; with
					// distance 30 and start speed 60 the multiplier is 0.5. Without a start speed,
					// the velocity-over-lifetime magnitude is used.
					if (bullet.main.startSpeed.constant > 0)
					{
						particleMain.startLifetimeMultiplier = value / bullet.main.startSpeed.constant;
					}
					else
					{
						var velocityOverLifetime = bullet.velocityOverLifetime;
						var velocity = new Vector3(velocityOverLifetime.x.constant,
							velocityOverLifetime.y.constant,
							velocityOverLifetime.z.constant);
						particleMain.startLifetimeMultiplier = value / velocity.magnitude;

					}
				}

				// Each line's far end and all of its children move to the given distance along
				// local Z.
				var endPos = new Vector3(0, 0, value);
				foreach (var laser in m_lines)
				{
					laser.SetPosition(1, endPos);

					for (int i = 0; i < laser.transform.childCount; i++)
						laser.transform.GetChild(i).localPosition = endPos;
				}
			}
		}


		public void BeginFire()
		{
			InFire = true;
			if (m_linesStartAnim)
				foreach (var laser in m_lines)
				{
					StartCoroutine(AnimateLaserStart(laser));
				}
		}

		public void OnShoot()
		{
			foreach (var p in m_particles)
				if (p.emission.burstCount > 0)
				{
					var bursts = new ParticleSystem.Burst[p.emission.burstCount];
					p.emission.GetBursts(bursts);
					// Random.Range with integers excludes its upper bound, hence the +1; bursts of
					// 3 to 5 emit 3, 4 or 5 particles.
					int count = Random.Range((int)bursts[0].minCount, (int)bursts[0].maxCount + 1);
					p.Emit(count);
				}
			if (m_sound != null)
				m_sound.PlayOnce();
		}


		/// <summary>
		/// Chunk 2 uses the body hit effect and every other chunk the head one. Nothing spawns when
		/// no ground explosion is set, and each effect is removed after two seconds.
		/// </summary>
		public void CreareHitEffect(int chankId, RaycastHit hit, Vector3 vRayDir)
		{
			if (m_groundExplosion != null)
			{
				Transform obj = null;

				if (chankId == 2)
				{
					obj = Instantiate(Factory.Instance.m_hitEffectBody);
				}
				else
				{
					obj = Instantiate(Factory.Instance.m_hitEffectHead);
				}

				obj.position = hit.point;
				obj.forward = hit.normal;
				Destroy(obj.gameObject, 2f);
			}

		}

		public void CreareGroundEffect(RaycastHit hit, Vector3 vRayDir)
		{
			if (m_groundExplosion != null)
			{
				var obj = Instantiate(m_groundExplosion);
				obj.position = hit.point;
				obj.forward = hit.normal;
				Destroy(obj.gameObject, 2f);
			}
		}

		/// <summary>
		/// Stops emission but keeps live particles, stops the sound and fades the lines. The
		/// returned value is the delay DestroyFireEffects waits before destroying this object.
		/// </summary>
		public float EndFire()
		{
			InFire = false;
			float maxDuration = 0f;
			foreach (var p in m_particles)
			{
				if (maxDuration < p.main.duration)
					maxDuration = p.main.duration;
				p.Stop(false, ParticleSystemStopBehavior.StopEmitting);
			}

			if (m_sound != null)
				m_sound.Stop();

			foreach (var laser in m_lines)
			{
				StartCoroutine(AnimateLaserEnd(laser));
			}

			return 2f;
		}

		System.Collections.IEnumerator AnimateLaserStart(LineRenderer laser)
		{
			float timeStart = Time.time;
			while (true)
			{
				// Width ramps linearly from 0 to 3 over 0.2 seconds; at 0.1 seconds it is 1.5.
				laser.widthMultiplier = (Time.time - timeStart) / 0.2f * 3f;
				if (Time.time - timeStart > 0.2f)
				{
					break;
				}
				yield return null;
			}

			laser.SetPosition(1, Vector3.zero);
		}

		System.Collections.IEnumerator AnimateLaserEnd(LineRenderer laser)
		{
			float timeStart = Time.time;
			yield return null;

			var alphaId = Shader.PropertyToID("_Alpha");
			while (true)
			{
				float timedif = Time.time - timeStart;
				// Depending on m_linesFadeAnim, either the width or the material's _Alpha drops
				// linearly; with an end time of 0.2, at 0.05 seconds it is 0.75.
				if (timedif > 0 && !m_linesFadeAnim)
				{
					laser.widthMultiplier = 1.0f - timedif / m_linesEndAnimTime;
				}
				else if (timedif > 0 && m_linesFadeAnim)
				{
					laser.material.SetFloat(alphaId, 1.0f - timedif / m_linesEndAnimTime);
				}

				if (Time.time - timeStart > m_linesEndAnimTime)
				{
					break;
				}
				yield return null;
			}

			// We want to restore the beam width as we end.
			laser.SetPosition(1, Vector3.zero);
			laser.material.SetFloat(alphaId, 1.0f);
		}
	}
}
