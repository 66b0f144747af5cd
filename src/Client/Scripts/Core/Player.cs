/*
 * Drives the local player's avatar by mirroring the attached item's properties and state onto a
 * view from Factory, eight weapon slots, a Camera3d and PlayerMovement, and by turning keyboard
 * and virtual joystick input into movement and fire requests each frame. OnAttachItem subscribes
 * handlers to the item's events and OnDetachItem removes them. A "vehicleId" value rebuilds the
 * view through ChangeView, which also rebuilds the weapons and re-applies the current state.
 * Item_StateChanged switches between the dead, hidden and visible presentation. Update feeds input
 * to the movement, then aims the active weapon and fires it.
 */
using UnityEngine;
using System.Collections.Generic;
using Build3D;
using Core;
using Core.Weapon;
using MMO.Client.Unity;
using MMO.Common;
using Scripts.Core;
using Utils;
using Utils.Joystick;

namespace LevelObjects
{
	/// <summary>
	/// Base behaviour of the characher
	/// </summary>
	public class Player : ItemView
	{
		//#########################################

		private Vector3								m_viewOffset;
		/// <summary>
		/// Refreshed from GameSettings in OnStart and on each onChangeAutoAttack; when true, Update
		/// may fire with no joystick input.
		/// </summary>
		private bool								m_autoAttackEnable = true;
		private AnimController						m_animController = new AnimController();
		/// <summary>
		/// Indexed by the item's weapon slot; Item_ChangeWepon walks item.Weapons.Length, so that
		/// length must not exceed 8. Slot 3 is the fallback active weapon.
		/// </summary>
		private Core.Weapon.WeaponController[]		m_weaponControllers = new Core.Weapon.WeaponController[8];
		private Camera3d							m_camera;
		private PlayerMovement						m_movement = new PlayerMovement();
		private Vector3								m_vOldRequestView;
		private Vector3								m_vCannonStartLocalPos;
		/// <summary>
		/// Time.time of the last pain sound, so UpdateHpView plays pain sounds at least 1.5 s
		/// apart.
		/// </summary>
		private float								m_oldPainSountTime;
		/// <summary>
		/// Throttles CheckAttack to once per 0.1 s, but is stamped only after a failed check, so
		/// while checks succeed CheckAttack runs every frame.
		/// </summary>
		private float								m_oldCheckWeaponTime;

		/// <summary>
		/// The movement controller.
		/// </summary>
		public override Core.IMovementController MovementCtrl {  get { return m_movement; } }
		/// <summary>
		/// Ссылка на камеру игрока
		/// </summary>
		public Camera3d		Camera3d { get { return m_camera; } }
		/// <summary>
		/// Список призов которые игрок не подобрал, но они находяться в активированой зоне подбора
		/// </summary>
		public	List<Weapon>		ActivePickUpBonuses { get; set; }
		/// <summary>
		/// Оружие которое сейчас экипированно
		/// </summary>
		public WeaponController		ActiveWeapon { get; set; }
		/// <summary>
		/// Основная активная камера
		/// </summary>
		public static Camera ActiveCamera { get; set; }

		/// <summary>
		/// Current hp over max hp, e.g. 30 of 120 gives 0.25; it keeps its old value while either
		/// property is missing.
		/// </summary>
		public float		HpProgress { get; private set; }

		//#########################################

		public Player()
		{
		}
		/// <summary>
		/// Вызывается при инициализации объекта
		/// </summary>
		protected override void OnStart()
		{
			m_autoAttackEnable = GameSettings.AutoAttackEnable;
			// Must exist before OnEnterToPickUpArea can record bonuses; until then enter and exit
			// calls are ignored.
			ActivePickUpBonuses = new List<Weapon>();
			m_animController.Init(this);
			base.OnStart();
		}
		/// <summary>
		/// Вызывается после того как привязался объект к Item
		/// </summary>
		protected override void OnAttachItem()
		{
			// Every handler added here has a matching removal in OnDetachItem; keep both lists in
			// step or handlers stay bound to the old item.
			Item.Moved += Item_Moved;
			Item.StateChanged += Item_StateChanged;
			Item.Teleported += Item_Teleported;
			Item.PropertyChanged += Item_PropertyChanged;
			Item.SetProperty += Item_SetProperty;
			Item.OnShowEmoji += Item_OnShowEmoji;
			Item.onItemSynchPos += Item_OnItemSynchPos;
			(Item as MMO.Client.Unity.Items.AvatarItem).onChangeWeapon += Item_ChangeWepon;
			GameSettings.onChangeAutoAttack += OnChangeAutoAttack;
			// Rules are told about the player only after all item handlers are in place.
			Game.Instance.Rules.OnCreatePlayer(this);
		}

