/*
 * Adapts Unity Ads to VideoAdProvider for one fixed rewarded placement. Initialize passes the app
 * id to Advertisement.Initialize and marks the provider initialized, while whether an ad is ready
 * is asked of Unity Ads on each call. Play sets the playing flag and shows the placement with
 * HandleShowResult as its callback. HandleShowResult clears that flag, maps the ShowResult to a
 * CompletionStatus and reports it through OnAdCompletedEvent.
 */
using System;
using UnityEngine.Advertisements;

namespace SoltaVex.Services.VideoAds
{
    /// <summary>
    /// VideoAdProvider over Unity Ads, showing the rewarded video placement. A null appId leaves the
    /// game id to the project's ads settings.
    /// </summary>
    public class UnityAdsProvider : VideoAdProvider
    {
        private const string PLACEMENT_ID = "rewardedVideo";

        private readonly string _appId;
        /// <summary>
        /// Set right after the Initialize call returns, whether or not Unity Ads has finished
        /// setting up by then.
        /// </summary>
        private bool _isInitialized;
        private bool _isAdPlaying;

        public event Action OnAdReadyEvent;
        public event Action<CompletionStatus> OnAdCompletedEvent;

        public string providerName
        {
            get { return "UnityAds"; }
        }

        public string appId
        {
            get { return _appId; }
        }

        public UnityAdsProvider(string appId)
        {
            _appId = appId;
        }

        public void Initialize()
        {
            Advertisement.Initialize(_appId);
            _isInitialized = true;
        }

        public bool IsInitialized()
        {
            return _isInitialized;
        }

        public bool IsAdReady()
        {
            return Advertisement.IsReady(PLACEMENT_ID);
        }

        public bool IsAdPlaying()
        {
            return _isAdPlaying;
        }

        public void Play()
        {
            _isAdPlaying = true;
            ShowOptions options = new ShowOptions();
            options.resultCallback = HandleShowResult;
            Advertisement.Show(PLACEMENT_ID, options);
        }

        private void HandleShowResult(ShowResult result)
        {
            // Cleared before listeners run, so a handler that checks IsAdPlaying sees the ad as
            // finished and may start another one at once.
            _isAdPlaying = false;
            if (OnAdCompletedEvent != null)
            {
                OnAdCompletedEvent(ToCompletionStatus(result));
            }
        }

        private static CompletionStatus ToCompletionStatus(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    return CompletionStatus.FULL_PLAYBACK_COMPLETION;
                case ShowResult.Skipped:
                    return CompletionStatus.PLAYBACK_SKIPPED;
                case ShowResult.Failed:
                    return CompletionStatus.PLAYBACK_FAILED;
            }
            // Any ShowResult value other than the three above falls through to UNKNOWN_STATUS.
            return CompletionStatus.UNKNOWN_STATUS;
        }
    }
}
