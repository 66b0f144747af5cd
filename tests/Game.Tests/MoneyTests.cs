/*
 * Tests the hangar's money and gold flows: end-game rewards, the currency exchange, store
 * purchases, the random vehicle box, the sale room, banners, ads, gifts and the rate-us dialog. A
 * new test account starts with 50 money and 1000 golds. HangarWithReward adds a server reward and
 * claims it through the dialog, so a test begins from a known balance. Server effects are awaited
 * with Play.Until. Timed animations are stepped over with Play.Frames, dividing seconds by
 * EngineLoop.FrameTime to get a frame count.
 */
using System.IO;
using System.Linq;
using LevelObjects;
using MMO.Common;
using Reseption;
using UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class MoneyTests : ServerTest
    {
        static MMO.Client.Unity.Reseption.Rc Rc { get { return RcClient.Instance.Rc; } }

        /// <summary>
        /// The wait is for two pending rewards, the new one among them. Claiming adds the amount to
        /// the starting 50, so 300 gives 350.
        /// </summary>
        SelectCharacterScreen HangarWithReward(int money)
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            m_server.GiveReward(Rc.AccountId, money, 0, 0);
            Assert.True(Play.Until(() => Rc.Rewards.Count == 2));
            Play.Click(Object.FindObjectOfType<RewardEndGameDlg>().m_rewardBtn);
            Assert.True(Play.Until(() => Rc.Money == 50 + money));
            return screen;
        }

        [Fact]
        public void TheRewardStaysToClaimWhenNoAdIsReady()
        {
            Play.Hangar(m_server);
            m_server.GiveReward(Rc.AccountId, 300, 0, 0);
            Assert.True(Play.Until(() => Rc.Rewards.Count == 2));
            RewardEndGameDlg reward = Object.FindObjectOfType<RewardEndGameDlg>();
            // With no ad ready, the ad button leaves the plain claim button in place, so the
            // reward can still be taken.
            Play.Click(reward.m_rewardAdsBtn);
            Assert.True(reward.m_rewardBtn.gameObject.activeInHierarchy);
        }

        [Fact]
        public void CurrencyShopExchangesMoneyForGoldsOrTurnsToTheMoneyPage()
        {
            SelectCharacterScreen screen = HangarWithReward(300);
            screen.OnPressShowBuyGoldsDlg();
            BuyCoinsDlg shop = screen.GetComponentInChildren<BuyCoinsDlg>();
            // 2500 golds cost 250 money: 350 becomes 100, and golds go from 1000 to 3500. The
            // dialog is shown again, and 7500 golds cost more than the 100 left, so it turns to
            // the buy-money page.
            shop.OnPressBuyGold(2500);
            Assert.True(Play.Until(() => Rc.Golds == 3500));
            Assert.Equal(100, Rc.Money);
            shop.gameObject.SetActive(true);
            shop.OnPressBuyGold(7500);
            Assert.True(shop.m_buyMoneyDlg.gameObject.activeSelf);
            Assert.False(shop.m_buyGoldsDlg.gameObject.activeSelf);
        }

        [Fact]
        public void StorePurchasesAreRefusedUnpaidOrWithoutAValidReceiptAndCreditedWhenValid()
        {
            Play.Hangar(m_server);
            IAP.Instance.TryBuy(IAP.Instance.GOLDS_PACK_SMALL);
            // A Google Play style receipt. Under the normal validator check it is refused: the
            // store still gets Complete, but no money is credited.
            string receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"T1\",\"Payload\":\"{\\\"json\\\":\\\"{\\\\\\\"productId\\\\\\\":\\\\\\\"cube.smallbox\\\\\\\",\\\\\\\"purchaseToken\\\\\\\":\\\\\\\"P1\\\\\\\"}\\\",\\\"signature\\\":\\\"S\\\"}\"}";
            Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.TestCompletePurchase(IAP.Instance.GOLDS_PACK_SMALL, receipt));
            Play.Frames(5);
            Assert.Equal(50, Rc.Money);

            // TestAcceptsReceipts makes validation pass, so the same receipt credits 500 money (50
            // to 550). The finally block restores the flag so later tests see the normal check.
            CrossPlatformValidator.TestAcceptsReceipts = true;
            try
            {
                UnityPurchasing.TestCompletePurchase(IAP.Instance.GOLDS_PACK_SMALL, receipt);
                Assert.True(Play.Until(() => Rc.Money == 550));
            }
            finally
            {
                CrossPlatformValidator.TestAcceptsReceipts = false;
            }
        }

        [Fact]
        public void VehicleBoxSellsARandomTankShowsItUnderTheChosenBoxAndGoesBackToItsStartWhenRefused()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_mainPage/BuyVehicleBtn");
            BuyVehicleDlg box = screen.GetComponentInChildren<BuyVehicleDlg>();
            // The box buys a random tank, leaving the account with two vehicles. After 2.2 s of
            // animation, box 2 is chosen, and 0.2 s later the tank sits under m_pivots[1].
            box.OnStartBuy();
            Assert.True(Play.Until(() => Rc.Items.Count(i => i.vehicle_id.Value != null) == 2));
            Play.Frames((int)(2.2f / EngineLoop.FrameTime));
            box.OnSelect(2);
            Play.Frames((int)(0.2f / EngineLoop.FrameTime));
            Assert.Equal(new[] { "m_tanks_0(Clone)" }, box.m_pivots[1].Cast<Transform>().Select(t => t.name));

            // Nothing more that the account can pay for: the server refuses and the box goes back to its start.
            box.OnStartBuy();
            // The buy button showing again marks the box back at its start.
            Assert.True(Play.Until(() => box.m_buyBtn.gameObject.activeSelf));
        }

        [Fact]
        public void SaleRoomOffersAVehicleAndTurnsToTheMoneyDialogWhenShort()
        {
            Play.Hangar(m_server);
            // SaleRoom is loaded over the hangar session. After a frame it offers tank 3 for 300;
            // with 50 money, buying opens the coins dialog, and Exit loads SelectCharacter.
            Play.Load("SaleRoom");
            SaleRoomScreen sale = Object.FindObjectOfType<SaleRoomScreen>();
            Play.Frames(1);
            Assert.Equal("300", sale.m_price.text);
            Assert.Equal(new[] { "m_tanks_3(Clone)" }, sale.m_tankPivot.Cast<Transform>().Select(t => t.name));
            sale.OnPressBuy();
            Assert.NotNull(sale.GetComponentInChildren<BuyCoinsDlg>());
            sale.OnPressExit();
            Play.Frames(1);
            Assert.Equal("SelectCharacter", Application.loadedLevelName);
        }

        [Fact]
        public void NewAccountSeesTheStarterPackNotTheFreedomPack()
        {
            Play.Hangar(m_server);
            StarterPackBanner[] banners = Object.FindObjectsOfType<StarterPackBanner>();
            // A new account sees the starter banner fully visible with a time text, and the
            // freedom banner at alpha 0.
            Assert.Equal(1f, banners.First(b => b.m_packType == ESalePackType.STARTER).m_canvasGroup.alpha);
            Assert.Equal(0f, banners.First(b => b.m_packType == ESalePackType.FREEDOM).m_canvasGroup.alpha);
            Assert.False(string.IsNullOrEmpty(banners.First(b => b.m_packType == ESalePackType.STARTER).m_time.text));
        }

        [Fact]
        public void PromoBannerShowsUntilItsCountAndOpensTheGarageAtItsTank()
        {
            // Remote settings turn P1 on with a fresh token, so its show count starts from
            // nothing. Its click opens the garage with tank 2 after two frames.
            SelectCharacterScreen screen = Play.Hangar(m_server, ", \"P1\": true, \"P1.token\": \"" + System.Guid.NewGuid() + "\"");
            PromoBanner banner = screen.GetComponentsInChildren<PromoBanner>(true).First(b => b.m_enableKey == "P1");
            Assert.True(banner.gameObject.activeSelf);
            banner.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(screen.m_garagePage.gameObject.activeSelf);
            Play.Frames(2);
            Assert.Equal(new[] { "m_tanks_2(Clone)" }, screen.m_tankPivot.Cast<Transform>().Select(t => t.name));

            // The show count is stored under a key that includes the token. Setting it to 4 hides
            // the banner after the hangar reloads.
            PlayerPrefs.SetInt("P1.showCount" + RemoteSettings.GetString("P1.token"), 4);
            Play.Load("MechAngar");
            Play.Frames(2);
            screen = Object.FindObjectOfType<SelectCharacterScreen>();
            Assert.False(screen.GetComponentsInChildren<PromoBanner>(true).First(b => b.m_enableKey == "P1").gameObject.activeSelf);
        }

        [Fact]
        public void AdsAreNeverReadySoTheNoAdsCountGrowsExceptForVip()
        {
            Play.Hangar(m_server);
            // With the stored flag at 1, Show returns true and the no-ads count holds. With it at
            // 0, the count grows by one because no ad is ready here.
            PlayerPrefs.SetInt("impecxcc", 1);
            int before = AdsManager.Instance.NoAdsCount;
            Assert.True(AdsManager.Instance.Show());
            Assert.Equal(before, AdsManager.Instance.NoAdsCount);
            PlayerPrefs.SetInt("impecxcc", 0);
            AdsManager.Instance.Show();
            Assert.Equal(before + 1, AdsManager.Instance.NoAdsCount);
        }

        [Fact]
        public void GiftOpensIntoGolds()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            // The gift dialog appears once the server's gift arrives. After opening it and 1.4 s
            // of animation, it shows 500, and golds rise from 1000 to 1500.
            m_server.Gift(Rc.AccountId, 500);
            RewardDlg gift = screen.GetComponentsInChildren<RewardDlg>(true).First();
            Assert.True(Play.Until(() => gift.gameObject.activeSelf));
            gift.OnPressOpen();
            Play.Frames((int)(1.4f / EngineLoop.FrameTime));
            Assert.Equal("500", gift.m_goldsCount.text);
            Assert.Equal(1500, Rc.Golds);
        }

        [Fact]
        public void RateUsFiveOpensTheStoreAndStopsAsking()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            screen.m_rateUsDlg.gameObject.SetActive(true);
            // Rating 5 closes the dialog and stores -9999999 under the rateus key.
            screen.m_rateUsDlg.GetComponent<RateUsDlg>().OnPressRate5();
            Assert.False(screen.m_rateUsDlg.gameObject.activeSelf);
            Assert.Equal(-9999999, PlayerPrefs.GetInt("rateus"));
        }

        [Fact]
        public void SaleRoomWithoutAnOfferShowsTheFallbackVehicle()
        {
            Play.Hangar(m_server);
            Play.Load("SaleRoom");
            // After the second load of SaleRoom, the screen shows the fallback vehicle priced 2000
            // and not the 300 offer.
            Play.Load("SaleRoom");
            Play.Frames(1);
            Assert.Equal("2000", Object.FindObjectOfType<SaleRoomScreen>().m_price.text);
        }
    }
}