		void OnChangeAutoAttack()
		{
			m_autoAttackEnable = GameSettings.AutoAttackEnable;
		}

		void Item_OnItemSynchPos(MMO.Common.NetData.ItemSynchPos obj)
		{
		}

		protected override void OnDetachItem()
		{
			Item.Moved -= Item_Moved;
			Item.StateChanged -= Item_StateChanged;
			Item.Teleported -= Item_Teleported;
			Item.PropertyChanged -= Item_PropertyChanged;
			Item.SetProperty -= Item_SetProperty;
			Item.OnShowEmoji -= Item_OnShowEmoji;
			Item.onItemSynchPos -= Item_OnItemSynchPos;
			
			GameSettings.onChangeAutoAttack -= OnChangeAutoAttack;

			(Item as MMO.Client.Unity.Items.AvatarItem).onChangeWeapon -= Item_ChangeWepon;
		}

		void Item_OnShowEmoji(string emoji)
		{
		}

		#region Item events

		/// <summary>
		/// Dispatches on the property name. Most branches unwrap with "as int?" and .Value, so a
		/// non-int value throws; only "team" logs an error instead.
		/// </summary>
		private void Item_PropertyChanged(MMO.Client.Unity.Item item, string name, object value)
		{
			if (name == "vehicleId")
			{
				int? id = value as int?;
				this.ChangeView(id.Value);
				var veh = StaticDb.Instance.vehicle[id.Value];
				// Maps vehicle speed 0..100 onto 1..8 and truncates, e.g. speed 50 gives 4.5,
				// stored as 4.
				this.MoveSpeed = (int)Lerp(1, 8, veh.speed.Value / 100.0f);

				// The hat is re-applied because ChangeView replaced the view that carried it.
				if (this.Item.Property.ContainsKey("hatId") && m_view != null)
				{
					int? hatId = this.Item.Property["hatId"] as int?;
					this.m_view.SetHat(hatId.Value);
				}
			}
			else if (name == "team")
			{
				int? team = value as int?;
				if (team.HasValue)
					this.OnChangeTeam(team.Value);
				else
					Debug.LogError("Invalid type");
			}
			else if (name == "hp")
			{
				this.UpdateHpView();
			}
			else if (name == "move_speed")
			{
				// Reads the stored property rather than the value argument.
				int? newval = this.Item.Property["move_speed"] as int? ;
				this.MoveSpeed = newval.Value;
			}
			else if (name == "damage_mult")
			{
				int? newval = this.Item.Property["damage_mult"] as int?;
				// Stored as a percentage, e.g. 150 becomes 1.5.
				this.DamageMult = newval.Value / 100.0f;
			}
            else if (name == "parId")
            {
                int? newval = this.Item.Property["parId"] as int?;
                // Id 0 and ids outside the texture array leave the parachute material unchanged.
                if (newval.Value > 0 && newval.Value < Factory.Instance.m_parachuteTextures.Length)
                {
                    Renderer r = m_parachute.GetComponent<Renderer>();
                    // Copying the material first keeps the texture change on this renderer rather
                    // than on the shared material.
                    r.material = new Material(r.material);
                    r.material.SetTexture("_MainTex", Factory.Instance.m_parachuteTextures[newval.Value]);
                }
            }
            else if (name == "hatId")
            {
                if (m_view != null)
                {
                    int? hatId = this.Item.Property["hatId"] as int?;
                    this.m_view.SetHat(hatId.Value);
                }
            }
		}
		/// <summary>
		/// Unclamped: progress above 1 gives values past fMax, e.g. progress 1.5 between 1 and 8
		/// gives 11.5.
		/// </summary>
		private static float Lerp(float fMin, float fMax, float fProgress)
		{
			return fMin + (fMax - fMin) * fProgress;
		}
		/// <summary>
		/// Applies a whole property snapshot with the same effects as the matching
		/// Item_PropertyChanged branches, view first so the hat lands on the new view, and always
		/// ends by refreshing hp.
		/// </summary>
		private void Item_SetProperty(MMO.Client.Unity.Item item)
		{
			if (item.Property.ContainsKey("vehicleId"))
			{
				int? id = this.Item.Property["vehicleId"] as int?;
				this.ChangeView(id.Value);
				var veh = StaticDb.Instance.vehicle[id.Value];
				this.MoveSpeed = (int)Lerp(1,8, veh.speed.Value / 100.0f);

				if (this.Item.Property.ContainsKey("hatId") && m_view != null)
				{
					int? hatId = this.Item.Property["hatId"] as int?;
					this.m_view.SetHat(hatId.Value);
				}
			}
			if (item.Property.ContainsKey("team"))
			{
				this.Item_PropertyChanged(item, "team", item.Property["team"]);
			}
			if (item.Property.ContainsKey("move_speed"))
			{
				int? newval = this.Item.Property["move_speed"] as int?;
				this.MoveSpeed = newval.Value;
			}
			if (item.Property.ContainsKey("damage_mult"))
			{
				int? newval = this.Item.Property["damage_mult"] as int?;
				this.DamageMult = newval.Value / 100.0f;
			}
			this.UpdateHpView();
		}
		
