/*
 * Sells a random vehicle through a box-mixing animation followed by a pick among several thimbles.
 * OnStartBuy sends TryBuyVehicle and starts MixAnimation at the same time. The state then advances
 * START → MIXED → MIXED_SUCCESS (set by the server callback) → WAIT_SELECT (set by the coroutine)
 * → SELECTED (set when the player picks). After a pick, AnimateSelection places an effect and then
 * the won tank under the chosen pivot, and Update spins that tank. A failed request, like each
 * re-enable, goes through OnEnable, which returns everything to START.
 */
using UnityEngine;
using System.Collections;
using Reseption;
using MMO.Common;
using MMO.Common.Operations;
using LevelObjects;
using MMO.Client.Unity.Operations;
using UnityEngine.UI;

namespace UI
{
    public class BuyVehicleDlg : MonoBehaviour
    {
        public enum EState
        {
            START,
            MIXED,
            MIXED_SUCCESS,
            WAIT_SELECT,
            SELECTED
        }

        public SelectCharacterScreen m_root;
        public Button m_buyBtn;
        public Transform m_playBtn;
        public Animator m_boxAnimator;
        public Transform[] m_pivots;
        public Transform[] m_thimble;

        public Transform m_selectionEffect;

        /// <summary>
        /// Both OpBuyVehicleResult and MixAnimation write this field, and OnSelect acts only in
        /// WAIT_SELECT. That order ensures m_vehicleId has been set before any selection happens.
        /// </summary>
        EState m_state;

        TankView m_view;

        int m_vehicleId;

        /// <summary>
        /// The effect is kept so OnEnable can destroy it at once on reset, instead of waiting for
        /// its 40-second timed destroy.
        /// </summary>
        Transform m_effect;

        public BuyVehicleDlg()
        {
        }

        public void OnStartBuy()
        {
            m_buyBtn.gameObject.SetActive(false);
            m_playBtn.gameObject.SetActive(false);

            m_state = EState.MIXED;

            // The request is sent before the animation starts. Its result arrives in
            // OpBuyVehicleResult, which either moves the state to MIXED_SUCCESS or resets the
            // dialog.
            RcClient.Instance.Rc.TryBuyVehicle(-1, string.Empty, string.Empty, string.Empty, OpBuyVehicleResult);

            m_boxAnimator.SetTrigger("mix");
            StartCoroutine(MixAnimation());
        }

        /// <summary>
        /// iId is 1-based: m_thimble and m_pivots are indexed with iId - 1, so 1 maps to element 0.
        /// Taps after the first are ignored, because the state leaves WAIT_SELECT.
        /// </summary>
        public void OnSelect(int iId)
        {
            if (m_state != EState.WAIT_SELECT)
                return;

            m_state = EState.SELECTED;
            m_boxAnimator.SetInteger("select", iId);
            StartCoroutine(AnimateSelection(iId));
        }

        IEnumerator AnimateSelection(int iId)
        {
            Transform thimble = m_thimble[iId - 1];
            if (m_selectionEffect != null)
            {
                m_effect = Instantiate(m_selectionEffect, thimble.position, thimble.rotation);
                m_effect.localScale = new Vector3(6, 6, 6);
                m_effect.parent = transform;
                EntryPoint.AppEntry.DestroyGameObject(m_effect.gameObject, 40f);
            }

            // The effect appears first, and the tank follows after 0.1 s. The play button appears
            // one second after the tank.
            yield return new WaitForSeconds(0.1f);

            Transform parent = m_pivots[iId - 1];
            m_view = Factory.Instance.InstanceTankView(m_vehicleId, parent);
            m_view.transform.localScale = Vector3.one;
            m_view.EnableParticles(false);

            yield return new WaitForSeconds(1.0f);

            m_playBtn.gameObject.SetActive(true);
        }

        IEnumerator MixAnimation()
        {
            // Mixing lasts at least two seconds even when the server answers sooner. After that
            // the coroutine checks the state once per frame until the success flag appears.
            yield return new WaitForSeconds(2.0f);

            while (true)
            {
                yield return null;

                if (m_state == EState.MIXED_SUCCESS)
                {
                    m_boxAnimator.SetTrigger("idle");
                    // The coroutine waits one frame after the idle trigger before it allows a
                    // selection.
                    yield return null;

                    m_state = EState.WAIT_SELECT;
                    break;
                }
            }

        }

        public void OpBuyVehicleResult(IOperationHandler handler, EOpRet retCode)
        {
            TryBuyVehicle.Handler buy = handler as TryBuyVehicle.Handler;
            // A non-Ok code or a false m_bSuccess stops both coroutines and calls OnEnable, which
            // shows the buy button again so the player can retry.
            if (retCode == EOpRet.Ok && buy.Response.m_bSuccess)
            {
                m_vehicleId = buy.Response.m_iVehicleId;
                m_state = EState.MIXED_SUCCESS;
            }
            else
            {
                StopAllCoroutines();
                OnEnable();
            }
        }

        /// <summary>
        /// Both triggers are reset before idle is set, so a pending "mix" cannot fire after a
        /// reset. "select" returns to 0, and any leftover effect or tank is destroyed at once.
        /// </summary>
        void OnEnable()
        {

            m_state = EState.START;
            m_boxAnimator.ResetTrigger("idle");
            m_boxAnimator.ResetTrigger("mix");
            m_boxAnimator.SetTrigger("idle");
            m_boxAnimator.SetInteger("select", 0);

            m_playBtn.gameObject.SetActive(false);
            m_buyBtn.gameObject.SetActive(true);

            if (m_effect != null)
            {
                EntryPoint.AppEntry.DestroyGameObject(m_effect.gameObject, 0f);
            }
            m_effect = null;

            if (m_view != null)
            {
                EntryPoint.AppEntry.DestroyGameObject(m_view.gameObject, 0f);
            }
            m_view = null;
        }

        void Update()
        {
            if (m_view != null)
            {
                // The tank turns 40 degrees per second around Y, independent of frame rate. At 60
                // fps that is about 0.67 degrees per frame.
                m_view.transform.localRotation = m_view.transform.localRotation * Quaternion.Euler(0, 40 * Time.deltaTime, 0);
            }
        }
    }
}
