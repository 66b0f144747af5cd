// Stand-in for Unity Ads (stubs/UnityEngine): no ad is ever ready; every show answers Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId)
        {
            // Always false in this stub; Unity Ads returns true once the placement's ad has
            // loaded.
            return false;
        }

        public static void Show(string placementId, ShowOptions showOptions = null)
        {
            Console.WriteLine("Advertisement: Show " + placementId + " -> Failed");
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(ShowResult.Failed);
            }
        }
    }
}