		/// <summary>
		/// The old weapon controllers are destroyed with the old view because they are parented to
		/// its slots; the new view's colliders are all disabled and only its root object gets the
		/// local player layer.
		/// </summary>
		private void ChangeView(int iId)
		{
			// Уничтожить
			if (m_view != null)
			{
				GameObject.Destroy(m_view.gameObject);
				for (int i = 0; i < m_weaponControllers.Length; i++)
				{
					if (m_weaponControllers[i] != null)
					{
						GameObject.Destroy(m_weaponControllers[i].gameObject);
					}
					m_weaponControllers[i] = null;
				}
			}
			// Создать новий
			m_view = Factory.Instance.InstanceTankView(iId, transform);
			m_view.gameObject.layer = Game.LOCAL_PLAYER_LAYER;
			var colliders = m_view.GetComponentsInChildren<Collider>();
			foreach (var item in colliders)
			{
				item.enabled = false;
			}

			m_viewOffset = m_view.transform.localPosition;
			
			// Movement is re-initialised on every view change with this object's
			// CharacterController.
			m_movement.Init(this,GetComponent<CharacterController>());
			// Takes the first entry of Camera.allCameras, so the result depends on which cameras
			// are enabled at this moment.
			ActiveCamera = Camera.allCameras[0];
			// Camera3d is added only on the first call; later view changes keep the existing
			// camera.
			if (gameObject.GetComponent<Camera3d>() == null)
			{
				// Камера(вид из глаз) от 3 лица
				m_camera = gameObject.AddComponent<Camera3d>();
				m_camera.Player = this;
			}
			// Weapons are rebuilt on the new view's slots, then the current state is re-applied so
			// visibility and colliders match it.
			Item_ChangeWepon();
			Item_StateChanged(this.State, this.State);
		}


		void Item_Teleported(MMO.Client.Unity.Item item)
		{
			// Teleports set position and yaw directly, bypassing PlayerMovement.
			transform.position = item.Position;
			transform.rotation = Quaternion.Euler(0, item.Rotation, 0);
		}



