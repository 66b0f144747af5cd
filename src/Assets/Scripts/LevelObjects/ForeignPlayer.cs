/*
 * Drives the client-side view of another player's avatar from the replicated item it is bound to.
 * ItemView.AttachTo calls OnAttachItem, which subscribes to the item's events and replays the
 * replicated state. Item_SetProperty then builds the label, the tank view, movement and weapons,
 * and sets m_bInited. Update ticks movement, animation flags, the footstep loop, optional AI and
 * the label's team check, while LateUpdate advances movement again. Weapon controllers live in an
 * eight-entry array indexed by the item's weapon slot and are rebuilt whenever the item reports a
 * weapon change or comes back alive.
 */
using System;
using UnityEngine;

using MMO.Client.Unity;

using MMO.Client.Unity.Items;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;

using Core;

using Scripts.Core;

namespace LevelObjects
{
    public class ForeignPlayer : ItemView
    {
        public CharacterController m_charController;
        /// <summary>
        /// Footstep loop: it plays only while the avatar is grounded and moving faster than 1 unit,
        /// and it stops in the air and on death.
        /// </summary>
        public Utils.SoundLooper m_moveSounds;

        /// <summary>
        /// The raw mask value is handed to the active weapon's Equipped call.
        /// </summary>
        public LayerMask m_weaponsRayMode;

        public Transform m_lableAnchore;
        public UI.ObjectLable m_lablePref;
        /// <summary>
        /// Label instance created in Item_SetProperty under the rules' label root; Update destroys
        /// it and sets it to null once the local player is on another team, and from then on the
        /// HP, emoji and state handlers skip it.
        /// </summary>
        private UI.ObjectLable m_lable;

        /// <summary>
        /// Created only when the item is an AI user, and ticked from Update only while the item is
        /// alive.
        /// </summary>
        private AiControll m_aiControll;

        private AnimController m_animController = new AnimController();
        /// <summary>
        /// Exposed through MovementCtrl; it is fed Moved, Jump and LookingTo events and ticked in
        /// both Update and LateUpdate.
        /// </summary>
        ForeignMovement m_movement = new ForeignMovement();

        override public IMovementController MovementCtrl
        {
            get { return m_movement; }
        }

        Quaternion m_vTargetLook;
        public EItemStates State { get { return Item.State; } }

        /// <summary>
        /// Set at the end of Item_SetProperty; until then Item_LookingTo and UpdateHpView return
        /// without touching the weapon, movement or label.
        /// </summary>
        bool m_bInited;
        bool m_bHideFromRadar;
        /// <summary>
        /// Changed through SetActiveWeapon, and set to null at the start of every weapon rebuild.
        /// </summary>
        public Core.Weapon.WeaponController ActiveWeapon { get; set; }
        /// <summary>
        /// One entry per weapon slot of the item, using the same index; null means the slot has no
        /// weapon.
        /// </summary>
        Core.Weapon.WeaponController[] m_weaponControllers = new Core.Weapon.WeaponController[8];
        public override Core.Weapon.WeaponController[] WeaponControllers
        {
            get
            {
                return m_weaponControllers;
            }
        }

        public void AnimateShoot(Bullet bullet)
        {
        }

        /// <summary>
        /// Runs from the base class Start, so the animator is bound to this view before the first
        /// Update.
        /// </summary>
        protected override void OnStart()
        {
            m_animController.Init(this);
        }

        protected override void OnEnd()
        {
            base.OnEnd();
        }

        private void LateUpdate()
        {
            // Movement is initialised in the same setup step that creates m_view, so a null view
            // means movement is not ready yet.
            if (m_view == null)
                return;

            m_movement.LateUpdate();
        }

