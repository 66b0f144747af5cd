/*
 * Shows a timed sale banner for one of two IAP packs, picked by m_packType. Visibility is driven
 * by a CanvasGroup rather than by deactivating the object. OnEnable hides the banner, looks up the
 * pack's price, and shows the banner while the account's age is within the pack's window.
 * AnimateTimer then updates the countdown every second and hides the banner when the window ends.
 * A successful purchase stores the response's vehicle id as the hat, and the preview on m_root is
 * rebuilt.
 */
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common.Operations;
using Reseption;
using System.Collections;
using Utils;


using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StarterPackBanner : MonoBehaviour
    {
        public SelectCharacterScreen m_root;
        public Text m_price;
        public Text m_time;
        public CanvasGroup m_canvasGroup;
        public ESalePackType m_packType;
        private IAP m_inapp;

        /// <summary>
        /// Length of one sale window in seconds, which is 24 hours; the second pack uses three of
        /// these.
        /// </summary>
        static int s_promoTime = 24 * 60 * 60;
        string m_productName = IAP.Instance.STARTER_PACK;

        /// <summary>
        /// Subscribes OnCompeteBuy to IAP's completion event before starting the purchase of the
        /// pack chosen in OnEnable.
        /// </summary>
        public void OnPressBuy()
        {
            m_inapp.onOperationComplete += OnCompeteBuy;
            m_inapp.TryBuy(m_productName);
        }

        /// <summary>
        /// Only Cl2Sv_BuyGolds handlers with a successful response count. The hat id comes from the
        /// response's m_iVehicleId, and the preview is rebuilt so the hat shows on it.
        /// </summary>
        void OnCompeteBuy(MMO.Common.IOperationHandler handler)
        {
            var buyHandler = handler as Cl2Sv_BuyGolds.Handler;
            if (buyHandler != null)
            {
                if (buyHandler.Response.m_bSuccess)
                {
                    Core.LocalStorage.Instance.m_hatId = buyHandler.Response.m_iVehicleId;
                    Core.LocalStorage.Instance.Save();

                    m_root.ChangePreviewTank(m_root.SelectedVehicle);

                    m_canvasGroup.alpha = 0.0f;
                }
            }
        }

        void OnEnable()
        {
            m_canvasGroup.alpha = 0;
            m_canvasGroup.blocksRaycasts = false;
            m_canvasGroup.interactable = false;

            // A starter banner with an item whose custom_item_id is 37 returns here while still
            // hidden, and the countdown coroutine is never started.
            foreach (var item in RcClient.Instance.Rc.Items)
            {
                if (m_packType == ESalePackType.STARTER && item.custom_item_id.Value == 37)
                    return;
            }

            if (m_packType == ESalePackType.STARTER)
            {
                m_productName = IAP.Instance.STARTER_PACK;
            }
            else
            {
                m_productName = IAP.Instance.FREEDOM_PACK;
            }

            // If IAP is not initialised yet, the price label is filled in by a callback when
            // initialization succeeds.
            m_inapp = IAP.Instance;
            if (m_inapp.Inited)
            {
                m_price.text = m_inapp.GetPrice(m_productName);
            }
            else
            {
                m_inapp.onInitComplite += (sucess)=>{
                    if (sucess)
                        m_price.text = m_inapp.GetPrice(m_productName);
                };
            }

            // The account age is AccountCreateSecondsTime plus the seconds since login. The
            // starter pack shows while the age is under 86400 seconds, for example at an age of
            // 86000 with 400 seconds left.
            if (m_packType == ESalePackType.STARTER)
            {
                int currTime = (int)(Time.time - RcClient.Instance.Rc.LoginTime);
                if (s_promoTime > RcClient.Instance.Rc.AccountCreateSecondsTime + currTime)
                {
                    m_canvasGroup.alpha = 1;
                    m_canvasGroup.blocksRaycasts = true;
                    m_canvasGroup.interactable = true;
                }
            }
            else
            {
                // The other pack shows only while the age is strictly between 86400 and 259200
                // seconds.
                int currTime = (int)(Time.time - RcClient.Instance.Rc.LoginTime);
                if (s_promoTime < RcClient.Instance.Rc.AccountCreateSecondsTime + currTime && s_promoTime * 3 > RcClient.Instance.Rc.AccountCreateSecondsTime + currTime)
                {
                    m_canvasGroup.alpha = 1;
                    m_canvasGroup.blocksRaycasts = true;
                    m_canvasGroup.interactable = true;
                }
            }

            // The coroutine runs whether or not the banner was made visible above, so the
            // countdown text is kept up to date in both cases.
            StartCoroutine(AnimateTimer());
        }

        /// <summary>
        /// Each second it recomputes the account age, hides the banner and stops once the window
        /// end is passed, and otherwise writes the remaining seconds through Time2Str.
        /// </summary>
        IEnumerator AnimateTimer()
        {
            while (true)
            {
                int currTimeDiff = (int)(Time.time - RcClient.Instance.Rc.LoginTime);
                if (m_packType == ESalePackType.STARTER)
                {
                    if (s_promoTime < RcClient.Instance.Rc.AccountCreateSecondsTime + currTimeDiff)
                    {
                        m_canvasGroup.alpha = 0;
                        m_canvasGroup.blocksRaycasts = false;
                        m_canvasGroup.interactable = false;
                        break;
                    }
                    m_time.text = Time2Str(s_promoTime - (RcClient.Instance.Rc.AccountCreateSecondsTime + currTimeDiff));
                }
                else
                {
                    if (s_promoTime * 3 < RcClient.Instance.Rc.AccountCreateSecondsTime + currTimeDiff)
                    {
                        m_canvasGroup.alpha = 0;
                        m_canvasGroup.blocksRaycasts = false;
                        m_canvasGroup.interactable = false;
                        break;
                    }
                    m_time.text = Time2Str((s_promoTime * 3) - (RcClient.Instance.Rc.AccountCreateSecondsTime + currTimeDiff));
                }

                yield return new WaitForSeconds(1.0f);
            }
        }

        /// <summary>
        /// Splits seconds into hours, minutes and seconds. Minutes get a leading zero only after an
        /// hour part, and seconds always have two digits. For example, 400 gives "6:40" and 3725
        /// gives h=1, m=2, s=5, that is "1:02:05".
        /// </summary>
        public string Time2Str(int iTime)
        {
            int s = 0;
            int m = 0;
            int h = 0;
            int phase = iTime;
            if (phase >= 3600)
            {
                h = phase / 3600;
                phase %= 3600;
            }

            if (phase >= 60)
            {
                m = phase / 60;
                phase %= 60;
            }

            s = phase;

            string ret = string.Empty;
            if (h > 0)
            {
                ret = h.ToString() + ":";
            }

            if (m < 10 && h > 0)
            {
                ret += "0" + m.ToString() + ":";
            }
            else
            {
                ret += m.ToString() + ":";
            }


            if (s < 10 && (m > 0 || h > 0))
            {
                ret += "0" + s.ToString();
            }
            else if (s < 10)
            {
                ret += "0" + s.ToString();
            }
            else
            {
                ret += s.ToString();
            }

            return ret;
        }
    }
}