		/// <summary>
		/// Создадим/уничтожим Оружия для данного объекта
		/// </summary>
		void Item_ChangeWepon()
		{
			// Without a view there are no weapon slots to attach to.
			if (View == null)
			{
				return;
			}
			// Remembers the active weapon id (-1 for none) so it can be restored after the
			// controllers are recreated.
			int iCurrWeaponId = -1;
			if (ActiveWeapon != null)
			{
				iCurrWeaponId = ActiveWeapon.Id;
			}
			ActiveWeapon = null;
			var item = Item as MMO.Client.Unity.Items.MyItem;
			for (int i = 0; i < item.Weapons.Length; i++)
			{
				// Three cases per slot: an empty slot gaining a weapon is created with a pickup
				// effect; a controller whose weapon is gone is destroyed; otherwise the controller
				// is always recreated, with the effect only when the record id changed. Only that
				// recreate case restores the previous active weapon.
				if (m_weaponControllers[i] == null && item.Weapons[i] != null)
				{
					m_weaponControllers[i] = Instantiate(Factory.Instance.m_weapons[item.Weapons[i].Id]);
					m_weaponControllers[i].Init(item.Weapons[i], this.View.GetWeaponSlot(i), this);
					m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
					m_weaponControllers[i].transform.localPosition = Vector3.zero;
					m_weaponControllers[i].transform.localRotation = Quaternion.identity;
					m_weaponControllers[i].PlayPickupEffect();


				}
				else if (m_weaponControllers[i] != null)
				{
					if (item.Weapons[i] == null)
					{
						GameObject.Destroy(m_weaponControllers[i].gameObject);
						m_weaponControllers[i] = null;
					}
					else
					{
						int oldWepId = m_weaponControllers[i].WeaponRecord.id.Value;
						GameObject.Destroy(m_weaponControllers[i].gameObject);
						m_weaponControllers[i] = null;
						m_weaponControllers[i] = Instantiate(Factory.Instance.m_weapons[item.Weapons[i].Id]);
						m_weaponControllers[i].Init(item.Weapons[i], this.View.GetWeaponSlot(i), this);
						m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
						m_weaponControllers[i].transform.localPosition = Vector3.zero;
						m_weaponControllers[i].transform.localRotation = Quaternion.identity;
						if (m_weaponControllers[i].WeaponRecord.id.Value != oldWepId)
						{
							m_weaponControllers[i].PlayPickupEffect();
						}
						if (iCurrWeaponId >= 0 && m_weaponControllers[i].Id == iCurrWeaponId)
						{
							this.SetActiveWeapon(m_weaponControllers[i]);
						}
					}
					
				}
			}
			if (ActiveWeapon == null)
			{
				// Falls back to slot 3; if that slot is empty, SetActiveWeapon ignores null and
				// ActiveWeapon stays null.
				this.SetActiveWeapon(m_weaponControllers[3]);
			}
		}
		/// <summary>
		/// Флаг того, что игрок произвел выстрел 
		/// </summary>
		/// <param name="bullet"></param>
		public override void OnCastBullet(MMO.Client.Unity.Items.Bullet bullet)
		{
			// Negative slot ids are ignored; ids of 8 or more would index past the array.
			if (bullet.SlotId < 0)
			{
				return;
			}
			if (m_weaponControllers[bullet.SlotId] != null)
			{
				m_weaponControllers[bullet.SlotId].OnCastBullet();
			}
		}

		void Item_Moved(MMO.Client.Unity.Item item, MMO.Common.NetData.ItemMoved moved)
		{
			Vector3 pos = new Vector3(moved.m_position.x, moved.m_position.y, moved.m_position.z);
			// Only draws a 100-unit debug line at the reported position for 2 seconds.
			Debug.DrawLine(pos, pos + new Vector3(0, 100, 0), Color.red, 2.0f);
		}
		/// <summary>
		/// Смена команды
		/// </summary>
		/// <param name="iTeam"></param>
		void OnChangeTeam(int iTeam)
		{
			Game.Instance.Rules.OnCangePlayerTeam(this, iTeam);
		}
		void Item_StateChanged(MMO.Common.EItemStates newState, MMO.Common.EItemStates oldState)
		{
			// Dead
			if (newState == EItemStates.Dead)
			{
				m_animController.SetDead(false);
				
				// Assumes a view exists; ChangeView creates one before it first calls this method.
				m_view.gameObject.SetActive(false);
                m_parachute.gameObject.SetActive(false);

				Collider[] collids = GetComponents<Collider>();
				foreach (var item in collids)
				{
					item.enabled = false;
				}
				// Weapons are destroyed only on a Hide to Dead transition; other transitions into
				// Dead keep them.
				if (oldState == EItemStates.Hide)
				{
					for (int i = 0; i < m_weaponControllers.Length; i++)
					{
						if (m_weaponControllers[i] != null)
						{
							GameObject.Destroy(m_weaponControllers[i].gameObject);
						}
						m_weaponControllers[i] = null;
					}
				}
				m_moveSounds.StopLoop();
			}
			// Hide
			if (newState == EItemStates.Hide)
			{
				m_animController.SetDead(true);
				// Показать Панель гибели
				Game.Instance.OnDeathLocalPlayer();

				for (int i = 0; i < m_weaponControllers.Length; i++)
				{
					if (m_weaponControllers[i] != null)
					{
						m_weaponControllers[i].OnDeath();
					}
				}
				m_moveSounds.StopLoop();
			}
			// Visible
			if (newState == EItemStates.Visible)
			{
				m_animController.SetDead(false);
				m_view.gameObject.SetActive(true);
                // The parachute is shown only while movement is in parachute mode.
                m_parachute.gameObject.SetActive(m_movement.InParachuteMode);

				// Snaps to the item's position so a respawn does not start from the death spot.
				transform.position = Item.Position;
				Collider[] collids = GetComponents<Collider>();
				foreach (var item in collids)
				{
					item.enabled = true;
				}
				// Эффект щита, удаляется через 5 секунд
				Transform t = Instantiate(Factory.Instance.m_respShieldEffect, transform.position, transform.rotation);
				t.parent = transform ;
				// The shield effect is parented to the player and destroyed after 5 seconds.
				EntryPoint.AppEntry.DestroyGameObject(t.gameObject, 5);
				// Recreates controllers, including any destroyed on the way into Dead.
				Item_ChangeWepon();
			}
		}
		