        /// <summary>
        /// Does nothing while the object is inactive, before the view exists, or while the item is
        /// dead, so a dead avatar keeps its last animation and sound state.
        /// </summary>
        public void Update()
        {
            if (!gameObject.activeInHierarchy)
                return;

            if (m_view == null)
                return;

            if (State == EItemStates.Dead)
                return;

            m_movement.Update();

            if (ActiveWeapon != null)
            {
                m_animController.SetItemId(ActiveWeapon.AnimationItemId);
                // The reload animation shows only when something is left in storage; a reload with
                // 0 stored bullets shows none.
                m_animController.SetReload(ActiveWeapon.IsInReload && ActiveWeapon.BaseWeapon.StorageBulletsCount > 0);
                m_animController.SetFire(ActiveWeapon.IsInFire);
            }
            m_animController.UpdateSpeed(m_movement.CurrSpeed.magnitude);

            if (m_movement.IsGrounded)
            {
                // The magnitude threshold of 1 keeps footsteps silent for small residual
                // velocities.
                if (m_movement.CurrSpeed.magnitude > 1)
                    m_moveSounds.StartLoop();
                else
                    m_moveSounds.StopLoop();
            }
            else
            {
                m_moveSounds.StopLoop();
            }

            // A parachuting avatar counts as not grounded for the animator, even when movement
            // reports it as grounded.
            if (m_movement.IsGrounded && !m_movement.InParachuteMode)
                m_animController.SetGrounded(true);
            else
                m_animController.SetGrounded(false);

            if (m_movement.InParachuteMode)
            {
                // In parachute mode the animator gets zero speed. This call comes after the
                // unconditional UpdateSpeed above, so within one frame this value is the one set
                // last.
                m_animController.UpdateSpeed(0);
            }
            else
            {
                m_animController.UpdateSpeed(m_movement.CurrSpeed.magnitude);
            }

            if (m_aiControll != null && State == EItemStates.Alive)
            {
                m_aiControll.OnUpdate(Time.deltaTime);
            }

            if (m_lable != null)
            {
                // If the local player or its item is missing, the avatar is treated as an ally and
                // keeps its label.
                if (Game.Instance.Rules.LocalPlayer != null && Game.Instance.Rules.LocalPlayer.Item != null
                    && Game.Instance.Rules.LocalPlayer.Item.Team != Item.Team)
                {
                    m_lable.IsEnemy = true;
                    Destroy(m_lable.gameObject);
                    m_lable = null;
                }
                else
                    m_lable.IsEnemy = false;
            }
        }

        /// <summary>
        /// The casts assume the bound item is both an AvatarItem and a ForeignItem. After
        /// subscribing, the state taken from the replication snapshot is replayed as the new state
        /// with the current State as the old one, so an item that is already dead or disappearing
        /// is shown correctly right away.
        /// </summary>
        protected override void OnAttachItem()
        {
            Item.Moved += Item_Moved;
            Item.LookingTo += Item_LookingTo;
            Item.StateChanged += Item_StateChanged;
            Item.Teleported += Item_Teleported;
            Item.SetProperty += Item_SetProperty;
            Item.VisibilityChanged += Item_VisibilityChanged;
            Item.PropertyChanged += Item_PropertyChanged;
            Item.OnShowEmoji += Item_OnShowEmoji;
            Item.onJump += Item_OnJump;

            (Item as MMO.Client.Unity.Items.AvatarItem).onChangeWeapon += Item_ChangeWepon;
            (Item as MMO.Client.Unity.Items.AvatarItem).onChangeActiveWeapon += Item_ChangeActiveWeapon;

            var replicationData = (Item as MMO.Client.Unity.Items.ForeignItem).Replication as MMO.Common.NetData.ItemReplicationSnapshot;
            byte itemState = replicationData.m_state;
            Item_StateChanged((EItemStates)itemState, State);
        }

