/*
 * Declares the video-ad provider contract. A caller initializes the provider, checks readiness and
 * plays an ad. OnAdCompletedEvent then reports full playback, a skip, a failure or an unknown
 * status.
 */
using System;

namespace SoltaVex.Services.VideoAds
{
    public enum CompletionStatus
    {
        FULL_PLAYBACK_COMPLETION = 0,
        PLAYBACK_SKIPPED = 1,
        PLAYBACK_FAILED = 2,
        UNKNOWN_STATUS = 100,
    }

    public interface VideoAdProvider
    {
        string providerName { get; }
        string appId { get; }
        void Initialize();
        bool IsInitialized();
        bool IsAdReady();
        bool IsAdPlaying();
        void Play();
        event Action OnAdReadyEvent;
        event Action<CompletionStatus> OnAdCompletedEvent;
    }
}