		/// <summary>
		/// Обновим представление hp
		/// </summary>
		private void UpdateHpView()
		{
			// Both keys are required; a max of 0 makes the float division give infinity or NaN.
			if (!Item.Property.ContainsKey("hp.max") || !Item.Property.ContainsKey("hp"))
			{
				return;
			}
			var oldHpProg = HpProgress;
			int? maxHp = this.Item.Property["hp.max"] as int?;
			int? currHp = this.Item.Property["hp"] as int?;
			HpProgress = (float)currHp.Value / maxHp.Value;
			// Plays a pain sound only when hp dropped and 1.5 s have passed; e.g. hits at t=10 and
			// t=11 play one sound, since the timer restarts only when a sound plays.
			if (Time.time - m_oldPainSountTime > 1.5f)
			{
				if (oldHpProg > HpProgress)
				{

					m_oldPainSountTime = Time.time;
					m_painSounds.PlayOnce(true, 0 );
				}
			}
		}

		#endregion

		private void OnControllerColliderHit(ControllerColliderHit hit)
		{
			// Forwards CharacterController hits so movement can react to them.
			m_movement.OnControllerColliderHit(hit);
		}
		/// <summary>
		/// Пересекли активационную зону подбирания призов
		/// </summary>
		/// <param name="weapon"></param>
		public void OnEnterToPickUpArea(Weapon weapon)
		{
			if (ActivePickUpBonuses != null)
			{
				ActivePickUpBonuses.Add(weapon);
			}
		}
		/// <summary>
		/// Вышли из активированой зоны подбирания призов
		/// </summary>
		/// <param name="weapon"></param>
		public void OnExitFromPickUpArea(Weapon weapon)
		{
			if (ActivePickUpBonuses != null)
			{
				// Remove drops one matching entry, so a bonus entered twice stays listed after one
				// exit.
				ActivePickUpBonuses.Remove(weapon);
			}
		}

		void LateUpdate()
		{
			// Movement's late step runs after every Update has issued its requests.
			m_movement.LateUpdate();
		}
		/// <summary>
		/// Сделать активным оружие
		/// </summary>
		public void SetActiveWeapon(WeaponController newWeapon)
		{
			// Опустить старое оружия 
			if (newWeapon == null)
			{
				// Null is ignored. Otherwise the old weapon is unequipped, the new one equipped at
				// the view's active weapon transform, the server notified without a callback, and
				// onChangeActiveWeapon raised; choosing the current weapon again unequips and
				// re-equips it.
				return;
			}
			if (ActiveWeapon != null)
			{
				ActiveWeapon.UnEquipped();
			}
			ActiveWeapon = newWeapon;
			ActiveWeapon.Equipped(View.m_activeWeapon.transform, m_weaponsRayMode.value);
			MMO.Client.Unity.Operations.Cl2Sv_ChangeActiveWeapon.SendRequest(MMO.Client.Unity.NetGame.Instance, newWeapon.Id, null);
			
			if (onChangeActiveWeapon != null)
			{ onChangeActiveWeapon(); }
		}
		/// <summary>
		/// Переключить режим FPS/TPS камеры
		/// </summary>
		/// <returns>TRUE - если активный режим стал equip camera</returns>
		public bool OnChangeViewMode()
		{
			// Sniper mode is enabled only when entering first person with a reticle zoom above 1;
			// the body is hidden in first person and shown otherwise. The return value is the new
			// first person flag.
			m_camera.FirstPersonMode = !m_camera.FirstPersonMode;
			bool bEquip = m_camera.FirstPersonMode;
			if (bEquip && ActiveWeapon != null && ActiveWeapon.WeaponRecord.reticle_zoom.Value > 1.0f)
			{
				// оружие с прицелом - переходим на FPS камеру со снайперским режимом
				m_camera.SetSniperMode(true);
			}
			else
			{
				m_camera.SetSniperMode(false);
			}

			if (!bEquip)
			{
				this.m_view.HideBody(false);
				return false;
			}
			this.m_view.HideBody(true);
			return true;
		}

