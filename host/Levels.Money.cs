// The host's level table: the hangar's money screens, and the sale room.
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;

public static partial class Levels
{
    /// <summary>
    /// Builds count children named with a 1-based suffix, in order, and returns their transforms.
    /// Children(box, "Pivot", 3) asks for Pivot1, Pivot2 and Pivot3 and fills indexes 0 to 2; a
    /// count of 0 gives an empty array.
    /// </summary>
    static Transform[] Children(Component parent, string name, int count)
    {
        return Enumerable.Range(1, count).Select(i => Child<RectTransform>(parent, name + i)).Cast<Transform>().ToArray();
    }

    static void HangarMoney(SelectCharacterScreen screen)
    {
        screen.m_rateUsDlg.gameObject.AddComponent<RateUsDlg>();
        RewardEndGameDlg reward = Child<RewardEndGameDlg>(screen, "RewardEndGameDlg");
        reward.m_rewardBtn.onClick.AddListener(reward.OnPressGetReward);
        reward.m_rewardAdsBtn.onClick.AddListener(reward.OnPressHowRewardedAds);
        RewardDlg gift = Child<RewardDlg>(screen, "RewardDlg");
        gift.m_openBtn.onClick.AddListener(gift.OnPressOpen);
        // The close button turns the gift dialog off directly, with no handler of its own.
        gift.m_closeDlgBtn.onClick.AddListener(() => gift.gameObject.SetActive(false));
        Hide(gift);
        Child<Text>(screen.m_header, "Golds").gameObject.AddComponent<GoldView>();
        Child<Text>(screen.m_header, "Money").gameObject.AddComponent<GoldView>().m_bIsMoney = true;
        foreach (ESalePackType pack in new[] { ESalePackType.STARTER, ESalePackType.FREEDOM })
        {
            // The banner's name is the enum value's name plus "Banner", so STARTER looks for the
            // child STARTERBanner.
            Child<StarterPackBanner>(screen.m_mainPage, pack + "Banner").m_packType = pack;
        }

        // The vehicle box: three thimbles, each over its pivot.
        BuyVehicleDlg box = Child<BuyVehicleDlg>(screen, "BuyVehicleDlg");
        box.m_pivots = Children(box, "Pivot", 3);
        // The thimbles line up with the pivots by index, both named from 1 to 3.
        box.m_thimble = Children(box, "Thimble", 3);
        for (int i = 0; i < box.m_thimble.Length; i++)
        {
            // A copy for each pass, because a for loop shares one i among all its lambdas. Without
            // it every thimble would call OnSelect(4), the value of i + 1 after the loop ends;
            // with it, the thimble at index 0 calls OnSelect(1).
            int thimble = i + 1;
            box.m_thimble[i].gameObject.AddComponent<Thimble>().onClick.AddListener(() => box.OnSelect(thimble));
        }
        box.m_buyBtn.onClick.AddListener(box.OnStartBuy);
        Button(screen.m_mainPage, "BuyVehicleBtn", () => box.gameObject.SetActive(true));
        Hide(box);

        // The promo banners, each enabled by its remote setting.
        PromoBannersManager promo = Child<PromoBannersManager>(screen, "PromoBanners");
        PromoBanner openTank = Child<PromoBanner>(promo, "P1");
        openTank.m_enableKey = "P1";
        openTank.m_type = EBannerType.OpenTank;
        openTank.m_tankId = 2;
        openTank.m_maxShowCount = 3;
        PromoBanner info = Child<PromoBanner>(promo, "P2");
        info.m_enableKey = "P2";
        info.m_type = EBannerType.Info;
        info.m_maxShowCount = 3;
        // The manager's array holds the two banners in this order.
        promo.m_banners = new[] { openTank, info };
        Hide(openTank, info, promo.m_bg);
    }

    static void SaleRoom()
    {
        SaleRoomScreen sale = Root<SaleRoomScreen>();
        sale.m_buyMoneyDlgPref = Prefab<BuyCoinsDlg>(sale.m_buyMoneyDlgPref).transform;
    }
}
