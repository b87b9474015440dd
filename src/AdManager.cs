/*
 * Wraps the shared video-ad service. Initialize installs a Unity Ads provider, and IsAdReady asks
 * the service whether an ad can play. ShowAd plays an ad while the native blocker is pushed, then
 * reports the outcome through a dialog or the cancel callback.
 */
using System;
using SoltaVex.Services.VideoAds;

public static class AdManager
{
    public static void Initialize()
    {
        VideoAds.instance.Setup(new UnityAdsProvider(null));
    }

    public static bool IsAdReady()
    {
        return VideoAds.instance.IsAdvertisementReadyToPlay();
    }

    public static void ShowAd(Action onWatched, Action onCancelledOrFailed = null)
    {
        NativeBlocker.Push();

        // Declared as null first so that the lambda can refer to itself and unsubscribe after its
        // first run, which leaves each ShowAd call with one handler.
        Action<CompletionStatus> handleComplete = null;

        handleComplete = (result) =>
        {
            if (result == CompletionStatus.FULL_PLAYBACK_COMPLETION)
            {
                var dlg = DialogManager.ShowDialog<SimpleDialog>();
                dlg.AddOption(SystemLocalizationSettings.main.okButton, onWatched);
                dlg.SetMessage(AdLocalizationSettings.main.adWatchComplete);
            }
            else if (result == CompletionStatus.PLAYBACK_FAILED || result == CompletionStatus.UNKNOWN_STATUS)
            {
                var dlg = DialogManager.ShowDialog<SimpleDialog>();
                dlg.AddOption(SystemLocalizationSettings.main.okButton, onCancelledOrFailed);
                dlg.SetMessage(AdLocalizationSettings.main.adWatchFailed);
            }
            else if (onCancelledOrFailed != null)
            {
                onCancelledOrFailed();
            }

            VideoAds.instance.OnVideoAdExit -= handleComplete;

            // Balances the Push made before the ad started, so the blocker stays pushed until the
            // exit event fires.
            NativeBlocker.Pop();
        };

        // Subscribes before PlayAdvertisement so that an exit raised during that call is still
        // handled.
        VideoAds.instance.OnVideoAdExit += handleComplete;
        VideoAds.instance.PlayAdvertisement();
    }
}
