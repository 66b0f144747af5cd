/*
 * Shows one vehicle offered for sale and buys it for Money. Start takes the sale stored in
 * Rc.Instance.SalesInfo and clears that field, so each sale is used once. With no stored sale it
 * falls back to vehicle 42 with an empty token. Start then places the tank view and the StaticDb
 * price. A purchase the player cannot afford opens a buy-Money dialog as a child of this screen.
 * Otherwise it sends TryBuyVehicle with the sale token and loads SelectCharacter on success.
 */
using UnityEngine;
using MMO.Client.Unity.Reseption;
using Reseption;
using LevelObjects;
using MMO.Common;
using MMO.Client.Unity.Operations;
using UnityEngine.UI;

namespace UI
{
    public class SaleRoomScreen : MonoBehaviour
    {
        public Transform m_tankPivot;
        public Text m_price;
        public Transform m_buyMoneyDlgPref;

        private SalesInfo m_saleInfo;
        private TankView m_view;

        public void OnPressExit()
        {
            Application.LoadLevel("SelectCharacter");
        }

        public void OnPressBuy()
        {
            // The comparison is strict, so an equal balance proceeds: price 500 with Money 500
            // sends the request.
            if(StaticDb.Instance.vehicle[m_saleInfo.vehicleId].price.Value > RcClient.Instance.Rc.Money)
            {
                Transform buyMoneyDlg = Instantiate(m_buyMoneyDlgPref);
                // Passing false for worldPositionStays keeps the prefab's local layout under this
                // screen.
                buyMoneyDlg.SetParent(transform, false);

                return;
            }

            RcClient.Instance.Rc.TryBuyVehicle(m_saleInfo.vehicleId, string.Empty, string.Empty, m_saleInfo.token,
                (handler, retCode) =>
                {
                    var realHandler = handler as TryBuyVehicle.Handler;
                    // On a failure code or a false m_bSuccess nothing happens, and the screen
                    // stays open.
                    if(retCode == EOpRet.cEOpRet_Success && realHandler.Response.m_bSuccess)
                    {
                        Application.LoadLevel("SelectCharacter");
                    }
                });
        }
    
        void OnDestroy()
        {
            
        }

        // Use this for initialization
        void Start()
        {
            m_saleInfo = Rc.Instance.SalesInfo;
            Rc.Instance.SalesInfo = null;
            if(m_saleInfo == null)
            {
                m_saleInfo = new SalesInfo();
                m_saleInfo.token = string.Empty;
                m_saleInfo.vehicleId = 42;
            }

            m_view = Factory.Instance.InstanceTankView(m_saleInfo.vehicleId, m_tankPivot);
            m_view.EnableParticles(false);

            m_price.text = StaticDb.Instance.vehicle[m_saleInfo.vehicleId].price.Value.ToString();
        }        
    }
}