        /// <summary>
        /// Unsubscribes the same set of handlers that OnAttachItem added; the null check covers
        /// detaching when no item is bound.
        /// </summary>
        protected override void OnDetachItem()
        {
            if (Item == null)
                return;
            Item.Moved -= Item_Moved;
            Item.LookingTo -= Item_LookingTo;
            Item.StateChanged -= Item_StateChanged;
            Item.Teleported -= Item_Teleported;
            Item.SetProperty -= Item_SetProperty;
            Item.VisibilityChanged -= Item_VisibilityChanged;
            Item.PropertyChanged -= Item_PropertyChanged;
            Item.OnShowEmoji -= Item_OnShowEmoji;
            Item.onJump -= Item_OnJump;

            (Item as MMO.Client.Unity.Items.AvatarItem).onChangeWeapon -= Item_ChangeWepon;
            (Item as MMO.Client.Unity.Items.AvatarItem).onChangeActiveWeapon -= Item_ChangeActiveWeapon;
        }
        /// <summary>
        /// Applies a single changed property. For example, damage_mult 150 gives DamageMult 1.5,
        /// and move_speed is stored unchanged.
        /// </summary>
        void Item_PropertyChanged(MMO.Client.Unity.Item item, string strName, object value)
        {
            if (strName == "hp")
            {
                UpdateHpView();
            }
            else if (strName == "move_speed")
            {
                int? tmpMoveSpeed = Item.Property["move_speed"] as int?;
                MoveSpeed = tmpMoveSpeed.Value;
            }
            else if (strName == "damage_mult")
            {
                int? tmpDamageMult = Item.Property["damage_mult"] as int?;
                DamageMult = (float)tmpDamageMult.Value / 100;
            }
            else if (strName == "parId")
            {
                int? tmpParachute = Item.Property["parId"] as int?;
                // Only indices from 1 to one less than the texture count change the parachute; 0
                // or an index out of range leaves the current material as it is.
                if (tmpParachute.Value > 0 && tmpParachute.Value < Factory.Instance.m_parachuteTextures.Length)
                {
                    Renderer r = m_parachute.GetComponent<Renderer>();
                    // The material is copied first, so the new texture affects only this avatar's
                    // parachute and not the shared material.
                    r.material = new Material(r.material);
                    r.material.SetTexture("_MainTex", Factory.Instance.m_parachuteTextures[tmpParachute.Value]);
                }
            }
        }
        /// <summary>
        /// Forwards a fired bullet to the controller in its slot; a negative slot or an empty slot
        /// is ignored.
        /// </summary>
        public override void OnCastBullet(MMO.Client.Unity.Items.Bullet bullet)
        {
            if (bullet.SlotId < 0)
                return;
            if (m_weaponControllers[bullet.SlotId] != null)
            {
                m_weaponControllers[bullet.SlotId].OnCastBullet();
            }
        }
        /// <summary>
        /// Compares the item's weapons with the controllers slot by slot. A new weapon is
        /// instantiated from the factory prefab for its Id, initialised and parented to the view's
        /// slot with a zero local pose. A removed weapon is destroyed. A slot filled on both sides
        /// is always destroyed and recreated. ActiveWeapon is cleared first, so SetActiveWeapon
        /// does not call UnEquipped on a controller that is about to be destroyed. It is set again
        /// only when a newly created controller's Id equals ActiveWeaponId.
        /// </summary>
        void Item_ChangeWepon()
        {
            if (View == null)
                return;

            // Nullable: when no weapon is active, every equality and >= comparison below is false,
            // so no weapon gets equipped.
            int? activeWeapon = (this.Item as MMO.Client.Unity.Items.AvatarItem).ActiveWeaponId;
            ActiveWeapon = null;

            MMO.Client.Unity.Items.ForeignItem av = Item as MMO.Client.Unity.Items.ForeignItem;

            for (int i = 0; i < av.Weapons.Length; ++i)
            {
                //если там нет, но теперь вещь появилась
                if (m_weaponControllers[i] == null && av.Weapons[i] != null)
                {
                    m_weaponControllers[i] = Instantiate<Core.Weapon.WeaponController>(Factory.Instance.m_weapons[av.Weapons[i].Id]);
                    m_weaponControllers[i].Init(av.Weapons[i], View.GetWeaponSlot(i), this);

                    m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
                    m_weaponControllers[i].transform.localPosition = Vector3.zero;
                    m_weaponControllers[i].transform.localRotation = Quaternion.identity;

                    if (m_weaponControllers[i].Id == activeWeapon)
                    {
                        SetActiveWeapon(m_weaponControllers[i]);
                    }
                }
                else
                    //там что-то было
                    if (m_weaponControllers[i] != null)
                    {
                        //но сейчас ничего нет
                        if (av.Weapons[i] == null)
                        {
                            Destroy(m_weaponControllers[i].gameObject);
                            m_weaponControllers[i] = null;
                        }
                        else//там что-то стало что-то другое
                        {
                            Destroy(m_weaponControllers[i].gameObject);
                            m_weaponControllers[i] = null;

                            m_weaponControllers[i] = Instantiate<Core.Weapon.WeaponController>(Factory.Instance.m_weapons[av.Weapons[i].Id]);
                            m_weaponControllers[i].Init(av.Weapons[i], View.GetWeaponSlot(i), this);

                            m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
                            m_weaponControllers[i].transform.localPosition = Vector3.zero;
                            m_weaponControllers[i].transform.localRotation = Quaternion.identity;

                            if (activeWeapon >= 0)
                            {
                                if (m_weaponControllers[i].Id == activeWeapon)
                                {
                                    SetActiveWeapon(m_weaponControllers[i]);
                                }
                            }
                        }
                    }
            }
        }
        /// <summary>
        /// Emoji appear only over teammates of the local avatar, and only while their label still
        /// exists.
        /// </summary>
        void Item_OnShowEmoji(string emoji)
        {
            if (MMO.Client.Unity.NetGame.Instance.Avatar == null || Item == null)
                return;
            if (MMO.Client.Unity.NetGame.Instance.Avatar.Team == Item.Team)
                if (m_lable != null)
                    m_lable.OnShowEmoji(emoji);
        }
        void Item_VisibilityChanged(MMO.Client.Unity.Item item, bool bIsVisible)
        {
            // Shows or hides the whole object, children included; Unity does not call Update on an
            // inactive object.
            gameObject.SetActive(bIsVisible);
        }

