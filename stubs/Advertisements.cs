// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad network. Ads are ready once initialised,
// an interstitial is only printed, and a rewarded video ends the way the host set in result.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static bool initialized;

        // Set by the host: how the viewer leaves the next rewarded video.
        public static ShowResult result = ShowResult.Finished;

        public static void Initialize(string gameId)
        {
            initialized = true;
            Debug.Log("Ads: initialised for " + gameId);
        }

        public static bool IsReady(string placementId) => initialized;

        public static void Show() => Debug.Log("Ads: interstitial shown");

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ads: " + placementId + " shown, " + result);
            options.resultCallback(result);
        }
    }
}
