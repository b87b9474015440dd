// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad network here. No ad is ready unless a test sets Advertisement.readyAd;
// that ad then ends, when shown, as the test said. The result callback runs at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Set by a test: one ad is ready, and shown it ends with this result. Null: no ad is ready.</summary>
        public static ShowResult? readyAd;

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode = false)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized && readyAd.HasValue;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            var result = ShowResult.Failed;
            if (IsReady(placementId))
            {
                result = readyAd.Value;
                readyAd = null;
            }
            else
            {
                Debug.LogWarning("Unity Ads: no ad is ready for " + placementId);
            }
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
        }
    }
}