		public MMO.Common.EItemStates	State { get { return this.Item.State; } }


		//#########################################
		public Core.Weapon.WeaponController[] Weapons
		{
			get
			{
				// Both properties return the same array instance, so callers see and can change
				// the live slots.
				return m_weaponControllers;
			}
		}

		public override WeaponController[] WeaponControllers
		{
			get
			{
				return m_weaponControllers;
			}
		}


		public void Update()
		{
			// Nothing runs until ChangeView has created a view.
			if (this.m_view == null)
			{
				return;
			}

			if (this.State == EItemStates.Dead)
			{
				// While dead, pending joystick sprint and jump presses are cleared so they do not
				// fire after respawn; Hide returns without clearing.
				Joystick.SetValue("sprint", Vector4.zero);
				Joystick.SetValue("jump", Vector4.zero);
				return;
			}
			else
			{
				if (this.State == EItemStates.Hide)
					return;
			}

			bool bSprint = Input.GetAxis("Sprint") > 0.5f;
			bool bJump = Input.GetButtonDown("Jump");
			float fjoyMoveX = Joystick.GetValue("move").x;
			float fjoyMoveZ = Joystick.GetValue("move").y;
			float fjoyAttckX = Joystick.GetValue("attack").x;
			float fjoyAttckZ = Joystick.GetValue("attack").y;
			float fjoyAttckFire = Joystick.GetValue("attack").z;

			
			// Joystick sprint and jump act as one-shot presses: read here, then cleared every
			// frame.
			bSprint |= Joystick.GetValue("sprint").x > 0.0f;
			bJump |= Joystick.GetValue("jump").x > 0.0f;
			Joystick.SetValue("sprint", Vector4.zero);
			Joystick.SetValue("jump", Vector4.zero);

			// Перемещение
			Vector3 vMoveDir = new Vector3(Input.GetAxis("Horizontal") + fjoyMoveX, 0.0f, Input.GetAxis("Vertical") + fjoyMoveZ);
			// бег
			if (bSprint)
			{
				// Sprinting always moves straight forward, ignoring sideways input.
				vMoveDir.x = 0;
				vMoveDir.z = 1;
			}

			// Normalising makes any nonzero input 1 and no input 0, so the stick amount is lost;
			// e.g. stick 0.2 becomes 0.6 while walking and 1 only when sprinting on the ground.
			float fMove = vMoveDir.normalized.magnitude;

			// если мы не в спринте то замедляем
			if (!bSprint || !m_movement.IsGrounded)
			{
				fMove *= 0.6f;
			}

			// получаю направления движения в соответствии с моим направлением
			vMoveDir = transform.rotation * vMoveDir;
			float fRot;
			fRot = Mathf.Atan2(vMoveDir.x, vMoveDir.z);
			// запрос

			m_movement.RequestLoock(ActiveCamera.transform.forward);
			// Look, move, rotate and jump requests are queued before m_movement.Update consumes
			// them, so they must stay before that call.
			m_movement.RequestMove(fMove);
			m_movement.RequestRotate(fRot);
			// The jump sound plays only when movement accepts the jump.
			if (bJump)
			if (m_movement.RequestJump())
			{
				m_jumpSounds.PlayOnce(true, 0);
			}
			
			// Обновление данных о перемщении, выдаёт актуальное положение и скорость
			m_movement.Update();


			// Если на парашюте, то анимация движения не нужна
			if (m_movement.InParachuteMode)
			{
				// While on the parachute the speed animation is zeroed and the character is
				// treated as grounded.
				m_animController.UpdateSpeed(0);
				m_animController.SetGrounded(true);
			}
			else
			{
				// Общие анимации для обоих состояний
				{
					if (m_movement.IsGrounded)
					{
						// The step loop plays only on the ground above a speed of 1.
						if (m_movement.CurrSpeed.magnitude > 1)
						{
							m_moveSounds.StartLoop();
						}
						else
						{
							m_moveSounds.StopLoop();
						}
					}
					else
					{
							m_moveSounds.StopLoop();
					}
					// Bипим анимационние величини
					m_animController.UpdateSpeed(m_movement.CurrSpeed.magnitude); // Скорость передвижения
					m_animController.SetGrounded(m_movement.IsGrounded); // Стоим на земле?
				}
			}
			if (ActiveWeapon != null)
			{
				// узнаем, на какую точку направлена камера
				var r = new Ray(ActiveCamera.transform.position, ActiveCamera.transform.forward);
				RaycastHit hit;
				// Aims along the camera forward up to the weapon range plus 10 on the weapon
				// layers; on a miss the target is that far ahead, e.g. range 50 aims 60 units out.
				bool isHit = Physics.Raycast(r, out hit, ActiveWeapon.Range + 10.0f, m_weaponsRayMode.value);

				if (isHit)
				{
					ActiveWeapon.SetRayTargetPoint(hit.point);
				}
				else
				{
					ActiveWeapon.SetRayTargetPoint(ActiveCamera.transform.position + ActiveCamera.transform.forward * (ActiveWeapon.Range + 10.0f));
				}

				bool bAutoAttack = false;
				// With auto-attack on, a targeting module decides if present; otherwise
				// CheckAttack decides, throttled through m_oldCheckWeaponTime.
				if (m_autoAttackEnable)
				{
					if (ActiveWeapon.TargeringModule != null)
					{
						bAutoAttack = ActiveWeapon.TargeringModule.IsCanAutoAttack();
					}
					else
					{
						if (Time.time - m_oldCheckWeaponTime > 0.1f)
						{
							bAutoAttack = ActiveWeapon.CheckAttack();
							if (!bAutoAttack)
							{
								m_oldCheckWeaponTime = Time.time;
							}
						}
					}
				}
				if (fjoyAttckFire > 0.1f || bAutoAttack)
				{
					// Firing needs the ground and no sprint; otherwise fire is ended even while
					// the trigger is held.
					if (!bSprint && m_movement.IsGrounded)
					{
						ActiveWeapon.BeginFire();
					}
					else
					{
						ActiveWeapon.EndFire(false);
					}
				}
				else
				{
					ActiveWeapon.EndFire(false);
				}
				// Sprinting lowers the weapon: animation item 0, weapon unequipped and step sounds
				// pitched up; releasing sprint re-equips it.
				if (bSprint)
				{
					m_animController.SetItemId(0);
					if (ActiveWeapon.IsEquipped)
					{
						ActiveWeapon.UnEquipped();
					}
					m_moveSounds.Audio.pitch = 1.2f;
				}
				else
				{
					m_moveSounds.Audio.pitch = 1.0f;
					m_animController.SetItemId(ActiveWeapon.AnimationItemId);
					if (!ActiveWeapon.IsEquipped)
					{
						ActiveWeapon.Equipped(View.m_activeWeapon.transform, m_weaponsRayMode.value);
					}
				}
				// Анимация перезарядки
				m_animController.SetReload(ActiveWeapon.IsInReload && ActiveWeapon.BaseWeapon.StorageBulletsCount > 0);
				m_animController.SetFire(ActiveWeapon.IsInFire);

				// Reload animation and sound run only while stored bullets remain.
				if (ActiveWeapon.IsInReload && ActiveWeapon.BaseWeapon.StorageBulletsCount > 0)
				{
					m_reloadSounds.PlayOnce(false, 4);
				}
			}

		}

		/// <summary>
		/// Queries the component on each call instead of using m_camera.
		/// </summary>
		public bool				FPSCamMode { get { return this.GetComponent<Camera3d>().FirstPersonMode; } }

		/// <summary>
		/// Raised at the end of SetActiveWeapon.
		/// </summary>
		public System.Action	onChangeActiveWeapon;


		//#########################################

		public LayerMask			m_cameraCullMode;	// Какие слои НЕ рендерить для локального игрока
		/// <summary>
		/// Serves as the aiming raycast mask in Update and is passed to Equipped.
		/// </summary>
		public LayerMask			m_weaponsRayMode;

		/// <summary>
		/// Looped while moving on the ground, with its pitch raised while sprinting; the other
		/// three are played once.
		/// </summary>
		public SoundLooper			m_moveSounds;
		public SoundLooper			m_painSounds;
		public SoundLooper			m_jumpSounds;
		public SoundLooper			m_reloadSounds;
	}
}