        /// <summary>
        /// Main setup, which the item triggers once its properties are available. The order
        /// matters: m_view has to exist before the state replay and the weapon rebuild, because
        /// both use View. m_bInited is set before UpdateHpView, which runs last.
        /// </summary>
        void Item_SetProperty(MMO.Client.Unity.Item item)
        {
            m_lable = UnityEngine.Object.Instantiate(m_lablePref);
            m_lable.Anchore = m_lableAnchore;
            m_lable.transform.SetParent(Game.Instance.Rules.m_lablesRoot.transform,false);

            if (m_lable != null)
            {
                // Server-side AI users get no name; all others get their Name property localised.
                if (!item.IsServerAiUser)
                    m_lable.m_name.text = Game.Instance.LocalizeString(item.Property[ItemPropertiesName.Name] as string);
                else
                    m_lable.m_name.text = string.Empty;
            }

            if (Item.IsAiUser)
                m_aiControll = new AiControll(this);

            // vehicleId is required; it selects the tank view built under this transform.
            int? vehicleId = Item.Property["vehicleId"] as int?;
            m_view = Factory.Instance.InstanceTankView(vehicleId.Value, transform);

            m_movement.Init(this, GetComponent<CharacterController>());
            m_bInited = true;

            Vec4 col0 = Item.Property["c0"] as Vec4;
            Vec4 col1 = Item.Property["c1"] as Vec4;

            // Replays the current state with the same old and new values, so an alive avatar shows
            // its new view and label and turns its colliders on.
            Item_StateChanged(State, State);

            Item_ChangeWepon();

            // Optional properties are applied only when present, using the same conversions as
            // Item_PropertyChanged.
            if (item.Property.ContainsKey("hatId"))
            {
                int? hatId = Item.Property["hatId"] as int?;
                m_view.SetHat(hatId.Value);
            }

            if (item.Property.ContainsKey("move_speed"))
            {
                int? tmpMoveSpeed = Item.Property["move_speed"] as int?;
                MoveSpeed = tmpMoveSpeed.Value;
            }

            if (item.Property.ContainsKey("damage_mult"))
            {
                int? tmpDamageMult = Item.Property["damage_mult"] as int?;
                DamageMult = (float)tmpDamageMult.Value / 100;
            }

            if (item.Property.ContainsKey("parId"))
            {
                int? tmpParachute = Item.Property["parId"] as int?;
                if (tmpParachute.Value > 0 && tmpParachute.Value < Factory.Instance.m_parachuteTextures.Length)
                {
                    Renderer r = m_parachute.GetComponent<Renderer>();
                    r.material = new Material(r.material);
                    r.material.SetTexture("_MainTex", Factory.Instance.m_parachuteTextures[tmpParachute.Value]);
                }
            }

            // An item with a static position has its Rigidbody removed so physics does not move
            // it.
            if (Item.IsStaticPos)
            {
                Rigidbody r = gameObject.GetComponent<Rigidbody>();
                Destroy(r);
            }

            UpdateHpView();
        }

        void Item_Teleported(MMO.Client.Unity.Item item)
        {
            // Places the avatar 0.25 plus FlyHeigth above the item's position, for example 2.25
            // when FlyHeigth is 2, and turns it to the item's yaw in degrees.
            transform.position = item.Position + new Vector3(0, 0.25f + FlyHeigth, 0);
            transform.rotation = Quaternion.Euler(0, item.Rotation, 0);
        }

