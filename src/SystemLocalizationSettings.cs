/*
 * A ScriptableObject asset that holds localizable text for system-level screens: status terms,
 * general buttons, prompts, customer service messages, dialogs and grouped error strings. Code
 * reaches it through the static main property, which follows Main.instance to its localization
 * settings, in the same way as the game and social settings assets. The headers only arrange the
 * fields into sections in the inspector.
 */
using SoltaVex.Services.Localization;
using UnityEngine;

[CreateAssetMenu(menuName = "Settings/SystemLocalizationSettings", fileName = "SystemLocalizationSettings")]
public class SystemLocalizationSettings : ScriptableObject
{
    /// <summary>
    /// Looked up on each access and not cached, so it needs Main.instance and its
    /// localizationSettings to be assigned first.
    /// </summary>
    public static SystemLocalizationSettings main { get { return Main.instance.localizationSettings.systemLocalizationSettings; } }

    [Header("System Terms")]
    public LocalizableString loading;
    public LocalizableString online;
    public LocalizableString offline;
    public LocalizableString version;
    public LocalizableString connection;
    public LocalizableString userID;
    public LocalizableString sound;
    public LocalizableString privacyPolicy;
    public LocalizableString termsOfService;
    public LocalizableString settings;
    public LocalizableString restorePurchases;

    [Header("Buttons")]
    public LocalizableString loginButton;
    public LocalizableString loginWithFacebookButton;
    public LocalizableString logoutOfFacebookButton;
    public LocalizableString nextButton;
    public LocalizableString okButton;
    public LocalizableString submitButton;
    public LocalizableString cancelButton;
    public LocalizableString continueButton;
    /// <summary>
    /// This field is separate from GameLocalizationSettings.restartButton, so the two assets can
    /// hold different text for a restart button.
    /// </summary>
    public LocalizableString restartButton;
    public LocalizableString updateButton;
    public LocalizableString purchaseButton;
    public LocalizableString restorePurchasesButton;
    public LocalizableString resetSaveButton;
    public LocalizableString clearButton;
    public LocalizableString copyButton;
    public LocalizableString helpButton;
    public LocalizableString feedbackButton;
    public LocalizableString helpAndFeedbackButton;

    [Header("Prompts")]
    public LocalizableString clearDownloadedContentPrompt;
    public LocalizableString resetSavePrompt;
    public LocalizableString purchasePrompt;
    public LocalizableString copyUserIDPrompt;
    public LocalizableString needsUpdatePrompt;

    [Header("Customer Service")]
    public LocalizableString receiveCreditTitle;
    public LocalizableString receiveCreditWithMessagePreamble;
    public LocalizableString receiveMessageTitle;
    public LocalizableString receiveMessagePreamble;
    public LocalizableString preHelpAskForEmail;

    /// <summary>
    /// This section has its own header so that these two strings appear apart from the other
    /// customer service text in the inspector.
    /// </summary>
    [Header("Customer Service - Credit Progress")]
    public LocalizableString creditProgressLevelReference;
    public LocalizableString creditProgressIssue;

    [Header("Dialogs")]
    public LocalizableString generalMessageTitle;
    public LocalizableString newContentAvailableTitle;
    public LocalizableString newContentAvailable;

    /// <summary>
    /// The error strings are split across several headers only for inspector layout. Each one is
    /// still a plain field on this asset.
    /// </summary>
    [Header("Errors - General")]
    public LocalizableString generalErrorTitle;
    public LocalizableString generalErrorPreamble;

    [Header("Errors - Content")]
    public LocalizableString worldComingSoon;
    public LocalizableString worldNeedsRestart;
    public LocalizableString worldNeedsOnline;
    public LocalizableString worldBundlesCouldntBeDownloaded;
    public LocalizableString issueDownloadingWorldBundle;

    [Header("Errors - Purchasing")]
    public LocalizableString loadPurchasesErrorPreamble;
    public LocalizableString grantPurchaseErrorPreamble;
    public LocalizableString cantAffordMessage;

    /// <summary>
    /// The plain Errors header sits apart from the General, Content and Purchasing sections, but
    /// like every header it only affects how fields appear in the inspector.
    /// </summary>
    [Header("Errors")]
    public LocalizableString loadDataErrorPreamble;
    public LocalizableString enterRoostErrorPreamble;
}
