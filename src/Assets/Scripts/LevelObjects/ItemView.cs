/*
 * Base Unity view for a network item. AttachTo unbinds the previous item and binds the new one,
 * calling the OnDetachItem and OnAttachItem hooks and the matching public callbacks. The Unity
 * Start, OnDestroy and OnCollisionEnter messages are forwarded to virtual hooks. The item's
 * interactor events create InteractorView children and remove them by instance id. LightingArea,
 * declared in the same file, blends the ambient ground colour in and out when the camera's focus
 * point comes within a radius of it.
 */
using System.Collections.Generic;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using Core.Weapon;
using MMO.Client.Unity.Behaviours;
using UnityEngine;
using System;

namespace LevelObjects
{
    public class ItemView : MMO.Client.Unity.Items.ItemView
    {
        /// <summary>
        /// Parachute object switched on and off by SetParachuteMode.
        /// </summary>
        public Transform m_parachute;

        /// <summary>
        /// Stays null until a subclass builds it.
        /// </summary>
        protected TankView m_view;

        /// <summary>
        /// Extra height that ForeignPlayer adds when it places a teleported item.
        /// </summary>
        public float FlyHeigth
        {
            get;
            set;
        }

        public float DamageMult { get; set; }

        public float MoveSpeed { get; protected set; }

        public TankView View { get { return m_view; } }

        virtual public float DestroyDelay
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Null here, while SetParachuteMode dereferences it, so any subclass that uses parachutes
        /// must override this.
        /// </summary>
        virtual public Core.IMovementController MovementCtrl
        {
            get
            {
                return null;
            }
        }

        virtual public Core.Weapon.WeaponController[] WeaponControllers
        {
            get
            {
                return null;
            }
        }

        void Start()
        {
            OnStart();
        }

        void OnDestroy()
        {
            // Detaching after OnEnd unsubscribes the item's events, so the item no longer calls
            // into a destroyed view.
            OnEnd();
            AttachTo(null);
        }

        void OnCollisionEnter(Collision col)
        {
            OnCollision(col);
        }

        /// <summary>
        /// The old item is always unbound first, so attaching the same item again does not add
        /// duplicate handlers. Item is assigned before OnAttachItem so the hook can read it, and
        /// the interactor handlers are added after the hooks. Passing null just leaves the view
        /// unbound.
        /// </summary>
        public void AttachTo(MMO.Client.Unity.Item item)
        {
            if (Item != null)
            {
                Item.AddInteractor -= OnAddInteractor;
                Item.RemoveInteractor -= OnRemoveInteractor;
                this.OnDetachItem();
                if (onDetachItem != null)
                    onDetachItem();
            }

            if (item != null)
            {
                this.Item = item;
                this.OnAttachItem();
                if (onAttachItem != null)
                    onAttachItem();

                Item.AddInteractor += OnAddInteractor;
                Item.RemoveInteractor += OnRemoveInteractor;
            }
            else
                this.Item = null;
        }

        public virtual void SetParachuteMode(bool enable)
        {
            MovementCtrl.SetParachuteMode(enable);
            m_parachute.gameObject.SetActive(enable);
        }

        public virtual void HideFromRadar(bool bHide)
        {

        }
        public virtual void OnCastBullet(MMO.Client.Unity.Items.Bullet bullet)
        {
        }

        protected virtual void OnAddInteractor(MMO.Client.Unity.Item item, int interactorId, int iInstanceId)
        {
            // The factory spawns the interactor under this transform, which is where
            // OnRemoveInteractor looks for it.
            Factory.Instance.InstanceInteractor(interactorId, iInstanceId, transform);
        }

        protected virtual void OnRemoveInteractor(MMO.Client.Unity.Item item, int iInstanceId)
        {
            // Checks only direct children and destroys, with no delay, each InteractorView whose
            // InstanceId matches; the child count is read once before the loop.
            for (int i = transform.childCount, j = 0; j < i; ++j)
            {
                InteractorView tmpInteractor = transform.GetChild(j).GetComponent<InteractorView>();
                if (tmpInteractor != null && tmpInteractor.InstanceId == iInstanceId)
                {
                    EntryPoint.AppEntry.DestroyGameObject(tmpInteractor.gameObject, 0f);
                }
            }
        }

        virtual protected void OnAttachItem()
        {
        }

        virtual protected void OnDetachItem()
        {
        }

        virtual protected void OnCollision(Collision col)
        {
        }

        virtual protected void OnStart()
        {
        }

        virtual protected void OnUpdate()
        {
        }

        virtual protected void OnEnd()
        {
        }

        /// <summary>
        /// Invoked after the matching OnAttachItem or OnDetachItem hook, if any listener is
        /// assigned.
        /// </summary>
        public System.Action onAttachItem;
        public System.Action onDetachItem;
    }

    public class LightingArea : MonoBehaviour
    {
        public float m_fRadius;
        public Color m_color;
        public float m_fChangeTime;

        /// <summary>
        /// m_bActive records whether the camera's focus point is inside the radius. m_startColor
        /// saves the ambient colour at enable time so it can be restored.
        /// </summary>
        bool m_bActive;
        Color m_startColor;

        private void OnEnable()
        {
            if (!m_bActive)
                m_startColor = RenderSettings.ambientGroundColor;

            StartCoroutine(CheckDist());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Waits one frame, then every 0.05 s lerps from the current ambient colour toward c. With
        /// m_fChangeTime 1, about 0.5 s in, progress is about 0.5; the added 0.01 prevents a
        /// division by zero when the time is 0. It stops once progress passes 1, or as soon as
        /// m_bActive no longer equals the flag it was started with, which lets a newer transition
        /// take over.
        /// </summary>
        System.Collections.IEnumerator FillNewColor(Color c, bool bActive)
        {
            yield return null;

            bool bCurrActive = bActive;

            float fStartTime = Time.time;
            Color start = RenderSettings.ambientGroundColor;
            while (true)
            {
                yield return new WaitForSeconds(0.05f);

                float fProgress = (Time.time - fStartTime)/(m_fChangeTime+0.01f);
                RenderSettings.ambientGroundColor = Color.Lerp(start, c, fProgress>1?1:fProgress);
                if (fProgress > 1)
                    break;
                if (m_bActive != bActive)
                    break;
            }
        }

        /// <summary>
        /// Once a second it measures the horizontal distance from the object to a point 25 units in
        /// front of the main camera. A blend starts only when that distance crosses the radius:
        /// toward m_color on the way in, and back to the start colour on the way out.
        /// </summary>
        System.Collections.IEnumerator CheckDist()
        {
            yield return null;

            while (true)
            {
                yield return new WaitForSeconds(1f);
                Vector3 vCamPos = UnityEngine.Camera.main.transform.position + Camera.main.transform.forward * 25;
                Vector3 vObjPos = transform.position;
                vCamPos.y = 0;
                vObjPos.y = 0;

                float fDist = Vector3.Distance(vCamPos, vObjPos);

                if (fDist < m_fRadius && m_bActive == false)
                {
                    m_bActive = true;
                    StartCoroutine(FillNewColor(m_color, m_bActive));
                }
                else if (fDist >= m_fRadius && m_bActive == true)
                {
                    m_bActive = false;
                    StartCoroutine(FillNewColor(m_startColor, m_bActive));
                }
            }
        }
    }
}
