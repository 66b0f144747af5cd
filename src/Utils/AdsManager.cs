/*
 * Lazily created singleton that decides whether to show an interstitial and which one, choosing
 * between the Google interstitial through UM_AdManager and the Unity Ads "video" placement. Init
 * sets up and preloads the Google interstitial. Show picks the network order from the
 * RemoteSettings key AdsMode and reports the outcome through AnalyticsManager.OnRequestShowAds. It
 * also stamps m_oldShowTime, which ShowInStart uses to space out repeats.
 */
using UnityEngine;

namespace Utils
{
    public class AdsManager
    {
        static AdsManager s_adsManager = null;
        System.Action m_onSuccess = null;
        /// <summary>
        /// Starts far in the past, so the first ShowInStart call always passes the 360-second gap
        /// check.
        /// </summary>
        float m_oldShowTime = -10000.0f;

        public AdsManager()
        {
            NoAdsCount = 0;
        }

        public static AdsManager Instance
        {
            get
            {
                if (s_adsManager == null)
                {
                    s_adsManager = new AdsManager();
                }

                return s_adsManager;
            }
        }

        public int NoAdsCount { get; set; }

        public void Init()
        {
            UM_AdManager.Init();
            UM_AdManager.LoadInterstitialAd();
        }

        /// <summary>
        /// Readiness depends on the RemoteSettings key AdsModeOnStart, which defaults to 0. With
        /// value 1 either network counts as ready; any other value counts only the Unity video
        /// placement.
        /// </summary>
        public bool IsReady()
        {
            bool bGadsIsReady = GoogleMobileAd.IsInterstitialReady;
            bool bVadsIsReady = UnityEngine.Advertisements.Advertisement.IsReady("video");
            int adsModeOnStart = UnityEngine.RemoteSettings.GetInt("AdsModeOnStart", 0);

            if (adsModeOnStart == 1)
            {
                return bGadsIsReady || bVadsIsReady;
            }
            else
            {
                return bVadsIsReady;
            }
        }

        /// <summary>
        /// Shows an ad only when more than 360 seconds of game time have passed since the last
        /// successful show. For example, after a show at 100, a call at 400 returns false and a
        /// call at 461 proceeds.
        /// </summary>
        public bool ShowInStart()
        {
            if (Time.time - m_oldShowTime > 360)
            {
                return Show();
            }
            return false;
        }

        public bool Show()
        {
            // VIP users get a success result with no ad shown, no counter change and no analytics
            // event.
            if (IAP.IsVipUser())
            {
                return true;
            }
            bool bGadsIsReady = GoogleMobileAd.IsInterstitialReady;
            bool bVadsIsReady = UnityEngine.Advertisements.Advertisement.IsReady("video");

            // NoAdsCount rises by one when neither network is ready and falls by one otherwise, so
            // it can go below zero.
            if (!bGadsIsReady && !bVadsIsReady)
            {
                Utils.Analytics.AnalyticsManager.Instance.OnRequestShowAds(0);
                NoAdsCount++;
            }
            else
            {
                NoAdsCount--;
            }

            //Show Interstitial
            

            int adsModeType = UnityEngine.RemoteSettings.GetInt("AdsMode", 1);

            // Mode 0 prefers Google and then Unity, mode 1 (the default) prefers Unity and then
            // Google, and mode 2 uses only Google. Any other value shows nothing and returns
            // false.
            if(adsModeType == 0)
            {
                if (bGadsIsReady)
                {
                    UM_AdManager.ShowInterstitialAd();
                    // Reloads the Google interstitial right after showing it, so a later call can
                    // find one ready.
                    UM_AdManager.LoadInterstitialAd();
                    Utils.Analytics.AnalyticsManager.Instance.OnRequestShowAds(1);
                    m_oldShowTime = Time.time;
                    return true;
                }

                if (bVadsIsReady)
                {
                    UnityEngine.Advertisements.Advertisement.Show("video");
                    Utils.Analytics.AnalyticsManager.Instance.OnRequestShowAds(2);
                    m_oldShowTime = Time.time;
                    return true;
                }
            }

            if(adsModeType == 1)
            {
                if (bVadsIsReady)
                {
                    UnityEngine.Advertisements.Advertisement.Show("video");
                    Utils.Analytics.AnalyticsManager.Instance.OnRequestShowAds(2);
                    m_oldShowTime = Time.time;
                    return true;
                }

                if (bGadsIsReady)
                {
                    UM_AdManager.ShowInterstitialAd();
                    UM_AdManager.LoadInterstitialAd();
                    Utils.Analytics.AnalyticsManager.Instance.OnRequestShowAds(1);
                    m_oldShowTime = Time.time;
                    return true;
                }
            }

            if (adsModeType == 2)
            {
                if (bGadsIsReady)
                {
                    UM_AdManager.ShowInterstitialAd();
                    UM_AdManager.LoadInterstitialAd();
                    Utils.Analytics.AnalyticsManager.Instance.OnRequestShowAds(1);
                    m_oldShowTime = Time.time;
                    return true;
                }
            }

            // Reached when the selected mode has no ready network, for example mode 2 with only
            // Unity ready. In that case NoAdsCount was still decremented and no analytics event
            // was sent.
            return false;
        }
    }
}