        void Item_Moved(MMO.Client.Unity.Item item, ItemMoved moved)
        {
            // Moves that arrive before the view is built are dropped.
            if (m_view != null)
                m_movement.OnItemMoved(moved);
        }
        private void Item_OnJump()
        {
            m_movement.OnItemJump();
        }
        private void Item_LookingTo(MMO.Client.Unity.Item item, Vector3 point)
        {
            if (!m_bInited)
                return;

            if (ActiveWeapon != null)
            {
                // Weapon range is bullet lifetime times speed. For example, 2 s at 50 gives 100,
                // so the ray target becomes the point scaled by 100.
                float tmpDis = ActiveWeapon.BaseWeapon.BulletLifeTime.Value * ActiveWeapon.BaseWeapon.BulletSpeed.Value;
                ActiveWeapon.SetRayTargetPoint(point * tmpDis);
            }
            m_movement.RequestLoock(point);
        }

        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            m_movement.OnControllerColliderHit(hit);
        }

        /// <summary>
        /// Activates the first controller whose Id matches; if none matches, ActiveWeapon stays as
        /// it was.
        /// </summary>
        void Item_ChangeActiveWeapon(int newWeaponId)
        {
            for (int i = 0; i < m_weaponControllers.Length; ++i)
            {
                if (m_weaponControllers[i] != null)
                    if (m_weaponControllers[i].Id == newWeaponId)
                    {
                        SetActiveWeapon(m_weaponControllers[i]);
                        break;
                    }
            }
        }

        /// <summary>
        /// Unequips the current weapon, then equips the new one at the view's active-weapon
        /// transform; newWeapon must not be null.
        /// </summary>
        void SetActiveWeapon(Core.Weapon.WeaponController newWeapon)
        {
            if (ActiveWeapon != null)
            {
                ActiveWeapon.UnEquipped();
            }
            ActiveWeapon = newWeapon;
            ActiveWeapon.Equipped(View.m_activeWeapon.transform, m_weaponsRayMode.value);
        }
        /// <summary>
        /// Dead hides the label and view, turns colliders off and stops footsteps; weapons are
        /// destroyed only when the previous state was Disapearing. Disapearing starts the death
        /// animation and calls OnDeath on each weapon. Alive shows everything again, refreshes HP,
        /// rebuilds the weapons and turns colliders back on. The last two states act only once the
        /// view exists.
        /// </summary>
        void Item_StateChanged(EItemStates newState, EItemStates oldState)
        {
            if (newState == EItemStates.Dead)
            {
                if (m_lable != null)
                    m_lable.gameObject.SetActive(false);

                if (m_view != null)
                {
                    m_view.gameObject.SetActive(false);
                }

                var allColls = GetComponents<Collider>();
                foreach (var col in allColls)
                    col.enabled = false;

                if (oldState == EItemStates.Disapearing)
                {
                    for (int i = 0; i < m_weaponControllers.Length; ++i)
                    {
                        if (m_weaponControllers[i] != null)
                        {
                            Destroy(m_weaponControllers[i].gameObject);
                        }
                        m_weaponControllers[i] = null;
                    }
                }

                m_moveSounds.StopLoop();
            }

            if (newState == EItemStates.Disapearing)
            {
                if (m_view != null)
                {
                    if (m_lable != null)
                        m_lable.gameObject.SetActive(false);

                    m_animController.SetDead(true);

                    for (int i = 0; i < m_weaponControllers.Length; ++i)
                    {
                        if (m_weaponControllers[i] != null)
                        {
                            m_weaponControllers[i].OnDeath();
                        }
                    }
                }
            }
            if (newState == EItemStates.Alive)
            {
                if (m_view != null)
                {
                    if (m_lable != null)
                        m_lable.gameObject.SetActive(true);

                    m_animController.SetDead(false);
                    m_view.gameObject.SetActive(true);

                    UpdateHpView();
                    Item_ChangeWepon();

                    var allColls = GetComponents<Collider>();
                    foreach (var col in allColls)
                        col.enabled = true;
                }
            }
        }
        /// <summary>
        /// Sets the label's HP bar to hp divided by hp.max, for example 75 of 100 gives 0.75; both
        /// properties must be present.
        /// </summary>
        private void UpdateHpView()
        {
            if (!m_bInited)
                return;
            if (m_lable == null)
                return;
            int? maxHp = Item.Property["hp.max"] as int?;
            int? currHp = Item.Property["hp"] as int?;

            m_lable.SetHpProgress(currHp.Value / (float)maxHp.Value);
        }
    }
}
