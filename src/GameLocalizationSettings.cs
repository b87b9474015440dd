/*
 * A ScriptableObject asset that holds the localizable strings for the game screens: callouts,
 * buttons, terms, powerup names and phrases. Header attributes only group these fields in the
 * inspector. They have no effect on serialization or lookup. Code reads the strings through the
 * static main property, which reaches the asset assigned under Main.instance rather than loading
 * one itself.
 */
using SoltaVex.Services.Localization;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// CreateAssetMenu adds a Settings entry to the editor's create menu, which makes an asset with
/// this default file name for Main's localization settings to reference.
/// </summary>
[CreateAssetMenu(menuName = "Settings/GameLocalizationSettings", fileName = "GameLocalizationSettings")]
public class GameLocalizationSettings : ScriptableObject
{
    /// <summary>
    /// The chain is walked again on each access and is not cached, so it depends on Main.instance
    /// and its localizationSettings already being in place.
    /// </summary>
    public static GameLocalizationSettings main { get { return Main.instance.localizationSettings.gameLocalizationSettings; } }

    [Header("Callouts")]
    public LocalizableString bigMatch;
    public LocalizableString maxCombo;
    /// <summary>
    /// FormerlySerializedAs makes Unity load values serialized under the old field name into this
    /// field. Removing the attribute would leave such assets without a value here.
    /// </summary>
    [FormerlySerializedAs("movesRemainingSingular")]
    public LocalizableString nMovesRemainingSingular;
    [FormerlySerializedAs("movesRemainingPlural")]
    public LocalizableString nMovesRemainingPlural;
    [Header("Dragon Descriptions")]
    public LocalizableString coinRepeaterLabel;

    [Header("Buttons")]
    public LocalizableString playButton;
    public LocalizableString restartButton;
    public LocalizableString retryButton;
    public LocalizableString continueGameButton;
    public LocalizableString giveUpButton;
    public LocalizableString useButton;
    public LocalizableString returnToWorldMapButton;

    [Header("Terms")]
    [FormerlySerializedAs("goalSingular")]
    public LocalizableString goalsSingular;
    public LocalizableString goalsPlural;
    public LocalizableString premiumCurrencySingular;
    public LocalizableString premiumCurrencyPlural;
    public LocalizableString livesSingular;
    public LocalizableString livesPlural;
    public LocalizableString powerupsSingular;
    public LocalizableString powerupsPlural;
    public LocalizableString scoreHeader;
    public LocalizableString movesHeader;
    public LocalizableString store;
    /// <summary>
    /// The leading underscore is needed because new is a C# keyword. Renaming this field would
    /// change its serialized name unless FormerlySerializedAs is added.
    /// </summary>
    public LocalizableString _new;

    [Header("Powerups")]
    public LocalizableString destroyer;
    public LocalizableString swapper;
    public LocalizableString upgrader;
    public LocalizableString destroy;
    public LocalizableString swap;
    public LocalizableString upgrade;

    [Header("Phrases")]
    public LocalizableString getItem;
    public LocalizableString levelComplete;
    public LocalizableString levelFailed;
    public LocalizableString gamePaused;
    public LocalizableString scoreDisplay;
    public LocalizableString worldDisplay;
    public LocalizableString levelDisplay;
    public LocalizableString levelOnlyDisplay;
    public LocalizableString freePowerupDisplay;
    /// <summary>
    /// Data serialized as nextLife still loads into this field.
    /// </summary>
    [FormerlySerializedAs("nextLife")]
    public LocalizableString nextLifeInN;
    public LocalizableString livesFull;
    public LocalizableString highScore;
    public LocalizableString peakLevel;
    public LocalizableString noMatchesHeader;
    public LocalizableString noMatchesDescription;
    public LocalizableString noMatchNoDragons;
    public LocalizableString noMatchHasDragons;
    public LocalizableString outOfMoves;
    public LocalizableString keepPlayingPrompt;
    public LocalizableString buyMoreMovesPush;
    [LocalizableStringTextArea(5)]
    public LocalizableString powerupDragonReminder;
    [LocalizableStringTextArea(5)]
    public LocalizableString powerupDragonFreeReminder;
    public LocalizableString powerupDragonDiscovered;
    public LocalizableString tapToContinue;
    public LocalizableString tapToHatch;

    [LocalizableStringTextArea(5)]
    public LocalizableString tapToHatchContinue;

    [LocalizableStringTextArea(5)]
    public LocalizableString billyHatchedSpeech;

    public LocalizableString congratulateWon;
    public LocalizableString congratulateHighScore;

    [Header("Phrases - FTUE")]
    [LocalizableStringTextArea(5)]
    public LocalizableString noMoreMatchesFTUEMessage;
}
