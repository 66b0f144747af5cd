/*
 * Sells two kinds of currency from two panels that replace each other: one buys Money packs
 * through in-app purchase, the other trades Money for gold. The gold path first checks the Money
 * read from RcClient.Instance.Rc against a fixed cost for each known pack size, and opens the
 * Money panel when the player is short. Otherwise it sends Rc.Instance.TryBuyGold, and on a
 * successful response it closes the dialog and logs a BuyGold analytics event. The in-app path
 * maps a pack size to an IAP product id and starts the purchase. OnEnable must run before
 * OnPressBuyMoney(int), because it caches m_inapp.
 */
using UnityEngine;
using MMO.Client.Unity.Reseption;
using Reseption;
using MMO.Common.Operations;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Utils;
using UnityEngine.Analytics;

namespace UI
{
    public class BuyCoinsDlg : MonoBehaviour
    {
        /// <summary>
        /// These labels are filled in OnEnable from m_inapp.GetPrice for the matching pack, so each
        /// shown price comes from the store layer and not from a number set here.
        /// </summary>
        public Text m_smallPrice;
        public Text m_mediumPrice;
        public Text m_bigPrice;
        public Text m_big2xPrice;
        public Text m_ultimatePrice;

        /// <summary>
        /// Only one of these two panels is shown at a time: OnPressBuyMoney and OnPressBuyGold each
        /// hide the other panel before showing their own.
        /// </summary>
        public Transform m_buyMoneyDlg;
        public Transform m_buyGoldsDlg;

        public Transform m_buyMoneyBtn;
        public Transform m_buyGoldsBtn;

        int m_iCount = 0;
        /// <summary>
        /// This is cached from IAP.Instance in OnEnable, and OnPressBuyMoney(int) uses it without a
        /// check.
        /// </summary>
        IAP m_inapp;

        public void OnPressExit()
        {
            gameObject.SetActive(false);
        }

        public void OnPressBuyMoney()
        {
            m_buyGoldsDlg.gameObject.SetActive(false);
            m_buyMoneyDlg.gameObject.SetActive(true);
        }

        public void OnPressBuyGold()
        {
            m_buyMoneyDlg.gameObject.SetActive(false);
            m_buyGoldsDlg.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only the five listed counts have a Money threshold, and any other count goes straight to
        /// the request. For example, 7500 with Money 600 is below 650, so the Money panel opens and
        /// no request is sent.
        /// </summary>
        public void OnPressBuyGold(int iCount)
        {
            if (iCount == 2500 && RcClient.Instance.Rc.Money < 250)
            {
                OnPressBuyMoney();
                return;
            }
            if (iCount == 7500 && RcClient.Instance.Rc.Money < 650)
            {
                OnPressBuyMoney();
                return;
            }
            if (iCount == 25000 && RcClient.Instance.Rc.Money < 2000)
            {
                OnPressBuyMoney();
                return;
            }
            if (iCount == 75000 && RcClient.Instance.Rc.Money < 5400)
            {
                OnPressBuyMoney();
                return;
            }
            if (iCount == 250000 && RcClient.Instance.Rc.Money < 16500)
            {
                OnPressBuyMoney();
                return;
            }
            
            // The gold panel is hidden before the request is sent. The callback acts only on
            // success, so after a failure the panel stays hidden while the dialog stays active.
            m_buyGoldsDlg.gameObject.SetActive(false);

            Rc.Instance.TryBuyGold(iCount,
                (handler, retCode) =>
                {
                    var realHandler = handler as MMO.Client.Unity.Operations.Cl2Sv_BuyGolds.Handler;
                    if (realHandler.Response.m_bSuccess)
                    {
                        gameObject.SetActive(false);

                        // The level is derived from the Xp read from RcClient.Instance.Rc and is
                        // sent as a string next to the count.
                        string userLvlStr = Core.Game.Xp2LevelId(RcClient.Instance.Rc.Xp).ToString();

                        string eventName = "BuyGold";
                        var parameters = new System.Collections.Generic.Dictionary<string, object>();
                        parameters.Add("count", iCount);
                        parameters.Add("user_level", userLvlStr);
                        Analytics.CustomEvent(eventName, parameters);
                    }
                });
        }

        public void OnPressBuyMoney(int iCount)
        {
            // The small pack is the default, and each matching if below overwrites it. So 1200
            // gives the medium pack, while a count such as 500 falls through and buys the small
            // pack.
            var productId = m_inapp.GOLDS_PACK_SMALL;
            if (iCount == 1200)
                productId = m_inapp.GOLDS_PACK_MEDIUM;

            if (iCount == 2500)
                productId = m_inapp.GOLDS_PACK_BIG;

            if (iCount == 6500)
                productId = m_inapp.GOLDS_PACK_BIG2X;

            if (iCount == 14000)
                productId = m_inapp.GOLDS_PACK_ULTRA;

            // The count 888 leaves before m_iCount is stored, before any purchase starts and
            // before the dialog is hidden.
            if (iCount == 888)
                return;

            m_iCount = iCount;
            m_inapp.TryBuy(productId);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// This runs each time the dialog is shown, so the IAP instance is cached again and every
        /// price label is refreshed.
        /// </summary>
        void OnEnable()
        {
            m_inapp = IAP.Instance;
            m_smallPrice.text = m_inapp.GetPrice(Utils.IAP.Instance.GOLDS_PACK_SMALL);
            m_mediumPrice.text = m_inapp.GetPrice(Utils.IAP.Instance.GOLDS_PACK_MEDIUM);
            m_bigPrice.text = m_inapp.GetPrice(Utils.IAP.Instance.GOLDS_PACK_BIG);
            m_big2xPrice.text = m_inapp.GetPrice(Utils.IAP.Instance.GOLDS_PACK_BIG2X);
            m_ultimatePrice.text = m_inapp.GetPrice(Utils.IAP.Instance.GOLDS_PACK_ULTRA);
        }
    }

}
