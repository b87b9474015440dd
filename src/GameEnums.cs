/*
 * Declares the game's enumerations for currencies, powerups, mechanics, directions, level and egg
 * progress, game flow and HUD elements. Several enums share numeric codes: Swap, Destroy and
 * Upgrade are 10, 11 and 12 in CurrencyType, PowerupType and GameUITapTarget. RoamerType reuses
 * the MechanicType codes 100 and 400. Two enums carry [Flags] and combine with bitwise OR.
 */
using System;

public enum CollectionTargetType
{
    None = 0,
    Premium = 1,
    Lives = 2,
    Destroy = 3,
    Swap = 4,
    Upgrade = 5,
}

public enum ColorValues
{
    R = 0,
    G = 1,
    B = 2,
    A = 3,
    Hue = 4,
    Saturation = 5,
    Value = 6,
}

/// <summary>
/// Codes are grouped by tens: 1 to 3 are basic currencies, 10 to 13 powerups, 20 to 22 completions
/// per difficulty, and 30 and 31 extra uses.
/// </summary>
public enum CurrencyType
{
    Error = 0,
    Premium = 1,
    Lives = 2,
    Nothing = 3,
    Swap = 10,
    Destroy = 11,
    Upgrade = 12,
    RandomPowerup = 13,
    EasyCompletion = 20,
    MediumCompletion = 21,
    HardCompletion = 22,
    ExtraMoves = 30,
    SpinnerUse = 31,
}

/// <summary>
/// None is -1, so a default or zeroed Difficulty reads as Easy, not None.
/// </summary>
public enum Difficulty
{
    None = -1,
    Easy = 0,
    Medium = 1,
    Hard = 2,
}

/// <summary>
/// Straight directions 1 to 4 run counter-clockwise from Right, and diagonals 5 to 8 follow the
/// same turn, each lying between two neighbours. An unset value reads as Error.
/// </summary>
public enum Direction
{
    Error = 0,
    Right = 1,
    Up = 2,
    Left = 3,
    Down = 4,
    DiagRightUp = 5,
    DiagUpLeft = 6,
    DiagLeftDown = 7,
    DiagDownRight = 8,
}

public enum EdgeType
{
    Error = 0,
    Blocker = 1,
    Portal = 2,
}

public enum EggLevelNodeState
{
    Egg1 = 0,
    Egg2 = 1,
    Egg3 = 2,
    Unlocked = 3,
    Hatched = 4,
    Perfected = 5,
}

public enum GameDelegationEvent
{
    None = 0,
    GameStart = 1,
    GameWin = 2,
    GamePreLose = 3,
    EggHatchSequenceStart = 4,
    EggHatchSequenceEnd = 5,
    TakeoffSequenceStart = 6,
    TakeoffSequenceEnd = 7,
    PlayerTurnStart = 8,
    ObjectiveComplete = 11,
    NoMatches = 12,
}

public enum GameHUDElement
{
    None = 0,
    ComboRainbow = 1,
    ComboSun = 2,
    BillyBody = 3,
    MovesCounter = 4,
    Objectives = 5,
    ScoreBar = 6,
    BillyFace = 7,
    GemLegend = 8,
    PauseButton = 9,
    PowerupHighlights = 10,
    PowerupDragons = 11,
    PowerupButtons = 12,
    Powerup1 = 13,
    Powerup2 = 14,
    Powerup3 = 15,
    SelectionScoreTexts = 16,
    BillyIceBreath = 17,
    MovesIceParticles = 18,
    NoMatchesDisplay = 19,
    FTUEBlackouts = 20,
    FTUETexts = 21,
}

[Flags]
public enum GameInterfaceElements
{
    PauseButton = 1,
    Powerups = 2,
    MovesCounter = 4,
    Score = 8,
    Objectives = 16,
    ComboDisplay = 32,
    ItemLegend = 64,
}

public enum GameState
{
    Initializing = 0,
    PlayersTurn = 1,
    BoardPhases = 2,
    PreLoss = 3,
    Lost = 4,
    Won = 5,
}

public enum GameUITapTarget
{
    None = 0,
    Screen = 1,
    Destroy = 11,
    Swap = 10,
    Upgrade = 12,
}

public enum GravityMotion
{
    EASING = 0,
    PHYSICS = 1,
    LINEAR = 2,
}

public enum GravityTiming
{
    CONSTANT_TIME = 0,
    CONSTANT_SPEED = 1,
}

public enum HatchedScene
{
    None = 0,
    Home = 1,
    World = 2,
    Game = 3,
}

public enum ItemAction
{
    None = 0,
    Fall = 1,
    Flow = 2,
}

public enum LevelEditorMode
{
    None = 0,
    Boundary = 1,
    Items = 2,
    Mechanics = 3,
    Regions = 4,
}

/// <summary>
/// Each Star member sits one above its star count, so Star2 is 3 and Locked takes 0.
/// </summary>
public enum LevelNodeState
{
    Locked = 0,
    Star0 = 1,
    Star1 = 2,
    Star2 = 3,
    Star3 = 4,
}

public enum LevelType
{
    Moves = 0,
    Timed = 1,
    Unlimited = 2,
}

public enum LossCause
{
    None = 0,
    NoMoves = 1,
    NoMatches = 2,
    PauseQuit = 3,
    PauseRestart = 4,
}

/// <summary>
/// HasSymbolAndMatch is 3, the OR of HasSymbol 1 and HasMatch 2, though the enum is not marked
/// [Flags].
/// </summary>
internal enum MatchState
{
    HasSymbol = 1,
    HasMatch = 2,
    HasSymbolAndMatch = 3,
}

public enum MechanicType
{
    Error = 0,
    Breakable = 100,
    Catcher = 101,
    Chain = 102,
    Collector = 103,
    Destroyer = 104,
    Hoarder = 105,
    Spacer = 106,
    Spreader = 107,
    Blocker = 108,
    Roamer = 200,
    Burst = 300,
    Timer = 301,
    Clearable = 400,
    MakeItem = 401,
}

public enum PowerupType
{
    Error = 0,
    Swap = 10,
    Destroy = 11,
    Upgrade = 12,
}

/// <summary>
/// These codes do not line up with PowerupType: 10 is Destroy here but Swap there, so a cast
/// between the two enums changes the powerup.
/// </summary>
public enum ProgressEvent
{
    Error = 0,
    Unlock_Destroy = 10,
    Unlock_Swap = 11,
    Unlock_Upgrade = 12,
}

public enum RegionType
{
    Error = 0,
    None = 1,
    FTUE_Mask = 2,
    FTUE_Click = 3,
    Flowing = 10,
    Gating = 11,
    Hoarding = 12,
}

public enum RoamerType
{
    Basic = 0,
    DropsBreakables = 100,
    DropsClearables = 400,
}

public enum SelectionStyle
{
    None = 0,
    Instant = 1,
    Ripple = 2,
}

public enum ShimmerCause
{
    Fusion = 0,
    Hint = 1,
}

[Flags]
public enum WorldAccessRequirements
{
    None = 0,
    DownloadWorldBundle = 1,
    DownloadNextWorldBundle = 2,
    Other = 4,
}
