using System;

namespace SoltaVex.Services.VideoAds
{
    /// <summary>
    /// Plays rewarded video ads through one provider, set by Setup. OnVideoAdExit reports how each
    /// ad ended; asking to play when no ad is ready ends at once as PLAYBACK_FAILED, so a caller
    /// waiting on the exit is always answered.
    /// </summary>
    public class VideoAds
    {
        private static VideoAds _instance;
        public static VideoAds instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VideoAds();
                }
                return _instance;
            }
        }

        public event Action<CompletionStatus> OnVideoAdExit;

        private VideoAdProvider _provider;

        private VideoAds() {}

        public void Setup(VideoAdProvider provider)
        {
            if (_provider != null)
            {
                _provider.OnAdCompletedEvent -= HandleAdCompleted;
            }
            _provider = provider;
            _provider.OnAdCompletedEvent += HandleAdCompleted;
            _provider.Initialize();
        }

        public bool IsAdvertisementReadyToPlay()
        {
            return _provider != null && _provider.IsInitialized() && _provider.IsAdReady() && !_provider.IsAdPlaying();
        }

        public void PlayAdvertisement()
        {
            if (IsAdvertisementReadyToPlay())
            {
                _provider.Play();
            }
            else
            {
                HandleAdCompleted(CompletionStatus.PLAYBACK_FAILED);
            }
        }

        private void HandleAdCompleted(CompletionStatus status)
        {
            if (OnVideoAdExit != null)
            {
                OnVideoAdExit(status);
            }
        }
    }
}
