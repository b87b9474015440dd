/*
 * A ScriptableObject asset that holds localizable text for social features: dialog messages,
 * request error text, Facebook post bodies, buttons and a score phrase. It is reached through the
 * static main property via Main.instance's localization settings, in the same way as the other
 * localization settings assets.
 */
using SoltaVex.Services.Localization;
using UnityEngine;

[CreateAssetMenu(menuName = "Settings/SocialLocalizationSettings", fileName = "SocialLocalizationSettings")]
public class SocialLocalizationSettings : ScriptableObject
{
    /// <summary>
    /// Resolved on every access, so it is only usable once Main.instance and its
    /// localizationSettings are assigned.
    /// </summary>
    public static SocialLocalizationSettings main { get { return Main.instance.localizationSettings.socialLocalizationSettings; } }

    [Header("Dialogs")]
    public LocalizableString requestPublishPermissionsForLeaderboard;
    public LocalizableString requestWaitingDeepLinkTitle;
    public LocalizableString requestWaitingDeepLinkMessage;
    public LocalizableString requestWaitingButTutorialFirstDeepLinkMessage;
    public LocalizableString getLifeDialogMessage;
    public LocalizableString getLifeLivesFullDialogMessage;
    public LocalizableString sharingErrorPreamble;
    public LocalizableString loggedOutOfFacebookMessage;
    public LocalizableString errorLoggingOutOfFacebookMessage;

    [Header("Requests")]
    public LocalizableString requestAcceptErrorPreamble;
    public LocalizableString requestHandleErrorPreamble;
    public LocalizableString requestInvalidErrorMessage;

    [Header("Facebook Posts")]
    [LocalizableStringTextArea(5)]
    public LocalizableString highScoreShareFacebookPost;
    [LocalizableStringTextArea(5)]
    public LocalizableString requestLifeFacebookPost;
    [LocalizableStringTextArea(5)]
    public LocalizableString giftLifeFacebookPost;

    [Header("Buttons")]
    public LocalizableString shareAndContinue;
    public LocalizableString askAFriend;

    [Header("Phrases")]
    public LocalizableString myScore;
}
