// Stand-in for Stan's Assets Ultimate Mobile ads (stubs/Plugins): no ad is ever loaded or ready; calls only print.
using UnityEngine;

public static class UM_AdManager
{
    public static void Init()
    {
        Debug.Log("UM_AdManager.Init");
    }

    public static void LoadInterstitialAd()
    {
        Debug.Log("UM_AdManager.LoadInterstitialAd: no ad network here, nothing loads");
    }

    public static void ShowInterstitialAd()
    {
        Debug.Log("UM_AdManager.ShowInterstitialAd: no ad is loaded");
    }
}

public static class GoogleMobileAd
{
    public static bool IsInterstitialReady { get { return false; } }
}
