/*
 * Runs one level of a board game in which groups of matching items merge into higher values. It
 * builds the board from level data, wires board events and a chain of board phases, turns taps
 * into selections, merges and powerup uses, and tracks score, moves, combos and objectives. Board
 * callbacks such as SpaceTapped start a phase with Begin; when the final phase completes, EndTurn
 * updates moves and combo state, then starts the level-end wipe, begins a new turn or calls Lose.
 * An IGameControllerDelegate is asked at key points through out-bool handlers that can stop the
 * normal flow, and public methods carry out actions a sequence drives. Initialize or
 * EditorTestInitialize must run before StartGameplay; Awake creates pools that OnDestroy releases.
 */
#pragma warning disable 0219
#pragma warning disable 0414

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoltaVex.ThirdParty.LitJson;
using Hatched;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour, IGameControllerDelegateInterface {
 /// <summary>
 /// Pairs a HUD element key with the layer-sorting helpers that belong to it, so ChangeGameHUDLayer
 /// can move all of them as one group. InitializeHUDLayers appends runtime helpers to values and
 /// builds the Powerup1 to Powerup3 mappings with the constructor.
 /// </summary>
 [Serializable]
 public class GameHUDMapping {
   [SerializeField] private GameHUDElement _key;
   [SerializeField] private List<LayerSortingHelper> _values = new List<LayerSortingHelper>();

   public GameHUDMapping(GameHUDElement key) {
     _key = key;
   }

   public GameHUDElement key
   {
     get { return _key; }
   }

   public List<LayerSortingHelper> values
   {
     get { return _values; }
   }
 }
 /// <summary>
 /// The invalid-selection overlay tweens from the Begin colour to the End colour over this many
 /// seconds in InvalidSelectionFeedback; both default colours are red, going from a third opaque to
 /// fully transparent.
 /// </summary>
 [SerializeField] private float _invalidSelectionDuration = 1f;
 [SerializeField] private Color _invalidSelectionColorBegin = new Color(1f, 0f, 0f, 0.33f);

 [SerializeField] private Color _invalidSelectionColorEnd = new Color(1f, 0f, 0f, 0f);

 /// <summary>
 /// Checked first in IsBoardInputBlocked. BlockBoardInput sets it directly; the forced-tap
 /// coroutines set it for a while and then restore the value they found.
 /// </summary>
 private bool _blockBoardInput;
 /// <summary>
 /// While _forcedTapTarget is non-null, SpacePressed, SpaceTapped and TryUsePowerup ignore every
 /// other position. A tap on the target sets _forcedTapReceived, which ends the wait in
 /// ForceTapOnSpace.
 /// </summary>
 private GameObject _forcedTapIndicator;
 private BoardPosition _forcedTapTarget;
 private bool _forcedTapReceived;

 private IGameControllerDelegate _gameControllerDelegate;

 [SerializeField] private Board _board;
 [SerializeField][Space] private Canvas _hudCanvas;
 [SortingLayer][SerializeField] private SortingLayerSetting _hudLayer;
 [SerializeField] private List<GameHUDMapping> _hudMappings;
 /// <summary>
 /// Filled by InitializeHUDLayers from _hudMappings. Dictionary.Add throws on a repeated key, so
 /// serialized keys must be unique and that method can run only once per controller.
 /// </summary>
 private Dictionary<GameHUDElement, GameHUDMapping> _hudLookups = new Dictionary<GameHUDElement, GameHUDMapping>();

 [SerializeField][Space] private GameWalletDisplay _walletDisplay;
 [SerializeField] private MovesDisplay _movesDisplay;
 [SerializeField] private ScoreDisplay _scoreDisplay;
 [SerializeField] private Button _pauseButton;
 [SerializeField] private GemLegend _gemLegend;

 [SerializeField] private TextMeshProUGUI _selectionScoreText;
 [SerializeField] private TextMeshProUGUI _selectionBigMatchText;
 [SerializeField] private TextMeshProUGUI _selectionBigMatchShadow;
 [SerializeField] private TextMeshPro[] _selectionMaxMatchText;
 [SerializeField] private Animator _selectionMaxMatchAnim;

 [SerializeField] private GameObject _objectiveLabel;
 [SerializeField] private GameObject _objectiveContainer;
 [SerializeField] private GameObject _objectiveCloudEdge;
 [SerializeField] private Transform _objectiveSlotContainer;
 [SerializeField] private GameObject _objectiveDisplayPrefab;
 [SerializeField] private ObjectiveDisplay _objectiveDisplayScoreOnly;
 /// <summary>
 /// Keyed by the list objects held in _objectiveTypes. List uses reference equality, so lookups
 /// must pass those same list instances.
 /// </summary>
 private Dictionary<List<LevelObjective>, ObjectiveDisplay> _objectiveDisplays = new Dictionary<List<LevelObjective>, ObjectiveDisplay>();

 [SerializeField] private ComboDisplay _comboDisplay;

 [SerializeField] private GameObject _scoreCalloutPrefab;
 private List<GameObject> scoreCallouts = new List<GameObject>();

 [SerializeField] private GameObject _powerupContainer;
 /// <summary>
 /// Replaced at runtime by InitializePowerups with every PowerupDisplay under _powerupContainer,
 /// including inactive ones.
 /// </summary>
 [ReadOnly] [SerializeField] private PowerupDisplay[] _powerupDisplays;
 [SerializeField] private GameObject _noMatchPowerupBG;
 [SerializeField] private GameBackground _background;
 [SerializeField] private ComboCompleteCallout _comboCompleteCallout;
 [SerializeField] private Animator _levelEndWipeAnim;
 [SerializeField] private TextMeshProUGUI _levelEndWipeMoveText;

 [SerializeField] private GameObject _tapFeedback;
 [SerializeField] private Animator _tapFeedbackAnim;
 [SerializeField] private SpriteRenderer _tapFeedbackItem;
 [SerializeField] private SpriteRenderer _tapFeedbackSilhouette;
 /// <summary>
 /// Task that plays the tap-release animation. SpaceReleased hides the feedback only when this is
 /// not running, and a new press in SpacePressed stops it.
 /// </summary>
 private Task _tapFeedbackRelease;
 [SerializeField] private GameObject _invalidSelectionPrefab;
 [SerializeField] private GameObject _magnetBeamPrefab;
 [SerializeField] private GameObject _magnetChargePrefab;
 [SerializeField] private GameObject _mudParticles1Prefab;
 [SerializeField] private GameObject _mudParticles2Prefab;
 [SerializeField] private GameObject _mudParticles3Prefab;
 [SerializeField] private GameObject _premiumBurstItemPrefab;
 [SerializeField] private GameTooltip _tooltipAbove;
 [SerializeField] private GameTooltip _tooltipBelow;
 [SerializeField] private Transform _ftueTextContainer;
 [SerializeField] private IntroGoalDisplay _introGoalDisplay;
 [SerializeField] private NewGemDisplay _newGemDisplay;

 /// <summary>
 /// These HUD rects, the board and _powerupDragons are handed to the background's egg-hatch
 /// sequence.
 /// </summary>
 [Space][SerializeField] private RectTransform[] _topHUD;
 [SerializeField] private RectTransform[] _bottomHUD;
 private List<Transform> _powerupDragons;

 [SerializeField] private GameObject _noMatchDialog;

 [Header("State")]
 [ReadOnly][SerializeField] private GameState _state = GameState.Initializing;
 private bool _isEditorTest;
 private Action _editorTestCompletionCallback;
 private Action _editorTestRestartCallback;
 private bool _isIntro;
 /// <summary>
 /// movesRemaining is _moveLimit + _extraMovesUsed - _movesUsed; for example a limit of 20, 3
 /// bought moves and 10 used gives 13.
 /// </summary>
 private int _movesUsed;
 private int _extraMovesUsed;
 private bool _isPaused;
 /// <summary>
 /// Set by ApplyPowerup and cleared in EndTurnSequence. While it is set, the turn consumes no move,
 /// a combo stays active without a new big match, and the combo max check is skipped.
 /// </summary>
 private bool _isUsingPowerup;
 private bool _arePowerupsLocked;

 private PowerupDisplay _selectedPowerup;
 private PowerupPromptDialog _powerupPromptDialog;
 /// <summary>
 /// Objectives grouped by mechanic type in level order. Within a list, the first incomplete entry
 /// is the current one, so objectives of one type are worked through in sequence.
 /// </summary>
 private Dictionary<MechanicType, List<LevelObjective>> _objectiveTypes;
 private int _score;
 private int _scoreThisTurn;
 /// <summary>
 /// Multiplier applied to upgrade scores in ItemUpgraded while the state is Won; LevelEndWipe sets
 /// it from the moves left.
 /// </summary>
 private int _endComboMult;
 /// <summary>
 /// Highest item value made this level outside the Won state. It is compared with the stored player
 /// highest to find new gems.
 /// </summary>
 private int _bestGemMade;
 private bool _enableGemFeedbackInSequence;
 private int _numOfBestGemMade;
 /// <summary>
 /// Values of the items upgraded during the current turn; EndTurnSequence intersects them with the
 /// range of newly reached values, then clears the list.
 /// </summary>
 private List<int> _gemsMadeInTurn = new List<int>();
 private Task _hintRoutine;
 private NoMatchesFailedDialog _noMatchFailedDialog;
 private TutorialDisplay _tutorial;

 private BoardSelection _selection = new BoardSelection();
 private bool _madeBigMatchThisTurn;
 private bool _isComboModeActive;
 private bool _wasComboModeActive;
 /// <summary>
 /// _comboLevel counts up from 0 while a combo chains. _prevComboLevel holds the level recorded at
 /// the end of the previous turn and is set to -1 by DeactivateComboMode.
 /// </summary>
 private int _comboLevel;
 private int _prevComboLevel;
 private int _comboScoreTotal;

 /// <summary>
 /// Starts at -1 so that the +1 in the level-end event reports 0 when no combo happened.
 /// </summary>
 private int _bestComboChain = -1;
 private int _numOfCombosStarted;

 private bool _tooltipShownThisFrame;

 private ItemScoreSettings _scoreSettings;
 private Level _levelData;
 private LevelReference _levelReference;
 private Difficulty _difficulty;
 private int _moveLimit;
 /// <summary>
 /// AdjustForDifficulty sets this to 1, and CalculateScore multiplies every score by it.
 /// </summary>
 private float _scoreMultiplier;
 private List<BoardPhase> _phases;
 private InitialFillPhase _initialFillPhase;
 private PowerupSwapPhase _powerupSwapPhase;
 private PowerupDestroyPhase _powerupDestroyPhase;
 private PowerupDestroyPhase _freeDestroyPhase;
 private PowerupUpgradePhase _powerupUpgradePhase;
 private CombinePhase _combinePhase;
 private BreakPhase _breakPhase;
 private GravityPhase _gravityPhase;
 private FillPhase _fillPhase;
 private CollectorPhase _collectorPhase;
 private HoarderPhase _hoarderPhase;
 /// <summary>
 /// Completion of this phase calls EndTurn, which closes the turn.
 /// </summary>
 private BoardPhase _finalPhase;
 /// <summary>
 /// A gravity phase outside _phases with no break phase. It is used only by the level-end combine
 /// loop, and its completion starts the next combine pass.
 /// </summary>
 private GravityPhase _endGravityPhase;
 private GameObjectPooler.Pool _bigMatchTrailPool;
 private GameObjectPooler.Pool _endUpgradeBurstPool;
 private GameObjectPooler.Pool _endUpgradeTrailPool;
 private GameObjectPooler.Pool _invalidSelectPool;
 private GameObjectPooler.Pool _magnetBeamPool;
 private GameObjectPooler.Pool _magnetChargePool;
 private GameObjectPooler.Pool _mudBurst1Pool;
 private GameObjectPooler.Pool _mudBurst2Pool;
 private GameObjectPooler.Pool _mudBurst3Pool;
 private GameObjectPooler.Pool _objectiveCompleteTrailPool;
 private GameObjectPooler.Pool _premiumBurstItemPool;
 private GameObjectPooler.Pool _scoreCalloutPool;

 /// <summary>
 /// Record of each applied powerup: its type, the moves left at that moment and whether a free use
 /// paid for it. MentorLevelEndEvent turns these into a string.
 /// </summary>
 private class PowerupUsage {
   public PowerupUsage(PowerupType type, int movesRemaining, bool wasFree) {
     this.type = type;
     this.movesRemaining = movesRemaining;
     this.wasFree = wasFree;
   }

   public PowerupType type { get; private set; }

   public int movesRemaining { get; private set; }

   public bool wasFree { get; private set; }
 }

 private List<PowerupUsage> _powerupsUsed = new List<PowerupUsage>();
 private Dictionary<PowerupType, PowerupDisplay> _powerupDisplayLookup = new Dictionary<PowerupType, PowerupDisplay>();

 /// <summary>
 /// Items with a value below this are cleared when the intro no-match dialog continues; it stays -1
 /// until that happens.
 /// </summary>
 private int _noMatchClearItemsBelowValue = -1;

 /// <summary>
 /// Undoes sequence-driven presentation: board darkening, FTUE text and the forced-tap cursor. It
 /// also stops and destroys the delegate when that delegate is a SequenceController. OnDestroy and
 /// the debug-win path call it.
 /// </summary>
 public void DestroySequence() {
   if (_board != null) {
     _board.DarkenAroundBoard(false);
     _board.DarkenSpaces(null, true);
   }

   ClearFTUEText();

   if (_forcedTapIndicator != null) {
     Destroy(_forcedTapIndicator);
   }
   _forcedTapTarget = null;

   // The as-cast gives null for any other delegate type, so only a SequenceController is stopped.
   SequenceController sequenceController = _gameControllerDelegate as SequenceController;
   if (sequenceController != null) {
    sequenceController.Stop();
    Destroy(sequenceController.gameObject);
   }
 }

 public IGameControllerDelegate gameControllerDelegate {
  get { return _gameControllerDelegate; }
  set { _gameControllerDelegate = value; }
 }
 
 /// <summary>
 /// False whenever the delegate is not a SequenceController.
 /// </summary>
 public bool isRunningSequence
 {
  get
  {
    SequenceController sc = _gameControllerDelegate as SequenceController;
    return sc != null && sc.running;
  }
 }

 /// <summary>
 /// Always clears all darkening first. Unless removeBlackout is set or the index is -1, it then
 /// darkens every space outside the region and, if asked, around the board. If the region lookup
 /// gives null, every space is darkened.
 /// </summary>
 public void BlackoutBoard(BlackoutBoard settings) {
   _board.DarkenAroundBoard(false);
   _board.DarkenSpaces(null, true, true);

   if (!settings.removeBlackout && settings.maskRegionIndex > -1) {
     LevelRegion region = _board.GetRegionByIndex(settings.maskRegionIndex);
     _board.DarkenAroundBoard(settings.blackoutAroundBoard);
     _board.DarkenSpaces(space => {
         return region == null || !region.Contains(space.pos);
     }, false, true);
     // The HUD sorting layer is refreshed only on the path that applies a new blackout.
     LayerManager.instance.UpdateLayer(_hudLayer.id);
   }
 }

 public void BlockBoardInput(bool block) {
   _blockBoardInput = block;
 }

 public void ControlPowerupDisplays(PowerupDisplayControl action) {
   LockPowerupDisplays(action.lockPowerups);
 }

 /// <summary>
 /// Waits until any press still held is released, so that press cannot count as the forced tap. It
 /// then allows only the first position of the region, puts the cursor there and locks powerups. It
 /// waits until a tap there sets _forcedTapReceived, then restores everything.
 /// </summary>
 public IEnumerator ForceTapOnSpace(int maskRegionIndex, GameObject cursorPrefab) {
  bool previousInputState = _blockBoardInput;
  _blockBoardInput = true;
  yield return new WaitWhile(() => { return Input.GetMouseButton(0); });
  _blockBoardInput = false;

  // GetRegionByIndex must return a region here, because first is read without a null check.
  _forcedTapTarget = _board.GetRegionByIndex(maskRegionIndex).first;
  _forcedTapReceived = false;
  _forcedTapIndicator = Instantiate(cursorPrefab);
  _forcedTapIndicator.transform.position = _board.GetSpaceAt(_forcedTapTarget).transform.position;

  // Remembers whether powerups were already locked, so the unlock at the end undoes only the lock
  // taken here.
  bool werePowerupsLocked = _arePowerupsLocked;
  if (!werePowerupsLocked) { LockPowerupDisplays(true); }

  yield return new WaitUntil(() => { return _forcedTapReceived; });

  if (!werePowerupsLocked) { LockPowerupDisplays(false); }
  Destroy(_forcedTapIndicator);
  _forcedTapTarget = null;
  _forcedTapReceived = false;
  _blockBoardInput = previousInputState;
 }

 /// <summary>
 /// Gathers the layer ids of the objects that move, then re-inserts them before the first object of
 /// moveBefore or after the last object of moveAfter; moveBefore wins when both are set. Every
 /// affected layer is then updated once.
 /// </summary>
 public void ChangeGameHUDLayer(MoveGameHUDElement layerAction) {
   // The indexer throws when the element has no mapping; Powerup1 to Powerup3 exist only when the
   // matching powerup phase has a dragon.
   List<LayerSortingHelper> toMove = _hudLookups[layerAction.elementToMove].values;
   List<int> layerIdsToUpdate = toMove.Select(x => LayerManager.instance.GetLayerId(x.gameObject)).ToList();

   if(layerAction.moveBefore != GameHUDElement.None) {
     GameObject moveBeforeThis = _hudLookups[layerAction.moveBefore].values.First().gameObject;
     layerIdsToUpdate.Add(LayerManager.instance.GetLayerId(moveBeforeThis));
     for (int i = 0; i < toMove.Count; ++i) {
       LayerManager.instance.InsertBefore(toMove[i].gameObject, moveBeforeThis, false);
     }
   } else if(layerAction.moveAfter != GameHUDElement.None) {
     GameObject moveAfterThis = _hudLookups[layerAction.moveAfter].values.Last().gameObject;
     layerIdsToUpdate.Add(LayerManager.instance.GetLayerId(moveAfterThis));
     // Walking backwards while inserting right after the same anchor keeps the original order:
     // with toMove [A, B] and anchor T, inserting B gives T,B and then inserting A gives T,A,B.
     for (int i = toMove.Count - 1; i >= 0; --i) {
       LayerManager.instance.InsertAfter(moveAfterThis, toMove[i].gameObject, false);
     }
   }

   // The moved objects and the anchor can share a layer, so duplicates are removed to update each
   // layer only once.
   layerIdsToUpdate = layerIdsToUpdate.Distinct().ToList();
   for (int i = 0; i < layerIdsToUpdate.Count; ++i) {
     LayerManager.instance.UpdateLayer(layerIdsToUpdate[i]);
   }
 }

 /// <summary>
 /// Allows the new-gem popup while a sequence runs. resetProgression also resets the stored highest
 /// gem, sets the best gem made to 1 and its count to 0, and refreshes the legend.
 /// </summary>
 public void ControlGemFeedback(bool enable, bool resetProgression = false) {
   _enableGemFeedbackInSequence = enable;

   if (resetProgression) {
     PlayerProgress.instance.ResetHighestGemValue();
     _bestGemMade = 1;
     _numOfBestGemMade = 0;
     _gemLegend.UpdateGemHighlights(_bestGemMade);
   }
 }
 
 /// <summary>
 /// For Screen it waits for a fresh press and then its release; for None it only waits for release.
 /// For a powerup target it unlocks and highlights that display and waits until it is selected.
 /// GameUITapTarget values are cast to PowerupType, so the two enums share integer values.
 /// </summary>
 public IEnumerator ForceTapOnUI(GameUITapTarget uiTarget, GameObject cursorPrefab) {
   bool previousInputState = _blockBoardInput;
   _blockBoardInput = true;

   LockPowerupDisplays(true);

   if(cursorPrefab != null) {
    _forcedTapIndicator = Instantiate(cursorPrefab);
   }

   // A viewport point of (0.5, 0.5, 0.5) puts the cursor at the screen centre, half a unit in
   // front of the camera.
   if(uiTarget == GameUITapTarget.Screen || uiTarget == GameUITapTarget.None) {
     if(_forcedTapIndicator != null) {
      _forcedTapIndicator.transform.position = Camera.main.ViewportToWorldPoint(Vector3.one * 0.5f);
     }

     if(uiTarget == GameUITapTarget.Screen) {
       // GetMouseButtonDown is true only on the frame of the press, so this ends on a new press;
       // the WaitWhile below then waits for its release.
       yield return new WaitUntil(() => { return Input.GetMouseButtonDown(0); });
     }
     
     yield return new WaitWhile(() => { return Input.GetMouseButton(0); });
   } else if(Enum.IsDefined(typeof(PowerupType), (int)uiTarget)) {
     PowerupType powerupType = (PowerupType)uiTarget;
     // All displays were locked above, so only the target is unlocked by calling it directly,
     // which leaves _arePowerupsLocked true.
     _powerupDisplayLookup[powerupType].Lock(false);
     _powerupDisplayLookup[powerupType].Highlight(true);
     
     if(_forcedTapIndicator != null) {
      _forcedTapIndicator.transform.position = _powerupDisplayLookup[powerupType].tapIndicationTarget.position;
     }
     
     yield return new WaitUntil(() => { return _selectedPowerup != null && _selectedPowerup.type == powerupType; });
     _powerupDisplayLookup[powerupType].Highlight(false);
   }
   
   if(_forcedTapIndicator != null) {
     Destroy(_forcedTapIndicator);
   }

   // Because the flag is still true, this unlocks every display whatever state they had before
   // this coroutine.
   LockPowerupDisplays(false);
   _blockBoardInput = previousInputState;
 }

 public void ClearAllFTUEText()
 {
  ClearFTUEText();
 }

 /// <summary>
 /// Filters all match groups by gem value (0 means any), by minimum size (0 means any) and by being
 /// a big match, and keeps the highest-scoring group; on a tie the earlier group is kept. It can
 /// then black out everything but that group and reports whether one was found.
 /// </summary>
 public bool DetectMatch(DetectMatch settings) {
   BoardSelection detectedMatch = null;
   // With int.MinValue, the first match that passes the filters always becomes the candidate.
   int highestScore = int.MinValue;
   List<BoardSelection> allMatches = _board.GetAllMatchGroups();

   for (int i = 0; i < allMatches.Count; ++i) {
     BoardSelection match = allMatches[i];
     if (settings.gemValue > 0 && settings.gemValue != match.value) {
       continue;
     }

     // A group passes when it is at least matchSize large: with matchSize 4, a group of 3 is
     // skipped and a group of 5 is kept.
     if (settings.matchSize > 0 && settings.matchSize > match.Count) {
       continue;
     }

     if (settings.mustBeBigMatch && !IsBigMatch(match)) {
       continue;
     }

     int score = CalculateScore(match.value, match.Count);
     detectedMatch = score > highestScore ? match : detectedMatch;
     highestScore = Math.Max(highestScore, score);
   }

   if (settings.applyBlackout && detectedMatch != null) {
     _board.DarkenAroundBoard(true);
     _board.DarkenSpaces(space => {
       // A space stays lit only when it holds an item of the match's value that belongs to the
       // detected match.
       return !space.HasItem(detectedMatch.value) || !detectedMatch.Contains(space.item);
     });
   }

   return detectedMatch != null;
 }

 /// <summary>
 /// Throws when the target field is null or empty; otherwise it shows the text in the named child
 /// of the FTUE container.
 /// </summary>
 public void FTUEText(FTUEText settings) {
   if (String.IsNullOrEmpty(settings.targetTextField)) {
     throw new Exception("FTUEText SequenceAction does not have a target text field.");
   }

   DisplayFTUEText(settings.targetTextField, settings.displayText);
 }

 public void ShowEggSequence() {
   PerformEggHatchSequence();
 }

 public void ShowDragonTakeoffSequence() {
   PerformDragonTakeoffSequence();
 }

 /// <summary>
 /// Does nothing when finishLevel is false.
 /// </summary>
 public void ReturnToWorldScreen(bool finishLevel) {
   if (finishLevel) {
     Main.instance.GoToWorldScreen();
   }
 }

 /// <summary>
 /// Without finishing it goes home. When finishing, it records the result, with the star level
 /// taken from the score, and then goes to the world screen through FinishAndReturnToMap.
 /// </summary>
 public void ReturnToHomeScreen(bool finishLevel) {
   if(!finishLevel) {
     Main.instance.GoToHomeScreen();
   } else {
     Main.instance.FinishLevel(_levelReference.level, (Difficulty)GetStarProgress(), _score, true, false, true);
     FinishAndReturnToMap();
   }
 }

 public void HighlightItems(IEnumerable<BoardItem> boardItems) {

 }

 public void StartPlayerTurn() {
  SetState(GameState.PlayersTurn);
 }

 public void Pause() {
  Pause(true);
 }

 public void Unpause() {
  Pause(false);
 }

 /// <summary>
 /// Each element is shown only if its flag bit is set. When the combo display is hidden but the
 /// score is shown, the score is moved up 122 units, and each such call adds another 122.
 /// </summary>
 public void SetInterfaceElementsVisibility(GameInterfaceElements elements) {
   _objectiveLabel.SetActive((elements & GameInterfaceElements.Objectives) != 0);
   _objectiveContainer.SetActive((elements & GameInterfaceElements.Objectives) != 0);
   _scoreDisplay.gameObject.SetActive((elements & GameInterfaceElements.Score) != 0);
   _pauseButton.gameObject.SetActive((elements & GameInterfaceElements.PauseButton) != 0);
   _movesDisplay.gameObject.SetActive((elements & GameInterfaceElements.MovesCounter) != 0);
   _comboDisplay.gameObject.SetActive((elements & GameInterfaceElements.ComboDisplay) != 0);
   _gemLegend.gameObject.SetActive((elements & GameInterfaceElements.ItemLegend) != 0);
   _powerupContainer.gameObject.SetActive((elements & GameInterfaceElements.Powerups) != 0);

   if (!_comboDisplay.gameObject.activeSelf && _scoreDisplay.gameObject.activeSelf) {
     _scoreDisplay.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, 122f);
   }
 }

 /// <summary>
 /// Stores the delegate and gives it a back-reference, so it can call the public action methods on
 /// this controller.
 /// </summary>
 public void InitializeDelegate(IGameControllerDelegate gameControllerDelegate) {
   _gameControllerDelegate = gameControllerDelegate;
   _gameControllerDelegate.gameController = this;
 }

 private int movesRemaining {
  get { return _moveLimit + _extraMovesUsed - _movesUsed; }
 }

 /// <summary>
 /// Skipped while GameLauncher.isLaunching, like OnDestroy, so pools are created and destroyed
 /// under the same condition. The numbers are the counts the pools are created with.
 /// </summary>
 private void Awake() {
   if (GameLauncher.isLaunching) {
     return;
   }

   _scoreSettings = GameplayConfig.instance.itemScoring;

   _bigMatchTrailPool = GameObjectPooler.instance.CreatePool("POOL_BigMatchTrails", GameplayConfig.instance.bigMatchTrailPrefab, 2);

   _endUpgradeBurstPool = GameObjectPooler.instance.CreatePool("POOL_EndUpgradeBursts", _scoreSettings.upgradeParticleBurstPrefab, 8);
   _endUpgradeTrailPool = GameObjectPooler.instance.CreatePool("POOL_EndUpgradeTrails", _scoreSettings.particleTrailToUpgradeTargetPrefab, 6);

   _invalidSelectPool = GameObjectPooler.instance.CreatePool("POOL_InvalidSelects", _invalidSelectionPrefab, 3);

   _magnetBeamPool = GameObjectPooler.instance.CreatePool("POOL_MagnetBeams", _magnetBeamPrefab, 3);
   _magnetChargePool = GameObjectPooler.instance.CreatePool("POOL_MagnetCharges", _magnetChargePrefab, 3);

   _mudBurst1Pool = GameObjectPooler.instance.CreatePool("POOL_MudBursts1", _mudParticles1Prefab, 10);
   _mudBurst2Pool = GameObjectPooler.instance.CreatePool("POOL_MudBursts2", _mudParticles2Prefab, 10);
   _mudBurst3Pool = GameObjectPooler.instance.CreatePool("POOL_MudBursts3", _mudParticles3Prefab, 10);

   _objectiveCompleteTrailPool = GameObjectPooler.instance.CreatePool("POOL_ObjectiveCompleteTrails", GameplayConfig.instance.objectiveCompletePrefab, 3);

   _premiumBurstItemPool = GameObjectPooler.instance.CreatePool("POOL_PremiumBurstItems", _premiumBurstItemPrefab, 75);

   // Score callouts use TextMeshProUGUI, so their pool is parented to the HUD canvas.
   _scoreCalloutPool = GameObjectPooler.instance.CreatePool("POOL_ScoreCallouts", _scoreCalloutPrefab, 8, _hudCanvas.transform);

   DialogManager.onBackButtonPressed += BackButtonPressed;
 }

 /// <summary>
 /// Destroys the phases in _phases; the initial fill and end gravity phases are not in that list.
 /// It then tears down sequence state, releases every pool made in Awake, unsubscribes from the
 /// back button and clears the HUD layer.
 /// </summary>
 private void OnDestroy() {
   if (GameLauncher.isLaunching) {
     return;
   }

   if (_phases != null) {
     foreach (BoardPhase phase in _phases) {
       phase.Destroy();
     }
   }

   DestroySequence();

   GameObjectPooler.instance.DestroyPool(_bigMatchTrailPool);

   GameObjectPooler.instance.DestroyPool(_endUpgradeBurstPool);
   GameObjectPooler.instance.DestroyPool(_endUpgradeTrailPool);

   GameObjectPooler.instance.DestroyPool(_invalidSelectPool);

   GameObjectPooler.instance.DestroyPool(_magnetBeamPool);
   GameObjectPooler.instance.DestroyPool(_magnetChargePool);

   GameObjectPooler.instance.DestroyPool(_mudBurst1Pool);
   GameObjectPooler.instance.DestroyPool(_mudBurst2Pool);
   GameObjectPooler.instance.DestroyPool(_mudBurst3Pool);

   GameObjectPooler.instance.DestroyPool(_objectiveCompleteTrailPool);

   GameObjectPooler.instance.DestroyPool(_premiumBurstItemPool);

   GameObjectPooler.instance.DestroyPool(_scoreCalloutPool);

   DialogManager.onBackButtonPressed -= BackButtonPressed;

   LayerManager.instance.ClearLayer(_hudLayer.id);
 }

 /// <summary>
 /// The order matters. Difficulty is set before LoadLevelData indexes difficulties with it, and the
 /// board is built before objectives query it for remaining counts. Powerups are set up before
 /// SetupBoardPhases reads _powerupDisplayLookup, and phases before InitializeHUDLayers reads their
 /// dragons. The initial fill only begins here; items drop later in StartGameplay.
 /// </summary>
 public void Initialize(LevelState levelState) {
   Debug.Log("GameController initializing...");
   SetState(GameState.Initializing);

   _isEditorTest = false;

   // A level counts as intro when its world is the intro world; intro levels skip the life cost,
   // the combo display and the loss on moves.
   _isIntro = levelState.levelReference.worldReference.world == World.introWorld;

   // Always Easy, so the move limit and the score win threshold come from difficulties[0].
   AdjustForDifficulty(Difficulty.Easy);
   LoadLevelData(levelState.levelReference);

   BuildBoard();

   InitializeObjectives();
   InitializePowerups();

   MentorManager.instance.SendEvent(new LevelStartEvent(_levelReference));

   // An egg level replayed at a higher difficulty (currentDifficulty > 0) gets the world
   // background with no override and no egg. On its first clear it shows the next world's egg
   // tint, and the intro shows the first world's.
   if (_levelData.isEggLevel && levelState.currentDifficulty > 0) {
     _background.Initialize(_levelReference.worldReference.world.levelBGPrefab, string.Empty);
   } else {
     _background.Initialize(_levelReference.worldReference.world.levelBGPrefab, _levelData.overrideBackground);
     if (_levelData.isEggLevel) {
       _background.InitializeEgg(_levelReference.worldReference.nextWorld.LoadWorldBundle().eggTint);
     } else if (_isIntro) {
       _background.InitializeEgg(World.firstWorld.LoadWorldBundle().eggTint);
     }
   }

   _movesDisplay.SetValue(movesRemaining);
   // Passes the score threshold of each of the three difficulties; the level must define at least
   // three.
   _scoreDisplay.Initialize(new int[]{ levelState.levelReference.level.difficulties[0].score,
     levelState.levelReference.level.difficulties[1].score, levelState.levelReference.level.difficulties[2].score });

   if(!_isIntro) {
    _comboDisplay.Initialize();
   } else {
     _movesDisplay.overrideLowWarning = true;
   }

   // Passing the count rather than -1 takes the manual branch, which animates to this number
   // without the powerup-prompt check.
   UpdateMovesOnUI(movesRemaining);
   UpdateScoreOnUI();

   SetupBoardPhases();

   InitializeHUDLayers();

   _initialFillPhase.Begin();
 }

 /// <summary>
 /// Same setup as Initialize for a level under test. It skips tutorial loading, intro detection,
 /// the start event and the egg background, and stores callbacks used in place of screen changes.
 /// It starts gameplay at once.
 /// </summary>
 public void EditorTestInitialize(Level level, Action completionCallback, Action restartCallback) {
   Debug.Log("GameController initializing from editor...\n" + JsonUtility.ToJson(level));
   SetState(GameState.Initializing);

   _isEditorTest = true;
   _editorTestCompletionCallback = completionCallback;
   _editorTestRestartCallback = restartCallback;

   AdjustForDifficulty(Difficulty.Easy);
   _levelReference = level.levelReference;
   _levelData = level;
   _moveLimit = _levelData.difficulties[(int)_difficulty].limit;

   BuildBoard();

   InitializeObjectives();
   InitializePowerups();

   _background.Initialize(null, _levelData.overrideBackground);
   _scoreDisplay.Initialize(new int[]{ level.difficulties[0].score, level.difficulties[1].score, level.difficulties[2].score });

   if (!_isIntro) {
     _comboDisplay.Initialize();
   } else {
     _movesDisplay.overrideLowWarning = true;
   }

   UpdateMovesOnUI(movesRemaining);
   UpdateScoreOnUI();

   SetupBoardPhases();

   InitializeHUDLayers();

   _initialFillPhase.Begin();

   StartGameplay();
 }

 /// <summary>
 /// Records the difficulty and resets the score multiplier to 1.
 /// </summary>
 private void AdjustForDifficulty(Difficulty difficulty) {
   _difficulty = difficulty;
   _scoreMultiplier = 1f;
 }

 /// <summary>
 /// Reads the move limit for the chosen difficulty. A tutorial named by the level is instantiated
 /// inactive under the HUD canvas, and StartFirstTurn later shows it.
 /// </summary>
 private void LoadLevelData(LevelReference levelReference) {
   _levelReference = levelReference;
   _levelData = levelReference.level;
   _moveLimit = _levelData.difficulties[(int)_difficulty].limit;

   if (_levelData.tutorial != string.Empty) {
     GameObject tutorial = Instantiate(Main.instance.assetLookup.GetAsset<GameObject>(_levelData.tutorial));
     tutorial.transform.SetParent(_hudCanvas.transform, false);
     tutorial.SetActive(false);
     _tutorial = tutorial.GetComponent<TutorialDisplay>();
   }
 }

 /// <summary>
 /// Handlers are registered before Build, so events raised while building reach this controller:
 /// taps, presses, releases, upgrades and mechanic progress or completion.
 /// </summary>
 private void BuildBoard() {
   _board.InitializeSettings(_levelData);
   _board.SetEventHandlers(SpaceTapped, SpacePressed, SpaceReleased, ItemUpgraded,
     MechanicProgressed, MechanicCompleted);
   _board.Build(_levelData);
 }

 /// <summary>
 /// Copies each level objective into a new object and groups the copies by mechanic type, keeping
 /// level order. Each group gets one display. With no objectives, the score-only display is shown
 /// and marked done on the first star.
 /// </summary>
 private void InitializeObjectives() {
   _objectiveTypes = new Dictionary<MechanicType, List<LevelObjective>>();

   // In the intro the objective container is centred horizontally and the cloud edge is hidden.
   if (_isIntro) {
     RectTransform containerRect = _objectiveContainer.GetComponent<RectTransform>();
     Vector2 containerRectAnchor = containerRect.anchoredPosition;
     containerRect.anchoredPosition = new Vector2(0f, containerRectAnchor.y);
     _objectiveCloudEdge.SetActive(false);
   }

   for (int i = 0; i < _levelData.objectives.Count; ++i) {
     LevelObjective initialObjective = _levelData.objectives[i];
     LevelObjective objective = new LevelObjective() {
       amount = initialObjective.amount,
       spaceType = initialObjective.spaceType,
       detail = initialObjective.detail
     };

     if (!_objectiveTypes.ContainsKey(objective.spaceType)) {
       _objectiveTypes.Add(objective.spaceType, new List<LevelObjective>());
     }

     objective.Initialize();
     _objectiveTypes[objective.spaceType].Add(objective);

     Debug.Log("Initialized Objective: " + objective + "\n" + JsonMapper.ToJson(objective));
   }

   foreach (List<LevelObjective> objectiveList in _objectiveTypes.Values) {
     AddObjectiveListToUI(objectiveList);
   }

   // The score-only display is active exactly when no objectives exist, and only then is the star
   // handler subscribed.
   _objectiveDisplayScoreOnly.gameObject.SetActive(_objectiveTypes.Count == 0);
   if (_objectiveDisplayScoreOnly.gameObject.activeSelf) {
     _scoreDisplay.onStarEarned += OnStarEarned;
   }
 }

 /// <summary>
 /// Star index 0 is the first threshold; reaching it sets the score-only display's count to 0.
 /// </summary>
 private void OnStarEarned(int starIndex) {
   if (starIndex == 0 && _objectiveDisplayScoreOnly.gameObject.activeSelf) {
     _objectiveDisplayScoreOnly.UpdateCount(0, Vector3.zero);
   }
 }

 /// <summary>
 /// Each display is enabled only when the player has the unlock progress event for its type, or
 /// always in an editor test, and only enabled displays raise PowerupSelection. Free uses from the
 /// level go only to unlocked types. Add throws if two displays share a type.
 /// </summary>
 private void InitializePowerups() {
   _powerupDisplays = _powerupContainer.GetComponentsInChildren<PowerupDisplay>(true);
   for (int i = 0; i < _powerupDisplays.Length; ++i) {
     PowerupType type = _powerupDisplays[i].type;

     if (!_isEditorTest && !PlayerProgress.instance.HasProgressEvent(type.ToProgressEvent())) {
       _powerupDisplays[i].Initialize(type, false);
     } else {
       _powerupDisplays[i].Initialize(type, true);
       _powerupDisplays[i].onSelectionChange += PowerupSelection;
     }

     _powerupDisplayLookup.Add(type, _powerupDisplays[i]);
   }

   foreach (LevelFreePowerup powerup in _levelData.freePowerups) {
     if (_isEditorTest || PlayerProgress.instance.HasProgressEvent(powerup.type.ToProgressEvent())) {
       _powerupDisplayLookup[powerup.type].AddFreeUses(powerup.amount);
     }
   }

   _powerupDragons = new List<Transform>();
 }

 /// <summary>
 /// Builds the phase graph. Powerup, combine and initial fill phases lead into break, and break
 /// leads into gravity. Gravity leads to fill or break, fill to collector, collector to hoarder or
 /// break, and hoarder to final or break.
 /// </summary>
 private void SetupBoardPhases() {
   _phases = new List<BoardPhase>();

   _initialFillPhase = new InitialFillPhase(_board);
   _initialFillPhase.onComplete += onBoardPhaseComplete;

   // The lookup must hold Swap, Destroy and Upgrade displays or these lines throw; each powerup
   // phase adds its dragon, if any, to _powerupDragons.
   _powerupSwapPhase = new PowerupSwapPhase(_board, _powerupDisplayLookup[PowerupType.Swap]);
   _powerupSwapPhase.onComplete += onPowerupPhaseComplete;
   if(_powerupSwapPhase.dragon != null) { _powerupDragons.Add(_powerupSwapPhase.dragon.transform); }
   _phases.Add(_powerupSwapPhase);

   _powerupDestroyPhase = new PowerupDestroyPhase(_board, _powerupDisplayLookup[PowerupType.Destroy]);
   _powerupDestroyPhase.onComplete += onPowerupPhaseComplete;
   if (_powerupDestroyPhase.dragon != null) { _powerupDragons.Add(_powerupDestroyPhase.dragon.transform); }
   _phases.Add(_powerupDestroyPhase);

   _powerupUpgradePhase = new PowerupUpgradePhase(_board, _powerupDisplayLookup[PowerupType.Upgrade]);
   _powerupUpgradePhase.onComplete += onPowerupPhaseComplete;
   if (_powerupUpgradePhase.dragon != null) { _powerupDragons.Add(_powerupUpgradePhase.dragon.transform); }
   _phases.Add(_powerupUpgradePhase);

   _combinePhase = new CombinePhase(_board);
   _combinePhase.onComplete += onBoardPhaseComplete;
   _combinePhase.onComboModeActivate += onComboModeActivated;
   _phases.Add(_combinePhase);

   _breakPhase = new BreakPhase(_board);
   _breakPhase.onComplete += onBoardPhaseComplete;
   _phases.Add(_breakPhase);

   _gravityPhase = new GravityPhase(_board, _breakPhase);
   _gravityPhase.InitializeCatchers();
   _gravityPhase.onComplete += onBoardPhaseComplete;
   _phases.Add(_gravityPhase);

   _fillPhase = new FillPhase(_board);
   _fillPhase.onComplete += onBoardPhaseComplete;
   _phases.Add(_fillPhase);

   _collectorPhase = new CollectorPhase(_board, _breakPhase);
   _collectorPhase.onComplete += onBoardPhaseComplete;
   _phases.Add(_collectorPhase);

   _hoarderPhase = new HoarderPhase(_board, _breakPhase);
   _hoarderPhase.onComplete += onBoardPhaseComplete;
   // The hoarder rechecks its connections whenever items fall, a space is destroyed, items are
   // swapped or an item is upgraded by a powerup.
   _gravityPhase.onItemsFallBegin += _hoarderPhase.CheckForBrokenConnections;
   _powerupDestroyPhase.onSpaceDestroyed += _hoarderPhase.CheckForBrokenConnections;
   _powerupSwapPhase.onItemsSwapped += _hoarderPhase.CheckForBrokenConnections;
   _powerupUpgradePhase.onItemUpgraded += _hoarderPhase.CheckForBrokenConnections;
   _phases.Add(_hoarderPhase);

   _finalPhase = new FinalPhase(_board);
   _finalPhase.onComplete += onFinalPhaseComplete;
   _phases.Add(_finalPhase);

   _initialFillPhase.ConfigureStateFlow(_breakPhase);
   _powerupSwapPhase.ConfigureStateFlow(_breakPhase);
   _powerupDestroyPhase.ConfigureStateFlow(_breakPhase);
   _powerupUpgradePhase.ConfigureStateFlow(_breakPhase);
   _combinePhase.ConfigureStateFlow(_breakPhase);
   _breakPhase.ConfigureStateFlow(_gravityPhase);
   _gravityPhase.ConfigureStateFlow(_fillPhase, _breakPhase);
   _fillPhase.ConfigureStateFlow(_collectorPhase);
   _collectorPhase.ConfigureStateFlow(_hoarderPhase, _breakPhase);
   _hoarderPhase.ConfigureStateFlow(_finalPhase, _breakPhase);

   // Separate gravity phase for the level-end combine loop; it is never added to _phases, so
   // ResetAllPhases and OnDestroy skip it.
   _endGravityPhase = new GravityPhase(_board);
   _endGravityPhase.onComplete += onLevelEndCombineComplete;
 }

 /// <summary>
 /// Registers HUD layer groups. It copies the serialized mappings, appends the combo display's
 /// dragon parts and the powerup dragons (Destroy, Swap, Upgrade), then adds every helper to the
 /// HUD layer and updates it. The per-powerup mappings are built afterwards from index 0, 1 or 2 of
 /// the highlight, dragon and button lists.
 /// </summary>
 private void InitializeHUDLayers() {
   foreach (GameHUDMapping layerMapping in _hudMappings) {
     _hudLookups.Add(layerMapping.key, layerMapping);
   }

   if(_comboDisplay.dragon != null) {
     _hudLookups[GameHUDElement.BillyBody].values.Add(_comboDisplay.dragon.body.GetComponent<LayerSortingHelper>());
     _hudLookups[GameHUDElement.BillyFace].values.Add(_comboDisplay.dragon.face.GetComponent<LayerSortingHelper>());
   }

   GameHUDMapping powerupDragonLayers = _hudLookups[GameHUDElement.PowerupDragons];
   if (_powerupDestroyPhase.dragon != null) { powerupDragonLayers.values.Add(_powerupDestroyPhase.dragon.GetComponent<LayerSortingHelper>()); }
   if (_powerupSwapPhase.dragon != null) { powerupDragonLayers.values.Add(_powerupSwapPhase.dragon.GetComponent<LayerSortingHelper>()); }
   if (_powerupUpgradePhase.dragon != null) { powerupDragonLayers.values.Add(_powerupUpgradePhase.dragon.GetComponent<LayerSortingHelper>()); }

   foreach (GameHUDMapping layerMapping in _hudMappings) {
     foreach (LayerSortingHelper helper in layerMapping.values) {
       LayerManager.instance.AddObject(helper.gameObject, _hudLayer.id);
     }
   }
   LayerManager.instance.UpdateLayer(_hudLayer.id);

   // These mappings are added after registration, so their helpers, which are already registered
   // through other keys, are not added to the layer a second time.
   if (_powerupDestroyPhase.dragon != null) {
     GameHUDMapping mapping = new GameHUDMapping(GameHUDElement.Powerup1);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupHighlights].values[0]);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupDragons].values[0]);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupButtons].values[0]);
     _hudLookups.Add(mapping.key, mapping);
   }

   if (_powerupSwapPhase.dragon != null) {
     GameHUDMapping mapping = new GameHUDMapping(GameHUDElement.Powerup2);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupHighlights].values[1]);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupDragons].values[1]);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupButtons].values[1]);
     _hudLookups.Add(mapping.key, mapping);
   }

   if (_powerupUpgradePhase.dragon != null) {
     GameHUDMapping mapping = new GameHUDMapping(GameHUDElement.Powerup3);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupHighlights].values[2]);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupDragons].values[2]);
     mapping.values.Add(_hudLookups[GameHUDElement.PowerupButtons].values[2]);
     _hudLookups.Add(mapping.key, mapping);
   }
 }

 /// <summary>
 /// Shows the goal introduction first. Then it deducts a life outside the intro, starts the level
 /// timer outside editor tests and drops the initial items.
 /// </summary>
 public void StartGameplay() {
   StartCoroutine(ShowObjectivesDialog(() => {
     if (!_isIntro) {
       // This deduction pairs with ClearAllDeferred on lives in Won and ProcessAllDeferred in
       // GiveUp and Restart.
       Inventory.instance.GetCurrency(CurrencyType.Lives).Adjust(-1, true);
     }

     if (!_isEditorTest) {
       TimeController.StartTimer("levelDuration");
     }

     _initialFillPhase.DropItems();
   }));
 }

 /// <summary>
 /// Skipped for the intro. With objectives, it introduces only the first objective of the first
 /// type in dictionary order: MakeItem shows the amount and target value, other types show the
 /// amount remaining. With no objectives it shows the score goal. If no setting exists for the
 /// type, nothing is shown.
 /// </summary>
 private IEnumerator ShowObjectivesDialog(Action onComplete = null) {
   if (!_isIntro) {
     if (_objectiveTypes.Count > 0) {
       LevelObjective objective = _objectiveTypes.First().Value.First();
       IntroGoalSettings.IntroGoalData setting = GameplayConfig.instance.introGoalSettings.GetSetting(objective.spaceType);

       if (setting != null) {
         if (objective.spaceType == MechanicType.MakeItem) {
           yield return StartCoroutine(_introGoalDisplay.Show(setting, objective.amount, objective.detail));
         } else {
           yield return StartCoroutine(_introGoalDisplay.Show(setting, ObjectiveAmountRemaining(objective)));
         }
       }
     } else {
       yield return StartCoroutine(_introGoalDisplay.ShowScoreGoal());
     }
   }

   if (onComplete != null) {
     onComplete();
   }
 }

 /// <summary>
 /// Every objective of every type must be complete. If there are no objectives and this is not the
 /// intro, the score must also reach the threshold: with 5000 needed, 4800 fails and 5000 passes.
 /// </summary>
 public bool AreWinConditionsMet() {
   foreach (var objective in _objectiveTypes.Values.SelectMany(x => x)) {
     if (!objective.isComplete) {
       return false;
     }
   }

   if (!_isIntro && _objectiveTypes.Count == 0 && _score < _levelData.difficulties[(int)_difficulty].score) {
     return false;
   }

   return true;
 }

 /// <summary>
 /// Restarts the hint timer every turn. While the state is still Initializing, the first turn goes
 /// through StartFirstTurn; otherwise the state becomes PlayersTurn.
 /// </summary>
 private void BeginNewTurn() {
   if (_hintRoutine != null && _hintRoutine.Running) {
     _hintRoutine.Stop();
   }
   _hintRoutine = new Task(HintRoutine(), true);

   if (_state == GameState.Initializing) {
     StartCoroutine(StartFirstTurn());
     return;
   }

   SetState(GameState.PlayersTurn);
 }

 /// <summary>
 /// Shows the tutorial and waits until it is hidden or absent, then asks the delegate. If the
 /// delegate says not to continue, the state stays Initializing until something calls
 /// StartPlayerTurn.
 /// </summary>
 private IEnumerator StartFirstTurn() {
   if (_tutorial != null) {
     _tutorial.gameObject.SetActive(true);
     _tutorial.Initialize();
   }

   yield return new WaitUntil(() => {
     return _tutorial == null || !_tutorial.gameObject.activeSelf;
   });

   bool shouldContinue = true;
   _gameControllerDelegate.HandleWillStartGame(out shouldContinue);
   if (shouldContinue) {
     SetState(GameState.PlayersTurn);
   }
 }

 /// <summary>
 /// The no-match check comes first and applies to the intro as well; the intro never loses on
 /// moves.
 /// </summary>
 private LossCause CheckForLoss() {
   if (!_board.HasValidMatches(NoMatchCheckPredicate)) {
     return LossCause.NoMatches;
   }

   if (_isIntro) {
     return LossCause.None;
   }

   if (movesRemaining <= 0) {
     return LossCause.NoMoves;
   }

   return LossCause.None;
 }

 /// <summary>
 /// Pairs where either space is being hoarded do not count as valid matches.
 /// </summary>
 private bool NoMatchCheckPredicate(BoardSpace a, BoardSpace b) {
   return !(a.isBeingHoarded || b.isBeingHoarded);
 }

 private void EndTurn() {
   StartCoroutine(EndTurnSequence());
 }

 /// <summary>
 /// Runs after the final phase. It updates combo flags, consumes a move if needed and handles the
 /// combo max sequence. It works out newly reached gem values, clears the selection, then after any
 /// new-gem popup checks for a win, a loss or the next turn.
 /// </summary>
 private IEnumerator EndTurnSequence() {
   _wasComboModeActive = _isComboModeActive;
   // && binds tighter than ||: a combo stays active after a big match this turn, or if it was
   // active and this turn used a powerup. A normal turn without a big match ends it.
   _isComboModeActive = _madeBigMatchThisTurn || _isComboModeActive && _isUsingPowerup;
   _madeBigMatchThisTurn = false;

   if (ShouldConsumeMove()) {
     _movesUsed++;
     UpdateMovesOnUI(-1);
   }

   if (!_isUsingPowerup) {
     // _prevComboLevel is still last turn's level here, so a maxed combo lasts one more turn. With
     // maxComboLevel 5, level 4 is reached in one turn and the max sequence and deactivation run
     // at the end of the next.
     if (IsComboMaxed(_prevComboLevel)) {
       LockPowerupDisplays(true);
       yield return StartCoroutine(_comboDisplay.MaxSequenceBegin(_comboScoreTotal));
       StartCoroutine(_comboDisplay.MaxSequenceEnd());
       DeactivateComboMode();
       LockPowerupDisplays(false);
     } else {
       _prevComboLevel = _comboLevel;
     }
   } else {
     _isUsingPowerup = false;
   }

   // New gems are values above the stored highest, at least 2, that were also made this turn: with
   // a stored highest of 3, a best of 6 and [4, 6, 2] made this turn, the result is [4, 6].
   List<int> newGems = new List<int>();
   if (_bestGemMade > PlayerProgress.instance.highestGemValueMade && _bestGemMade >= 2) {
     int lowerBound = Mathf.Max(PlayerProgress.instance.highestGemValueMade + 1, 2);
     newGems = Enumerable.Range(lowerBound, _bestGemMade - lowerBound + 1).Intersect(_gemsMadeInTurn).ToList();

     PlayerProgress.instance.UpdateHighestGemValue(_bestGemMade);
   }
   _gemsMadeInTurn.Clear();

   ClearSelection();
   // A win takes precedence and drops any combo. Otherwise a combo that ended this turn is
   // deactivated before the loss check decides between a new turn and Lose.
   ShowNewGemFeedback(newGems, () => {
     if (AreWinConditionsMet()) {
       if(_wasComboModeActive || _isComboModeActive) { DeactivateComboMode(); }
       StartCoroutine(LevelEndWipe());
     } else {
       if (_wasComboModeActive && !_isComboModeActive) { DeactivateComboMode(); }
       LossCause cause = CheckForLoss();
       if (cause == LossCause.None) {
         BeginNewTurn();
       } else {
         Lose(cause);
       }
     }
   });
 }

 /// <summary>
 /// Counts the thresholds reached in order and stops at the first one not reached, minus one. With
 /// 1000/2000/3000, a score of 2500 gives 1 and a score of 500 gives -1, and that value is cast to
 /// Difficulty.
 /// </summary>
 private int GetStarProgress() {
   int index = -1;
   foreach (LevelDifficultySetting difficulty in _levelData.difficulties) {
     if (_score < difficulty.score) {
       break;
     }
     index++;
   }

   return index;
 }

 private void FinishAndReturnToMap() {
   Main.instance.GoToWorldScreen(null, true);
 }

 /// <summary>
 /// Leaving through pause while the no-match panel is open counts as a NoMatches loss. It sends the
 /// end event and sets Lost, records the failure outside editor tests, settles deferred life
 /// changes and shows the loss display.
 /// </summary>
 private void GiveUp(LossCause cause, GameObject sourceDialog = null) {
   AudioManager.instance.PlayMusic("GameLose");

   if(cause == LossCause.PauseQuit && _noMatchDialog.activeSelf) { cause = LossCause.NoMatches; }
   MentorLevelEndEvent(false, cause.ToString());

   Debug.Log("Gave up due to: " + cause);

   SetState(GameState.Lost);
   
   if (!_isEditorTest) {
     PlayerProgress.instance.LevelFailed(_levelReference);
   }
   Inventory.instance.GetCurrency(CurrencyType.Lives).ProcessAllDeferred();

   ShowLossDisplay(cause, sourceDialog);
 }

 /// <summary>
 /// Enters PreLoss. For NoMatches the delegate may stop the flow. The intro then shows its own
 /// dialog, which clears low items and resumes play; other levels ask the delegate again and show
 /// the pre-loss display. Other causes only go through HandlePreLostGame.
 /// </summary>
 private void Lose(LossCause cause) {
   Debug.Log("Loss due to: " + cause);

   SetState(GameState.PreLoss);

   bool shouldContinue = true;
   if (cause == LossCause.NoMatches) {
     _gameControllerDelegate.HandleNoMatches(out shouldContinue);
     if (shouldContinue) {
       if (_isIntro) {
         IntroFTUENoMatchDialog introNoMatchDialog = DialogManager.ShowDialog<IntroFTUENoMatchDialog>();
         introNoMatchDialog.onContinue = () => {
           // The clear threshold is the MakeItem target minus 2, at least 2: a target of 6 clears
           // items below 4, and a target of 3 clears items below 2.
           _noMatchClearItemsBelowValue = Math.Max(2, GetCurrentObjective(MechanicType.MakeItem).detail - 2);
           _board.ClearBoardSpaces(NoMatchIntroClearPredicate);
           SetState(GameState.BoardPhases);
           // Resetting the phases and starting gravity lets the cleared spaces refill through the
           // fill, collector, hoarder and final phases, and the final phase then ends the turn as
           // usual.
           ResetAllPhases();
           _gravityPhase.Begin();
         };
       } else {
         _gameControllerDelegate.HandlePreLostGame(out shouldContinue);
         if(shouldContinue) {
          ShowPreLossDisplay(cause);
         }
       }
     }
   } else {
     _gameControllerDelegate.HandlePreLostGame(out shouldContinue);
     if(shouldContinue) {
      ShowPreLossDisplay(cause);
     }
   }
 }

 private bool NoMatchIntroClearPredicate(BoardSpace space) {
   return !space.IsBlocked() && space.item != null && space.item.value < _noMatchClearItemsBelowValue;
 }

 /// <summary>
 /// Pausing clears any selection and closes the powerup prompt; unpausing only clears the flag.
 /// Time.timeScale is handled by ShowPauseDisplay.
 /// </summary>
 private void Pause(bool yes) {
   _isPaused = yes;
   if (yes && _selection.Count > 0) {
     ClearSelection();
   }

   if(yes) {
     ClosePowerupPrompt();
   }
 }

 /// <summary>
 /// Editor tests hand off to their restart callback. Otherwise the state becomes Lost and deferred
 /// life changes are settled. With a life left, the dialog is destroyed and the level reloads; with
 /// none, the lives store opens, and buying there calls Restart again.
 /// </summary>
 private void Restart(LossCause cause, MonoBehaviour sourceDialog) {
   if (_isEditorTest) {
     _editorTestRestartCallback();
     return;
   }

   Debug.Log("Restart level due to: " + cause);

   SetState(GameState.Lost);

   Currency lives = Inventory.instance.GetCurrency(CurrencyType.Lives);
   lives.ProcessAllDeferred();
   if (lives.total > 0) {
     Destroy(sourceDialog.gameObject);
     Main.instance.GoToGameScreen(PlayerProgress.instance.GetLevelState(_levelReference));
   } else {
     ShowLivesDisplay(sourceDialog);
   }
 }

 /// <summary>
 /// Entering BoardPhases clears big-match highlights. Entering PlayersTurn resets the turn score,
 /// refreshes match connections and notifies the delegate before _state changes, so handlers still
 /// see the old state. Any state from PreLoss on closes the powerup prompt.
 /// </summary>
 private void SetState(GameState newState) {
   switch (newState) {
     case GameState.BoardPhases:
       _board.ClearAllBigMatchHighlights();
       break;
     case GameState.PlayersTurn:
       _scoreThisTurn = 0;
       UpdateMatchConnections();
       gameControllerDelegate.HandlePlayerTurnStart();
       break;
   }  

   if(newState >= GameState.PreLoss) {
     ClosePowerupPrompt();
   }

   Debug.Log("Starting GameState [" + newState + "]");
   _state = newState;
 }

 /// <summary>
 /// Discards the deferred lives adjustments, sends the win event and asks the delegate whether to
 /// continue. Editor tests end through their callback.
 /// </summary>
 private void Won() {
   Inventory.instance.GetCurrency(CurrencyType.Lives).ClearAllDeferred();
   MentorLevelEndEvent(true, string.Empty);
   bool shouldContinue = true;
   _gameControllerDelegate.HandleWonGame(out shouldContinue);

   if (shouldContinue) {
     if (_isEditorTest) {
       _editorTestCompletionCallback();
       return;
     }

     // An egg level on its first clear (currentDifficulty <= 0) records the result and runs the
     // hatch sequence instead of the won dialog.
     if (_levelData.isEggLevel && _levelData.levelState.currentDifficulty <= 0) {
       Main.instance.FinishLevel(_levelData, (Difficulty)GetStarProgress(), _score, true, false, false);
       InitiateEggHatchSequence();
     } else {
       // Read before FinishLevel runs, so the won dialog can compare it with the new star result.
       Difficulty previousDifficulty = _levelData.levelState.completedDifficulty;
       Main.instance.FinishLevel(_levelReference.level, (Difficulty)GetStarProgress(), _score, true, false, true);
       ShowWonDisplay(previousDifficulty);
     }
   }
 }

 /// <summary>
 /// Spends one extra-moves item and saves the inventory at once, adds the configured number of
 /// moves, re-enables the low-moves warning, animates the counter, unpauses and starts a new turn.
 /// </summary>
 private void UseExtraMoves() {
   AudioManager.instance.PlayMusic("Game");
   Inventory.instance.GetCurrency(CurrencyType.ExtraMoves).Adjust(-1);
   PersistentStore.instance.UpdateTrackedObject(Inventory.instance);
   PersistentStore.instance.WriteAll();
   _extraMovesUsed += Main.instance.economySettings.movesGainedFromUsage;

   _movesDisplay.overrideLowWarning = false;

   UpdateMovesOnUI(-1);

   Pause(false);
   BeginNewTurn();
 }

 /// <summary>
 /// The pause button works before PreLoss, and in PreLoss only while the no-match panel is open.
 /// </summary>
 private void Update() {
   _board.UpdateComboVisuals();
   _pauseButton.interactable = _state < GameState.PreLoss || (_state == GameState.PreLoss && _noMatchDialog.gameObject.activeSelf);

   // Any press hides both tooltips unless one was opened this frame; LateUpdate resets the flag,
   // so it protects only a tooltip opened in the same frame.
   if (Input.GetMouseButtonDown(0) && !_tooltipShownThisFrame) {
     _tooltipAbove.Hide();
     _tooltipBelow.Hide();
   }
 }

 /// <summary>
 /// Android-style back opens the pause menu only after initialization and only when the pause
 /// button is visible and usable.
 /// </summary>
 private void BackButtonPressed() {
   if (_state > GameState.Initializing && _pauseButton.gameObject.activeSelf && _pauseButton.interactable) {
     ShowPauseDisplay();
   }
 }

 private void LateUpdate() {
   _tooltipShownThisFrame = false;
 }
 
 /// <summary>
 /// The wallet slides in while the store is open. Buying lives closes the store and retries through
 /// Restart with the same source dialog.
 /// </summary>
 private void ShowLivesDisplay(MonoBehaviour sourceDialog) {
   LivesStoreDisplay dlg = DialogManager.ShowDialog<LivesStoreDisplay>();
   _walletDisplay.SlideIn();

   dlg.onBoughtLives += () => {
     Destroy(dlg.gameObject);
     _walletDisplay.SlideOut();
     Restart(LossCause.None, sourceDialog);
   };

   dlg.onClosed += () => {
     _walletDisplay.SlideOut();
   };
 }

 /// <summary>
 /// For NoMoves, a player with no extra-moves items gets the purchase dialog and one with items
 /// gets the use dialog; both can give up or continue with UseExtraMoves. For NoMatches, the inline
 /// panel lets the player use a powerup, and ApplyPowerup later hides it.
 /// </summary>
 private void ShowPreLossDisplay(LossCause cause) {
   if (cause == LossCause.NoMoves) {
     AudioManager.instance.PlayMusic("NoMoves");

     // total is compared with exactly 0 to pick the purchase dialog; any other value gets the use
     // dialog.
     if (Inventory.instance.GetCurrency(CurrencyType.ExtraMoves).total == 0) {
       NoMovesDialog dlg = DialogManager.ShowDialog<NoMovesDialog>();
       dlg.Initialize();
       _walletDisplay.SlideIn();

       dlg.onGiveUpPressed += () => {
         GiveUp(cause, dlg.gameObject);
         _walletDisplay.SlideOut();
       };

       dlg.onBoughtExtraMoves += () => {
         Destroy(dlg.gameObject);
         UseExtraMoves();
         _walletDisplay.SlideOut();
       };
     } else {
       NoMovesUseDialog dlg = DialogManager.ShowDialog<NoMovesUseDialog>();
       dlg.Initialize();
       dlg.onGiveUpPressed += () => {
         GiveUp(cause, dlg.gameObject);
       };
       dlg.onUseExtraMovesPressed += () => {
         Destroy(dlg.gameObject);
         UseExtraMoves();
       };
     }
   } else if (cause == LossCause.NoMatches) {
     AudioManager.instance.PlayMusic("GameLose");

     // The inline no-match panel is used only once the Destroy powerup is unlocked, or in an
     // editor test; otherwise the failure dialog leads straight to GiveUp.
     bool hasPUDisplay = PlayerProgress.instance.HasProgressEvent(ProgressEvent.Unlock_Destroy);
     _noMatchPowerupBG.SetActive(hasPUDisplay);

     if (!hasPUDisplay && !_isEditorTest) {
       _noMatchFailedDialog = DialogManager.ShowDialog<NoMatchesFailedDialog>();
       _noMatchFailedDialog.onContinuePressed += () => {
         GiveUp(cause, null);
       };
     } else {
      _noMatchDialog.SetActive(true);
      _background.Darken(true);
      StartCoroutine(Tweens.FadeOverTime(_noMatchDialog.GetComponent<CanvasGroup>(), 1f, 0.25f));
     }
   }
 }

 /// <summary>
 /// Editor tests only remove the source dialog and call the completion callback. Otherwise, once
 /// the combo display has flown off, it replaces the source dialog with the lost dialog and its
 /// retry and quit actions.
 /// </summary>
 private void ShowLossDisplay(LossCause cause, GameObject sourceDialog = null) {
   if (_isEditorTest) {
     if (sourceDialog != null) {
       Destroy(sourceDialog);
     }
     _editorTestCompletionCallback();
     return;
   }

   _comboDisplay.FlyOffTop(() => {
     if (sourceDialog != null) {
       Destroy(sourceDialog);
     }

     GameLostDialog dlg = DialogManager.ShowDialog<GameLostDialog>();

     dlg.Initialize(_score);

     if (_objectiveTypes.Count > 0) {
       // The hint is chosen by the first objective type, with MechanicType.Error as the key for
       // score-only levels.
       dlg.ShowRandomHint(GameplayConfig.instance.failHintSettings.GetSetting(_objectiveTypes.First().Key));
     } else {
       dlg.ShowRandomHint(GameplayConfig.instance.failHintSettings.GetSetting(MechanicType.Error));
     }

     dlg.onRetryPressed += () => {
       Restart(cause, dlg);
     };

     dlg.onQuitPressed += () => {
       Main.instance.GoToWorldScreen();
     };
   });
 }

 /// <summary>
 /// Freezes time with timeScale 0, and every dialog action that leaves or resumes sets it back to
 /// 1. Closing the dialog always slides the wallet out. The debug actions force a no-match loss, a
 /// no-moves loss or a win.
 /// </summary>
 public void ShowPauseDisplay() {
   Time.timeScale = 0f;
   Pause(true);

   PauseDialog dlg = DialogManager.ShowDialog<PauseDialog>();
   if (!_isEditorTest) {
    dlg.Initialize(_levelReference);
   }
   _walletDisplay.SlideIn();

   dlg.onDestroy += () => {
     _walletDisplay.SlideOut();
   };

   dlg.onBackToMapPressed += () => {
     Time.timeScale = 1f;
     GiveUp(LossCause.PauseQuit, null);
   };

   dlg.onReplayPressed += () => {
     Time.timeScale = 1f;
     MentorLevelEndEvent(false, LossCause.PauseRestart.ToString());
     Restart(LossCause.PauseRestart, dlg);
   };

   dlg.onResumePressed += () => {
     Time.timeScale = 1f;
     Pause(false);
   };

   dlg.onDebugLoseMatchesPressed += () => {
     Time.timeScale = 1f;
     Pause(false);
     SetState(GameState.PreLoss);
     ShowPreLossDisplay(LossCause.NoMatches);
   };

   dlg.onDebugLoseMovesPressed += () => {
     Time.timeScale = 1f;
     Pause(false);
     Lose(LossCause.NoMoves);
   };

   dlg.onDebugWinPressed += () => {
     Time.timeScale = 1f;

     // The debug win tops the score up to the first threshold, so AreWinConditionsMet and the star
     // count agree, then runs the normal level-end wipe.
     if (_score < _levelData.difficulties[0].score) {
      GainScore(_levelData.difficulties[0].score - _score);
     }

     DestroySequence();
     StartCoroutine(LevelEndWipe());
   };
 }

 /// <summary>
 /// The wallet slides in only when premium currency has deferred adjustments to show. The won
 /// dialog appears after the combo display flies off, and Next returns to the map.
 /// </summary>
 private void ShowWonDisplay(Difficulty previousCompletedDifficulty) {
   if (Inventory.instance.GetCurrency(CurrencyType.Premium).deferredAdjustments > 0) {
     _walletDisplay.SlideIn();
   }

   _movesDisplay.overrideLowWarning = true;

   _comboDisplay.FlyOffTop(() => {
     GameWonDialog dlg = DialogManager.ShowDialog<GameWonDialog>();
     dlg.Initialize((Difficulty)GetStarProgress(), previousCompletedDifficulty, _score, _levelReference);
     dlg.onNextPressed += FinishAndReturnToMap;
   });
 }

 /// <summary>
 /// On an open space, press feedback appears only when pressing an item that is already in a
 /// selection of at least two, which is the tap that will merge. On a blocked space it shows the
 /// mechanic tooltip unless a powerup is selected.
 /// </summary>
 private void SpacePressed(BoardSpace space, EventArgs e) {
   if (IsBoardInputBlocked()) {
     return;
   }

   if (!space.IsBlocked()) {
     if(space.item == null || space.isLocked) {
       return;
     }

     // A selection of one item cannot merge, so no preview is shown.
     if(_selection.Count < 2) {
       return;
     }

     if(!_selection.Contains(space.item)) {
       return;
     }

     if(_forcedTapTarget != null && !space.pos.Equals(_forcedTapTarget)) {
      return;
     }

     BoardItem item = space.item;
     _tapFeedback.SetActive(true);
     _tapFeedback.transform.position = item.transform.position;
     // value + 1 is the value the merge will produce, so the preview shows the resulting item.
     _tapFeedbackItem.sprite = Main.instance.GetItemSpriteSet(item.value + 1).predicted;
     _tapFeedbackSilhouette.sprite = Main.instance.GetItemSpriteSet(item.value + 1).silhouette;
     _tapFeedbackAnim.Play("tap_onpress");

     if (_tapFeedbackRelease != null && _tapFeedbackRelease.Running) {
       _tapFeedbackRelease.Stop();
       _tapFeedbackRelease = null;
     }
     return;
   }

   // From here on the space is blocked, so only the tooltip remains.
   if (IsPowerupSelected()) {
     return;
   }
   
   ShowTooltip(space.transform, space.GetPriorityMechanic(), Main.instance.tooltipSettings.boardSpace);
 }

 /// <summary>
 /// Two-tap interaction. Tapping an item outside the current selection selects its group; tapping
 /// an item inside a selection of two or more merges the group into that item. The guards below
 /// reject taps that are blocked, out of turn, locked, hoarded or off the forced target.
 /// </summary>
 private void SpaceTapped(BoardSpace space, EventArgs e) {
   if(IsBoardInputBlocked()) {
     return;
   }

   if (IsPowerupSelected()) {
     if (!_isUsingPowerup) {
      TryUsePowerup(_selectedPowerup, space);
     }
     return;
   }

   if (_state.IsSelectionBlocking()) {
     return;
   }

   if(space.item == null || space.isLocked) {
     return;
   }

   if (!_board.CanSelectItemAt(space.pos)) {
     return;
   }

   if (_hoarderPhase.IsBlockingSelectionAt(space.pos)) {
     return;
   }

   // A forced tap is counted as received before the selection logic, even if the tapped item has
   // no group.
   if (_forcedTapTarget != null) {
     if (!space.pos.Equals(_forcedTapTarget)) {
      return;
     }
     _forcedTapReceived = true;
   }

   // A single-item selection means no match, which plays the unavailable sound; a real group
   // shakes nearby blockers and breakables.
   if (!_selection.Contains(space.item)) {
     SelectNewItem(space.item, SelectionStyle.Ripple, true);
     if (_selection.Count > 1) {
       ShowAdjacencyFeedback(space);
     } else {
       AudioManager.instance.PlaySound("lvl_gem_unavailable", -1);
     }
   } else if(_selection.Count > 1) {
     // The state changes first, and the group is then reselected with the Instant style and no
     // highlight, so it is rebuilt around the tapped item without new sound or text before
     // CombineSelection uses it.
     SetState(GameState.BoardPhases);
     SelectNewItem(space.item, SelectionStyle.Instant, false);
     ClearSelectionText();
     StartCoroutine(CombineSelection(space.item));
     _tapFeedbackRelease = new Task(CompleteTapFeedback(), true);
   } else {
     AudioManager.instance.PlaySound("lvl_gem_unavailable", -1, 1f);
   }
 }

 /// <summary>
 /// Hides the feedback on release only when no release animation is playing; otherwise
 /// CompleteTapFeedback hides it when the animation ends.
 /// </summary>
 private void SpaceReleased(BoardSpace space, EventArgs e) {
   if(_tapFeedback.activeSelf) {
     if(_tapFeedbackRelease == null || !_tapFeedbackRelease.Running) {
       _tapFeedback.SetActive(false);
     }
   }
 }

 /// <summary>
 /// Empties the selection and hides its text; the combo display is told no big match is selected
 /// only while it is visible.
 /// </summary>
 private void ClearSelection() {
   _selection.Clear();
   ClearSelectionText();
   if (_comboDisplay.gameObject.activeSelf) {
     _comboDisplay.BigMatchSelected(false);
   }
 }

 /// <summary>
 /// The max-match bubble is retracted by animation instead of being hidden at once.
 /// </summary>
 private void ClearSelectionText() {
   _selectionScoreText.gameObject.SetActive(false);
   _selectionBigMatchText.gameObject.SetActive(false);
   _selectionBigMatchShadow.gameObject.SetActive(false);

   if (_selectionMaxMatchAnim.gameObject.activeSelf) {
     StartCoroutine(MaxMatchRetract());
   }
 }

 /// <summary>
 /// The tapped item becomes the merge target and the break phase's break point. Phases are reset
 /// before the combine phase is prepared and started, and the hint routine stops. Nothing here
 /// waits.
 /// </summary>
 private IEnumerator CombineSelection(BoardItem destination) {
   _selection.SetMergeTarget(destination);

   ResetAllPhases();
   _combinePhase.Prep(_selection);
   _breakPhase.AddBreakPoint(_selection.mergeTarget);
   _combinePhase.Begin();
   AudioManager.instance.PlaySound("gem_fusion", -1);

   _hintRoutine.Stop();
   yield break;
 }

 private IEnumerator CompleteTapFeedback() {
   yield return _tapFeedbackAnim.PlayToCompletion("tap_onrelease");
   _tapFeedback.SetActive(false);
 }

 /// <summary>
 /// Scores the merge with the item's value before the upgrade (value - 1), the number matched and
 /// any bonus. While Won, the score is multiplied by the end multiplier. It then updates best-gem
 /// tracking outside Won and advances MakeItem objectives whose current target is the new value.
 /// </summary>
 private void ItemUpgraded(BoardItem item, ItemUpgradeArgs e) {
   // For example, a merge into a value 4 item is scored with value 3, and a bonus of 50 is added
   // after CalculateScore.
   int score = CalculateScore(item.value - 1, e.amountMatched) + e.bonusPoints;
   if(_state == GameState.Won) {
     score *= _endComboMult;
   }
   
   GainScore(score, item.gameObject);
   StartCoroutine(ShowScoreCallout(item.transform.position, _scoreSettings.GetColorForValue(item.value), score));

   _gemsMadeInTurn.Add(item.value);

   if (_state != GameState.Won) {
     if (item.value > _bestGemMade) {
       _bestGemMade = item.value;
       _numOfBestGemMade = 1;
     }
     else if (item.value == _bestGemMade) {
       _numOfBestGemMade++;
     }
   }

   // Where is lazy, so each list's current objective is tested when the loop reaches it. The loop
   // progresses only that list, so other lists are not affected.
   var validObjectives = _objectiveTypes.Values.Where(x => {
     LevelObjective current = x.FirstOrDefault(o => { return !o.isComplete; });
     return current != null && current.spaceType == MechanicType.MakeItem && current.detail == item.value;
   });

   using (var enumerator = validObjectives.GetEnumerator()) {
     while (enumerator.MoveNext()) {
       List<LevelObjective> objectiveList = enumerator.Current;
       LevelObjective currentObjective = objectiveList.First(o => { return !o.isComplete; });
       currentObjective.ProgressAndCheckForCompletion();
       // After the count animation, the display switches to the next objective's amount if the
       // current one finished and another remains; completion is reported to the delegate then.
       _objectiveDisplays[objectiveList].UpdateCount(currentObjective.amount, item.effectSource, true, () => {
         LevelObjective next = objectiveList.FirstOrDefault(o => { return !o.isComplete; });
         if (next != null && currentObjective != next) {
           _objectiveDisplays[objectiveList].UpdateCount(next.amount, item.effectSource);
         }

         if (currentObjective.isComplete) {
           gameControllerDelegate.HandleObjectiveComplete();
         }
       });
     }
   }
 }

 /// <summary>
 /// Returns null when the type has no objectives or all of them are complete.
 /// </summary>
 public LevelObjective GetCurrentObjective(MechanicType type) {
   if (!_objectiveTypes.ContainsKey(type)) {
     return null;
   }

   List<LevelObjective> objectiveList = _objectiveTypes[type];
   return objectiveList.FirstOrDefault(x => { return !x.isComplete; });
 }

 /// <summary>
 /// Returns the live list, so callers see and affect progress.
 /// </summary>
 public List<LevelObjective> GetObjectivesOfType(MechanicType type) {
   if (!_objectiveTypes.ContainsKey(type)) {
     return null;
   }
   return _objectiveTypes[type];
 }

 /// <summary>
 /// Takes a pooled overlay, parents it to the space, fades it from the Begin to the End colour and
 /// then deactivates it.
 /// </summary>
 private IEnumerator InvalidSelectionFeedback(BoardSpace space) {
   GameObject go = _invalidSelectPool.Get();
   go.transform.SetParent(space.transform, false);
   SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
   sprite.color = _invalidSelectionColorBegin;

   yield return StartCoroutine(Tweens.ColorOverTime(sprite, _invalidSelectionColorEnd, _invalidSelectionDuration));
   go.SetActive(false);
 }

 /// <summary>
 /// TrySelectItem fills _selection with the item's group; when it fails nothing else happens. The
 /// text's first line holds the max-combo or big-match label and the combo multiplier, and the
 /// second line the score the merge would give.
 /// </summary>
 private void SelectNewItem(BoardItem item, SelectionStyle selectionStyle, bool highlightSpaces) {
   ClearSelection();

   if(_board.TrySelectItem(item, _selection)) {
     if(highlightSpaces) { AudioManager.instance.PlaySound("gem_select_any", -1); }
     bool isBigMatch = IsBigMatch(_selection);

     // Outside a combo the status level is 0; during a combo it is _comboLevel + 1.
     _selection.SelectAll(selectionStyle, highlightSpaces, new ComboStatus(_isComboModeActive ? _comboLevel + 1 : 0, isBigMatch, IsComboMaxed(_comboLevel)));

     // CalculateScore already includes the combo multiplier, so the shown score matches what the
     // merge adds outside the Won state.
     StringBuilder resultBuilder = new StringBuilder();
     if(_isComboModeActive && IsComboMaxed(_comboLevel)) {
       resultBuilder.Append((string)GameLocalizationSettings.main.maxCombo + " ");
     } else if (isBigMatch) {
       resultBuilder.Append((string)GameLocalizationSettings.main.bigMatch + " ");
     }
     if (_isComboModeActive) {
       resultBuilder.Append("x" + _scoreSettings.GetComboMultiplier(_comboLevel));
     }
     resultBuilder.Append("\n");
     resultBuilder.Append(CalculateScore(item.value, _selection.Count));

     if(_comboDisplay.gameObject.activeSelf) {
       _comboDisplay.BigMatchSelected(isBigMatch);
     }

     // Text and sounds appear only for interactive selections. A maxed combo uses the animated
     // bubble 0.61 units above the item, other big or combo selections use the big-match text, and
     // plain matches use the score text.
     if (highlightSpaces) {
       if (isBigMatch || _isComboModeActive) {
         if (IsComboMaxed(_comboLevel)) {
           _selectionMaxMatchAnim.gameObject.SetActive(true);
           _selectionMaxMatchAnim.transform.localPosition = item.transform.localPosition + new Vector3(0, 0.61f, 0);
           for (int i = 0; i < _selectionMaxMatchText.Length; ++i) {
             _selectionMaxMatchText[i].text = resultBuilder.ToString();
           }
           StartCoroutine(MaxMatchExpand());
         } else {
           _selectionBigMatchText.text = resultBuilder.ToString();
           _selectionBigMatchShadow.text = resultBuilder.ToString();
           StartCoroutine(ClampedTextDisplay(_selectionBigMatchText, item.transform.position));
           StartCoroutine(ClampedTextDisplay(_selectionBigMatchShadow, item.transform.position));
         }
         AudioManager.instance.PlaySound("gem_select_large", -1);
       } else {
         _selectionScoreText.text = resultBuilder.ToString();
         StartCoroutine(ClampedTextDisplay(_selectionScoreText, item.transform.position));
       }
     }
   }
 }

 /// <summary>
 /// The text stays transparent for one frame so layout can settle, is clamped to the screen, and
 /// only then gets its colour back; this avoids a one-frame flash at the unclamped spot.
 /// </summary>
 private IEnumerator ClampedTextDisplay(TextMeshProUGUI tmp, Vector3 worldPos) {
   Color originalColor = tmp.color;
   tmp.transform.position = worldPos;
   tmp.gameObject.SetActive(true);
   tmp.color = Color.clear;

   yield return new WaitForEndOfFrame();
   tmp.GetComponent<RectTransform>().ClampToScreen();
   tmp.color = originalColor;
 }

 /// <summary>
 /// Waits one frame after activation before playing Expand.
 /// </summary>
 private IEnumerator MaxMatchExpand() {
  yield return new WaitForEndOfFrame();
  _selectionMaxMatchAnim.Play("Expand");
 }

 /// <summary>
 /// Polls every frame after starting Retract. If a new selection sends the animator back to Expand,
 /// it stops without hiding; on reaching Hidden it deactivates the bubble.
 /// </summary>
 private IEnumerator MaxMatchRetract() {
  _selectionMaxMatchAnim.Play("Retract");

  while(true) {
    if(_selectionMaxMatchAnim.IsInState("Expand")) {
      yield break;
    } else if(_selectionMaxMatchAnim.IsInState("Hidden")) {
      _selectionMaxMatchAnim.gameObject.SetActive(false);
      yield break;
    }
    yield return null;
  }
 }
 
 private void ObjectiveDisplayPressed(ObjectiveDisplay display, EventArgs e) {
   ShowTooltip(display.transform, display.type, Main.instance.tooltipSettings.goalHUD);
 }

 /// <summary>
 /// Checks the four orthogonal neighbours and shakes any blocker or breakable there.
 /// </summary>
 private void ShowAdjacencyFeedback(BoardSpace tappedSpace) {
   ShakeAdjacentMechanics(tappedSpace, Direction.Right);
   ShakeAdjacentMechanics(tappedSpace, Direction.Up);
   ShakeAdjacentMechanics(tappedSpace, Direction.Left);
   ShakeAdjacentMechanics(tappedSpace, Direction.Down);
 }

 private void ShakeAdjacentMechanics(BoardSpace tappedSpace, Direction dir) {
   BoardSpace adjacentSpace = tappedSpace.GetAdjacent(dir);
   if (adjacentSpace != null) {
     if (adjacentSpace.HasMechanic(MechanicType.Blocker) || 
       adjacentSpace.HasMechanic(MechanicType.Breakable)) {
       adjacentSpace.ShowObjectiveShakeFeedback();
     }
   }
 }

 private IEnumerator ShowScoreCallout(Vector3 pos, Color tint, int score) {
   GameObject callout = _scoreCalloutPool.Get();
   callout.transform.position = pos;

   foreach (TextMeshProUGUI tmp in callout.GetComponentsInChildren<TextMeshProUGUI>(true)) {
     tmp.text = score.ToString();
     tmp.color = tint;
   }

   yield return StartCoroutine(callout.GetComponent<Animator>().PlayToCompletion("Appear"));
   callout.SetActive(false);
 }

 /// <summary>
 /// Error and Spacer have no tooltip. Only one tooltip is visible at a time, above or below the
 /// target as the setting says.
 /// </summary>
 public void ShowTooltip(Transform target, MechanicType mechanicType, MechanicTooltipSetting tipSetting) {
   if (mechanicType == MechanicType.Error || mechanicType == MechanicType.Spacer) {
     return;
   }

   _tooltipShownThisFrame = true;

   if (tipSetting.showAbove) {
     _tooltipAbove.InitializeMechanicTip(target, mechanicType, tipSetting);
    _tooltipBelow.Hide();
   } else {
    _tooltipAbove.Hide();
    _tooltipBelow.InitializeMechanicTip(target, mechanicType, tipSetting);
   }
 }

 public void ShowTooltip(Transform target, PowerupType powerupType, PowerupTooltipSetting tipSetting) {
   if(powerupType == PowerupType.Error) {
     return;
   }

   _tooltipShownThisFrame = true;

   if(tipSetting.showAbove) {
     _tooltipAbove.InitializePowerupTip(target, powerupType, tipSetting);
     _tooltipBelow.Hide();
   } else {
     _tooltipAbove.Hide();
     _tooltipBelow.InitializePowerupTip(target, powerupType, tipSetting);
   }
 }

 /// <summary>
 /// Resets only the phases in _phases; the initial fill and end gravity phases are left as they
 /// are.
 /// </summary>
 private void ResetAllPhases() {
   for (int i = 0; i < _phases.Count; ++i) {
     _phases[i].Reset();
   }
 }

 private void onBoardPhaseComplete(BoardPhase phase, EventArgs e) {

 }

 /// <summary>
 /// Runs when a powerup phase ends: it marks the use complete and deselects the powerup, which also
 /// unlocks the displays. _selectedPowerup must still be set at this point.
 /// </summary>
 private void onPowerupPhaseComplete(BoardPhase phase, EventArgs e) {
  _selectedPowerup.UseCompleted();
  DeselectPowerup();
 }

 private void onFinalPhaseComplete(BoardPhase phase, EventArgs e) {
   onBoardPhaseComplete(phase, e);
   EndTurn();
 }

 /// <summary>
 /// Raised by the combine phase for a big match, and ignored when the level disables combos. The
 /// first big match starts a combo and counts it; later ones raise the level unless last turn's
 /// level was already maxed. A trail then flies to the combo display and switches on combo visuals
 /// on arrival.
 /// </summary>
 private void onComboModeActivated(BoardPhase phase, ElementEventArgs e) {
   if(_levelData.combosAreDisabled) { return; }

   Debug.Log("Activating Combo Mode.");
   _madeBigMatchThisTurn = true;

   if (!_isComboModeActive) {
     _numOfCombosStarted++;
     // The combo total starts from the score already made this turn; GainScore adds later gains
     // while the combo is active.
     _comboScoreTotal = _scoreThisTurn;
   } else if (_isComboModeActive && !IsComboMaxed(_prevComboLevel)) {
     _comboLevel++;
   }

   if (_comboLevel > _bestComboChain) {
     _bestComboChain = _comboLevel;
   }

   _comboDisplay.ComboPrep(_comboLevel);

   // Once last turn's level was maxed, no trail or visuals replay, because EndTurnSequence will
   // run the max sequence instead.
   if (!IsComboMaxed(_prevComboLevel)) {
     _comboDisplay.BillyEat();
     GameObject trail = _bigMatchTrailPool.Get();
     trail.GetComponent<DynamicEffectCurve>().Play(e.element.transform.position, _comboDisplay.particleTarget.position, () => {
       if (_state < GameState.Won) {
         if (IsComboMaxed(_comboLevel)) {
          _background.Darken(true);
         }

         _board.ActivateComboMode();
         _comboDisplay.ComboBegin();
         _scoreDisplay.ComboModeActivated(true, _comboLevel);
         _movesDisplay.SetFreeMovesState(_scoreSettings.isMaxComboMoveFree || !IsComboMaxed(_comboLevel));
       }
     });
   }
 }

 /// <summary>
 /// Switches off combo visuals and resets every combo field. The optional callback runs at once
 /// afterwards.
 /// </summary>
 private void DeactivateComboMode(Action onCompleteEffect = null) {
   _board.DectivateComboMode();
   _background.Darken(false);

   _madeBigMatchThisTurn = false;
   _isComboModeActive = false;
   _wasComboModeActive = false;
   _comboLevel = 0;
   // -1 keeps IsComboMaxed(_prevComboLevel) false as long as maxComboLevel is at least 1.
   _prevComboLevel = -1;

   _comboDisplay.ComboEnd();
   _movesDisplay.SetFreeMovesState(false);
   _scoreDisplay.ComboModeActivated(false, 0);


   if(onCompleteEffect != null) { onCompleteEffect(); }
 }

 /// <summary>
 /// A group is big when its size reaches the threshold for its value; nothing is big while combos
 /// are disabled.
 /// </summary>
 private bool IsBigMatch(BoardSelection selection) {
   return !_levelData.combosAreDisabled && selection.Count >= _scoreSettings.GetBigMatchThresholdForValue(selection.value);
 }

 /// <summary>
 /// Levels start at 0, so with maxComboLevel 5 the combo is maxed at level 4.
 /// </summary>
 private bool IsComboMaxed(int comboLevel) {
   return comboLevel >= _scoreSettings.maxComboLevel - 1;
 }

 private void DeselectPowerup() {
  LockPowerupDisplays(false);
  _selectedPowerup.ToggleSelection();
 }

 private bool IsPowerupSelected() {
  return _selectedPowerup != null;
 }

 /// <summary>
 /// Acts only when the requested state differs from the flag, so calling it twice with the same
 /// value does nothing. Lock calls made directly on one display are not reflected in the flag.
 /// </summary>
 private void LockPowerupDisplays(bool yes) {
   if (_arePowerupsLocked != yes) {
     _arePowerupsLocked = yes;

     for (int i = 0; i < _powerupDisplays.Length; ++i) {
       _powerupDisplays[i].Lock(yes);
     }
   }
 }

 /// <summary>
 /// Handles a display being selected or deselected. It deselects any previous powerup, resets swap
 /// picks unless Swap is being selected, and stores the new selection. The wallet shows when the
 /// powerup has no free uses, invalid targets are darkened, and the no-match panel fades out while
 /// a powerup is selected.
 /// </summary>
 private void PowerupSelection(PowerupDisplay display, EventArgs e) {
   Debug.Log("PowerupDisplay[" + display.name + "] selection state changed to: " + display.isSelected);

  // Selecting a second powerup first toggles the previous one off through DeselectPowerup.
  if(_selectedPowerup != null && display.isSelected) {
    DeselectPowerup();
  }

  if(!display.isSelected || display.type != PowerupType.Swap) {
   _powerupSwapPhase.ResetSelections();
  }

  _selectedPowerup = display.isSelected ? display : null;
   _walletDisplay.targetPowerup = _selectedPowerup;
   // With no free uses the wallet slides in to show the currency that will be spent.
   if (_selectedPowerup != null && _selectedPowerup.freeUses == 0) {
     _walletDisplay.SlideIn();
   } else {
     _walletDisplay.SlideOut();
   }
   _board.DarkenSpaces(PowerupDarkenPredicate);

   if(_selectedPowerup != null) { ClosePowerupPrompt(); }

   // The panel fades to 0 while a powerup is selected and back to 1 when none is, and the
   // background stays dark while either is true.
   if (_noMatchDialog.activeSelf) {
     StartCoroutine(Tweens.FadeOverTime(_noMatchDialog.GetComponent<CanvasGroup>(), _selectedPowerup != null ? 0f : 1f, 0.25f));
   }
  _background.Darken(_selectedPowerup != null || _noMatchDialog.activeSelf);

  ClearSelection();
 }

 /// <summary>
 /// Swap needs two picks. The first picks an item, tapping it again cancels, and a valid second
 /// pick spends the powerup. Destroy needs a destroyable space and Upgrade an upgradeable item. Any
 /// invalid tap flashes the overlay and keeps the powerup selected.
 /// </summary>
 private void TryUsePowerup(PowerupDisplay powerup, BoardSpace space) {
   if (_forcedTapTarget != null && !space.pos.Equals(_forcedTapTarget)) {
    return;
   }

   switch (powerup.type) {
     case PowerupType.Swap:
       if (space != null && space.HasMovableItem()) {
         // After the first pick the darkening is redrawn, so only valid partners stay lit.
         if (_powerupSwapPhase.target == null) {
           _powerupSwapPhase.SetFirstSelection(space.item);
           _board.DarkenSpaces(PowerupDarkenPredicate);
         } else if (_powerupSwapPhase.target == space.item) {
           _powerupSwapPhase.ResetSelections();
           _board.DarkenSpaces(PowerupDarkenPredicate);
         } else if (_powerupSwapPhase.TrySetSecondSelection(space.item)) {
           SpendPowerup(powerup);
         } else {
           StartCoroutine(InvalidSelectionFeedback(space));
         }
       } else {
         StartCoroutine(InvalidSelectionFeedback(space));
       }
       break;
     case PowerupType.Destroy:
       if (space.IsDestroyable()) {
         _powerupDestroyPhase.Prep(space);
         SpendPowerup(powerup);
       } else {
         StartCoroutine(InvalidSelectionFeedback(space));
       }
       break;
     case PowerupType.Upgrade:
       if (space.HasUpgradeableItem()) {
         _powerupUpgradePhase.Prep(space.item);
         SpendPowerup(powerup);
       } else {
         StartCoroutine(InvalidSelectionFeedback(space));
       }
       break;
   }

   // The early return above means the position matches here, so a forced tap always counts as
   // received.
   if (_forcedTapTarget != null) {
     _forcedTapReceived = space.pos.Equals(_forcedTapTarget);
   }
 }

 /// <summary>
 /// Applies the powerup at once in editor tests, when free uses remain or when the matching
 /// currency is owned. Otherwise it opens the purchase flow; success applies it, and both other
 /// outcomes cancel it.
 /// </summary>
 private void SpendPowerup(PowerupDisplay powerup) {
   // PowerupType is cast straight to CurrencyType, so the two enums share values for each powerup.
   if (_isEditorTest || (powerup.freeUses > 0 || Inventory.instance.GetCurrency((CurrencyType)powerup.type).total > 0)) {
     StartCoroutine(ApplyPowerup(powerup));
   } else {
     powerup.TryPurchase(() => { StartCoroutine(ApplyPowerup(powerup)); },
       () => { CancelPowerup(powerup); },
       () => { CancelPowerup(powerup); });
   }
 }

 /// <summary>
 /// Marks the turn as a powerup turn and locks all displays, waits for any coin burst, records
 /// usage, consumes the use, clears darkening and starts the matching phase. The phase's completion
 /// then runs the usual turn end.
 /// </summary>
 private IEnumerator ApplyPowerup(PowerupDisplay powerup) {
   _isUsingPowerup = true;
   LockPowerupDisplays(true);

   yield return new WaitWhile(() => { return _walletDisplay.isShowingCoinBurst; });

   // Recorded before Use, so freeUses still shows whether this use was free.
   MentorPowerupUsed(powerup.type, powerup.freeUses > 0);
   powerup.Use();
   _board.DarkenSpaces(null, true);
   SetState(GameState.BoardPhases);
   switch (powerup.type) {
     case PowerupType.Swap:
       _powerupSwapPhase.Begin();
       break;
     case PowerupType.Destroy:
       _powerupDestroyPhase.Begin();
       break;
     case PowerupType.Upgrade:
       _powerupUpgradePhase.Begin();
       break;
   }

   if(_hintRoutine != null) { _hintRoutine.Stop(); }
   // Using a powerup from the no-match panel hides the panel and its darkening.
   if (_noMatchDialog.activeSelf) {
     _noMatchDialog.SetActive(false);
     _background.Darken(false);
     _noMatchPowerupBG.SetActive(false);
     // Powerup turns consume no move, so with 0 moves left CheckForLoss would report NoMoves right
     // after this turn; raising the limit by one gives the player one move.
     if (movesRemaining == 0) {
       _moveLimit++;
       UpdateMovesOnUI(-1);
     }
   }
 }

 /// <summary>
 /// Clears the selection state of the matching phase, then deselects the display.
 /// </summary>
 private void CancelPowerup(PowerupDisplay powerup) {
   switch (powerup.type) {
     case PowerupType.Swap:
       _powerupSwapPhase.ResetSelections();
       break;
     case PowerupType.Destroy:
       _powerupDestroyPhase.ResetSelection();
       break;
     case PowerupType.Upgrade:
       _powerupUpgradePhase.ResetSelection();
       break;
   }

   DeselectPowerup();
 }

 /// <summary>
 /// Returns true for spaces that should be darkened because they are not valid targets. Spacers are
 /// never darkened, and nothing is darkened when no powerup is selected.
 /// </summary>
 private bool PowerupDarkenPredicate(BoardSpace space) {
  if(_selectedPowerup == null) { return false; }
  if(space.HasMechanic(MechanicType.Spacer)) { return false; }

  switch(_selectedPowerup.type) {
   case PowerupType.Destroy:
    return !space.IsDestroyable();
   case PowerupType.Swap:
    if(!space.CanSelectItemHere()) { return true; }
    // After the first Swap pick, only the pick itself and spaces within distance 1 whose item has
    // a different value stay lit. Next to a value-3 pick, a value-5 neighbour is lit and a value-3
    // neighbour is dark.
    if(_powerupSwapPhase.target != null) {
     if(_powerupSwapPhase.target.pos.Equals(space.pos)) { return false; }
     if(space.pos.DistanceTo(_powerupSwapPhase.target.pos) > 1) { return true; }
     if(space.HasItem(_powerupSwapPhase.target.value)) { return true; }
    }
    return false;
   case PowerupType.Upgrade:
    if(space.CanSelectItemHere() && space.HasUpgradeableItem()) { return false; }
    return true;
   default:
    return true;
  }
 }

 /// <summary>
 /// Highlights every usable display; the prompt's closing event removes the highlights.
 /// </summary>
 private void ShowPowerupPrompt(bool hasFreePowerups) {
   _powerupPromptDialog = DialogManager.ShowDialog<PowerupPromptDialog>();
   _powerupPromptDialog.onClosing += HidePowerupHighlights;
   _powerupPromptDialog.Initialize(hasFreePowerups);
   for(int i = 0; i < _powerupDisplays.Count(); ++i) {
    PowerupDisplay display = _powerupDisplays[i];
    if(display.isUsable) {
      display.Highlight(true);
     }
   }
 }

 private void ClosePowerupPrompt() {
   if (_powerupPromptDialog != null) {
     _powerupPromptDialog.Close();
   }
 }

 private void HidePowerupHighlights() {
   for (int i = 0; i < _powerupDisplays.Count(); ++i) {
     PowerupDisplay display = _powerupDisplays[i];
     if (display.isUsable) {
       display.Highlight(false);
     }
   }
 }

 /// <summary>
 /// Creates a display for one objective list and keys it by that list. Its first count comes from
 /// the list's first objective.
 /// </summary>
 private void AddObjectiveListToUI(List<LevelObjective> objectiveList) {
   var go = Instantiate(_objectiveDisplayPrefab);
   go.transform.SetParent(_objectiveSlotContainer, false);
   ObjectiveDisplay objectiveDisplay = go.GetComponent<ObjectiveDisplay>();
   objectiveDisplay.Initialize(objectiveList);
   objectiveDisplay.onPress += ObjectiveDisplayPressed;
   _objectiveDisplays.Add(objectiveList, objectiveDisplay);

   UpdateObjectiveOnUI(objectiveList, ObjectiveAmountRemaining(objectiveList.First()));
 }

 /// <summary>
 /// Effects start from the source's effect point, or from the board's position when no source is
 /// given.
 /// </summary>
 private void UpdateObjectiveOnUI(List<LevelObjective> objective, int countRemaining, BoardElement source = null) {
   _objectiveDisplays[objective].UpdateCount(countRemaining, source == null ? _board.transform.position : source.effectSource);
 }

 /// <summary>
 /// Durability mechanics are scored by the hits they had before this one (amountRemaining + 1): a
 /// hit leaving 1 is scored at 2. Other mechanics score at 1. A score of 0 adds nothing and shows
 /// no callout.
 /// </summary>
 private void MechanicProgressed(BoardMechanic mechanic, EventArgs e) {
   int score = 0;
   if (mechanic.type.HasDurability()) {
     score = _scoreSettings.GetPointsForMechanic(mechanic.type, mechanic.amountRemaining + 1);
   } else {
     score = _scoreSettings.GetPointsForMechanic(mechanic.type, 1);
   }
   if (score > 0) {
    GainScore(score);
    StartCoroutine(ShowScoreCallout(mechanic.transform.position, _scoreSettings.GetTintForMechanic(mechanic.type), score));
   }
 }

 /// <summary>
 /// A breakable whose space has an item requirement unfreezes that item's outline. Then the current
 /// objective of that mechanic type advances. If there is no such objective or all are done,
 /// nothing more happens.
 /// </summary>
 private void MechanicCompleted(BoardMechanic mechanic, EventArgs e) {
   Debug.Log("Mechanic completed: " + mechanic.type);

   if(mechanic.type == MechanicType.Breakable && mechanic.space.HasItemRequirement()) {
     mechanic.space.item.FreezeOutline(false);
   }

   if(!_objectiveTypes.ContainsKey(mechanic.type)) { return; }

   List<LevelObjective> objectiveList = _objectiveTypes[mechanic.type];
   LevelObjective objective = objectiveList.FirstOrDefault(x => { return !x.isComplete; });

   if(objective == null) { return; }

   // A must-complete-all objective completes only when the board has no unfinished mechanic of
   // that type left; until then the display shows the live remaining count.
   if (objective.mustCompleteAll) {
     if (!_board.HasIncompleteMechanic(mechanic.type)) {
       Debug.Log("Objective completed.");
       objective.Complete();
       gameControllerDelegate.HandleObjectiveComplete();
       UpdateObjectiveOnUI(objectiveList, 0, mechanic);
     } else {
       UpdateObjectiveOnUI(objectiveList, _board.GetAmountOfMechanicRemaining(mechanic.type), mechanic);
     }
   } else {
     if (objective.ProgressAndCheckForCompletion()) {
       gameControllerDelegate.HandleObjectiveComplete();
       Debug.Log("Objective completed.");
     }
     UpdateObjectiveOnUI(objectiveList, objective.amount, mechanic);
   }
 }

 /// <summary>
 /// Live board count for must-complete-all objectives, otherwise the amount stored on the
 /// objective.
 /// </summary>
 private int ObjectiveAmountRemaining(LevelObjective objective) {
   return objective.mustCompleteAll ? _board.GetAmountOfMechanicRemaining(objective.spaceType) : objective.amount;
 }

 /// <summary>
 /// Enters Won and freezes play: highlights cleared, low-moves warning muted, connections
 /// refreshed, powerup dropped and displays locked. It writes the moves-left text, picks the end
 /// multiplier and shows maxed combo visuals if it is above 1. The bonus sequence starts after the
 /// wipe animation.
 /// </summary>
 private IEnumerator LevelEndWipe() {
   SetState(GameState.Won);

   _board.ClearAllBigMatchHighlights();

   _movesDisplay.overrideLowWarning = true;
   
   UpdateMatchConnections();

   if(IsPowerupSelected()) {
     DeselectPowerup();
   }

   LockPowerupDisplays(true);

   // Empty for the intro or 0 moves, the plural string above 1, and the singular string for
   // exactly 1.
   if (_isIntro || movesRemaining == 0) {
     _levelEndWipeMoveText.text = string.Empty;
   } else if (movesRemaining > 1) { 
     _levelEndWipeMoveText.text = GameLocalizationSettings.main.nMovesRemainingPlural.FormatLocalized(movesRemaining);
   } else {
     _levelEndWipeMoveText.text = GameLocalizationSettings.main.nMovesRemainingSingular.FormatLocalized(movesRemaining);
   }

   // The intro always uses 1; otherwise the settings map the moves left to a multiplier.
   _endComboMult = _isIntro ? 1 : _scoreSettings.GetEndMultiplierForMovesRemaining(movesRemaining);

   if(_endComboMult > 1) {
     _board.ActivateComboMode();

     _comboDisplay.ComboPrep(_scoreSettings.maxComboLevel - 1, true);
     _comboDisplay.ComboBegin();
     _scoreDisplay.ComboModeActivated(true, _scoreSettings.maxComboLevel - 1);
   }

   _levelEndWipeAnim.gameObject.SetActive(true);

   // The music starts 0.8 seconds into the wipe, in parallel with it.
   StartCoroutine(DelayPlayLevelEndMusic());
   yield return StartCoroutine(_levelEndWipeAnim.PlayToCompletion("Wipe"));
   _levelEndWipeAnim.gameObject.SetActive(false);

   StartCoroutine(LevelEndBonusSequence());
 }

 private IEnumerator DelayPlayLevelEndMusic() {
   yield return new WaitForSeconds(0.8f);
   AudioManager.instance.PlayMusic("GameWin");
 }

 /// <summary>
 /// Turns each remaining move into an item upgrade, up to maxUpgrades, or a flat score gain.
 /// Candidates are searched from value 10 down; moves without a candidate become flat gains. The
 /// upgrades play, then the flat gains, then the last upgrade is awaited and the combine loop
 /// starts.
 /// </summary>
 private IEnumerator LevelEndBonusSequence() {
   // With 7 moves and maxUpgrades 5 there are 5 upgrades and 2 flat gains; the intro gets neither.
   int upgradeCycles = _isIntro ? 0 : Math.Min(movesRemaining, _scoreSettings.maxUpgrades);
   int flatBonusCycles = _isIntro ? 0 : movesRemaining - upgradeCycles;

   Dictionary<int, List<BoardItem>> potentialTargets = new Dictionary<int, List<BoardItem>>();

   int itemsLeftToUpgrade = upgradeCycles;
   // Each value is asked for at most the number still needed; null means none at that value, and
   // the search goes to the next lower value.
   for (int value = 10; value >= 1 && itemsLeftToUpgrade > 0; --value) {
     var amount = itemsLeftToUpgrade;

     List<BoardItem> currentTargets = _board.SearchForItems(value, true, amount);
     if (currentTargets == null) {
       continue;
     }

     List<BoardItem> getList;
     if (!potentialTargets.TryGetValue(value, out getList)) {
       getList = new List<BoardItem>();
       potentialTargets.Add(value, getList);
     }

     getList.AddRange(currentTargets);
     itemsLeftToUpgrade -= currentTargets.Count;
   }

   // If only 3 candidates exist for 5 upgrades, 2 cycles move to flat gains, leaving 3 upgrades
   // and 4 flat gains in the example above.
   if (itemsLeftToUpgrade > 0) {
     upgradeCycles -= itemsLeftToUpgrade;
     flatBonusCycles += itemsLeftToUpgrade;
   }

   // Picks random candidates starting from the highest value. When a bucket is empty it steps down
   // and repeats the same cycle (i--), stopping below 0.
   int highestValue = 10;
   Stack<BoardItem> upgradetargets = new Stack<BoardItem>();
   for (int i = 0; i < upgradeCycles; ++i) {
     List<BoardItem> currentTargets;
     if (!potentialTargets.TryGetValue(highestValue, out currentTargets) || currentTargets.Count == 0) {
       highestValue--;
       if (highestValue < 0) {
         break;
       }

       i--;
       continue;
     }

     BoardItem target = currentTargets[UnityEngine.Random.Range(0, currentTargets.Count)];
     currentTargets.Remove(target);
     upgradetargets.Push(target);
   }

   int movesToDisplay = movesRemaining;
   int lastScoreGain = 0;
   int extraMoveCounter = 0;
   Task itemUpgrade = null;
   // Items are pushed highest value first, so Pop upgrades the lowest picked values first. Each
   // cycle counts the display down, starts the upgrade without waiting for it, and waits for the
   // counter animation and the delay.
   while (upgradeCycles-- > 0) {
     BoardItem target = upgradetargets.Pop();

     bool movesUpdated = false;
     UpdateMovesOnUI(--movesToDisplay, 1f, () => {
       movesUpdated = true;
     });

     _selection.Clear();
     _selection.Add(target, null);

     // The bonus grows with extraMoveCounter. lastScoreGain is the last upgrade's score,
     // multiplied by the end multiplier, and is reused for every flat gain.
     int bonusPoints = _scoreSettings.GetScoreForExtraMove(extraMoveCounter);
     lastScoreGain = (CalculateScore(target.value, _selection.Count) + bonusPoints) * _endComboMult;
     itemUpgrade = new Task(LevelEndUpgradeRoutine(target, bonusPoints), true);
     extraMoveCounter++;

     yield return new WaitUntil(() => { return movesUpdated; });
     yield return _scoreSettings.delayBetweenUpgrades;
   }

   yield return _scoreSettings.delayBeforeCombining;

   // Without any upgrade, lastScoreGain stays 0 and GainScore ignores it, so flat cycles only
   // count the display down.
   while (flatBonusCycles-- > 0) {
     bool movesUpdated = false;
     UpdateMovesOnUI(--movesToDisplay, 1f, () => {
       movesUpdated = true;
     });

     GainScore(lastScoreGain);
     yield return _scoreSettings.delayBetweenFlatScoreGains;

     yield return new WaitUntil(() => { return movesUpdated; });
   }

   // Wait for animated gems to upgrade before combining
   if (itemUpgrade != null) {
     while (itemUpgrade.Running) {
       yield return null;
     }
   }
   // Connections are refreshed after the upgrades change item values, so new groups show before
   // combining.
   UpdateMatchConnections();

   yield return _scoreSettings.delayBeforeCombining;
   LevelEndCombineRoutine();
 }

 private IEnumerator LevelEndUpgradeRoutine(BoardItem target, int bonusPoints) {
   AudioManager.instance.PlaySound("movesleft_shoot", -1, 1f);
   GameObject trail = _endUpgradeTrailPool.Get();
   trail.transform.position = _movesDisplay.transform.position;
   yield return StartCoroutine(Tweens.TranslateAtFixedSpeed(trail.transform, target.transform.position, _scoreSettings.speedOfTrailToUpgradeTarget));
   trail.SetActive(false);

   GameObject burst = _endUpgradeBurstPool.Get();
   burst.transform.position = target.transform.position;
   ParticleSystem ps = burst.GetComponent<ParticleSystem>();
   ps.Restart();
   ps.DeactivateWhenComplete();

   yield return StartCoroutine(target.Upgrade(1, bonusPoints));
 }

 /// <summary>
 /// One pass of the end combine loop. Each group is rebuilt around a random member that becomes its
 /// merge target, and all merges run together. When all finish, the end gravity phase runs and its
 /// completion schedules the next pass. The loop ends when no group remains, and then the win
 /// screen follows.
 /// </summary>
 private void LevelEndCombineRoutine() {
   List<BoardSelection> matches = _board.GetAllMatchGroups();
   if (matches.Count == 0) {
     StartCoroutine(LevelEndSequenceComplete());
     return;
   }

   MultiTaskTracker allMatches = new MultiTaskTracker(MultiTaskMode.ManualRun);

   // Clearing the group and reselecting from the chosen item rebuilds it from the board around
   // that item before it is set as merge target.
   foreach (BoardSelection match in matches) {
     BoardItem bonusFlatScoreItem = match.GetRandomItem();
     match.Clear();
     _board.TrySelectItem(bonusFlatScoreItem, match);
     match.SetMergeTarget(bonusFlatScoreItem);
     allMatches.Add(match.RemoveMergingFromBoard(false));
   }

   // Gravity starts only after every merge has finished removing its items.
   allMatches.onAllCompleted += (mtt, e) => {
     _endGravityPhase.Begin();
   };

   allMatches.Run();
 }

 /// <summary>
 /// Refreshes connections after items settle and waits the configured delay before looking for the
 /// next groups.
 /// </summary>
 private void onLevelEndCombineComplete(BoardPhase phase, EventArgs e) {
   UpdateMatchConnections();
   StartCoroutine(DelayBeforeNextCombine());
 }

 private IEnumerator DelayBeforeNextCombine() {
   yield return _scoreSettings.delayBetweenCombines;
   LevelEndCombineRoutine();
 }

 /// <summary>
 /// Waits the configured delay, then runs the win flow.
 /// </summary>
 private IEnumerator LevelEndSequenceComplete() {
   yield return _scoreSettings.delayBeforeWinScreen;
   Won();
 }

 /// <summary>
 /// Each stage of the egg and dragon chain asks the delegate first; a veto stops the chain, and a
 /// sequence can resume it through ShowEggSequence or ShowDragonTakeoffSequence.
 /// </summary>
 private void InitiateEggHatchSequence() {
   bool shouldContinue = true;
   _gameControllerDelegate.HandleWillShowEggSequence(out shouldContinue);
   if (shouldContinue) {
     PerformEggHatchSequence();
   }
 }

 /// <summary>
 /// Hides the board, both HUD sets and the powerup dragons into the hatch animation for the next
 /// world, then hands over to the finish stage.
 /// </summary>
 private void PerformEggHatchSequence() {
   _comboDisplay.HatchSequence();

   _background.HatchEgg(_board.gameObject, _bottomHUD, _powerupDragons, _topHUD, _levelReference.worldReference.nextWorld, () => {
     FinishEggHatchSequence();
   });
 }

 private void FinishEggHatchSequence() {
   bool shouldContinue = true;
   _gameControllerDelegate.HandleFinishedEggSequence(out shouldContinue);
   if (shouldContinue) {
     InitiateDragonTakeoffSequence();
   }
 }

 private void InitiateDragonTakeoffSequence() {
   bool shouldContinue = true;
   _gameControllerDelegate.HandleWillShowDragonTakeoffSequence(out shouldContinue);
   if (shouldContinue) {
     PerformDragonTakeoffSequence();
   }
 }

 private void PerformDragonTakeoffSequence() {
   _background.HatchedDragonFlyoff(() => {
     FinishDragonTakeoffSequence();
   });
 }

 /// <summary>
 /// Without a veto, this ends the chain by going home to the world of the player's current
 /// location.
 /// </summary>
 private void FinishDragonTakeoffSequence() {
   bool shouldContinue = true;
   _gameControllerDelegate.HandleFinishedDragonTakeoffSequence(out shouldContinue);
   if (shouldContinue) {
     // The second argument tells the home screen whether this was the intro.
     Main.instance.GoToHomeScreen(true, _isIntro, PlayerProgress.instance.playerLocation.worldReference.world);
   }
 }

 /// <summary>
 /// After a delay it picks a group and makes it shimmer. While the combo is not maxed, a big match
 /// beats any other match whatever its score; otherwise the highest score wins. After another delay
 /// it starts a fresh copy of itself. With no groups, the next copy starts right after the first
 /// delay.
 /// </summary>
 private IEnumerator HintRoutine() {
   yield return GameplayConfig.instance.hintSettings.delayBeforeHintAppears;

   // Whether the combo is maxed is read once, after the delay.
   bool isComboMaxed = IsComboMaxed(_comboLevel);

   List<BoardSelection> matchGroups = _board.GetAllMatchGroups();
   if (matchGroups.Count > 0) {
     BoardSelection bestMatch = matchGroups[0];
     bool bestIsBigMatch = IsBigMatch(bestMatch);
     int bestScore = CalculateScore(bestMatch.value, bestMatch.Count);
     for (int i = 1; i < matchGroups.Count; ++i) {
       BoardSelection currentMatch = matchGroups[i];
       int currentScore = CalculateScore(currentMatch.value, currentMatch.Count);
       // Example: a big match worth 300 against a normal match worth 500 picks the big match
       // unless the combo is maxed, in which case the 500 match is picked.
       if (!isComboMaxed) {
         if (IsBigMatch(currentMatch)) {
           if (!bestIsBigMatch || currentScore > bestScore) {
             bestMatch = currentMatch;
             bestScore = currentScore;
             bestIsBigMatch = true;
           }
         } else if (!bestIsBigMatch && currentScore > bestScore) {
           bestMatch = currentMatch;
           bestScore = currentScore;
         }
       } else if (currentScore > bestScore) {
         bestMatch = currentMatch;
         bestScore = currentScore;
       }
     }

     foreach (BoardItem item in bestMatch) {
       item.Shimmer(ShimmerCause.Hint);
     }

     AudioManager.instance.PlaySound("lvl_gem_hint", -1);
     yield return GameplayConfig.instance.hintSettings.delayAfterHintAppears;
   }

   // Storing the new Task in _hintRoutine lets BeginNewTurn, CombineSelection and ApplyPowerup
   // stop the copy that is running now.
   _hintRoutine = new Task(HintRoutine(), true);
 }

 /// <summary>
 /// Base score for the value, plus a per-item amount for each item beyond two, times the combo
 /// multiplier while a combo is active, then times _scoreMultiplier and rounded. Example: base 100,
 /// 30 per extra item and 5 items gives 190; at x2 combo it gives 380.
 /// </summary>
 private int CalculateScore(int itemValue, int amountOfItems) {
   float totalScore = _scoreSettings.GetScoreForValue(itemValue);
   if (amountOfItems > 2) {
     totalScore += (amountOfItems - 2) * _scoreSettings.GetScorePerExtraItem(itemValue);
   }

   if (_isComboModeActive) {
     totalScore *= _scoreSettings.GetComboMultiplier(_comboLevel);
   }

   return Mathf.RoundToInt(totalScore * _scoreMultiplier);
 }
 
 /// <summary>
 /// Hides every child of the container rather than destroying it, so DisplayFTUEText can show one
 /// again later.
 /// </summary>
 private void ClearFTUEText() {
   if (_ftueTextContainer != null) {
     foreach(Transform child in _ftueTextContainer) {
       child.gameObject.SetActive(false);
     }
   }
 }

 /// <summary>
 /// A non-null handler receives the normal flow and decides when to run it; with no handler the
 /// flow runs at once.
 /// </summary>
 private void DelegateEvent(Action<Action> eventHandler, Action normalFlow) {
   if (eventHandler != null) {
     eventHandler(normalFlow);
   } else {
     normalFlow();
   }
 }

 /// <summary>
 /// Transform.Find resolves targetField as a child name or path under the container, and
 /// GetComponent is called on what it returns.
 /// </summary>
 private void DisplayFTUEText(string targetField, string message) {
   TextMeshProUGUI text = _ftueTextContainer.Find(targetField).GetComponent<TextMeshProUGUI>();
   text.text = message;
   text.gameObject.SetActive(true);
 }

 /// <summary>
 /// Ignores gains of 0 or less. A positive gain is added to the level score, the turn score and,
 /// during a combo, the combo total.
 /// </summary>
 private void GainScore(int gain, GameObject source = null) {
   if (gain > 0) {
     _score += gain;
     _scoreThisTurn += gain;
     if (_isComboModeActive) {
       _comboScoreTotal += gain;
     }

     UpdateScoreOnUI(source);
   }
 }

 /// <summary>
 /// Board input is refused while any of these hold: explicit block, pause, the combo display
 /// blocking, a visible tutorial, a modal dialog or the SR debugger.
 /// </summary>
 private bool IsBoardInputBlocked() {
  if(_blockBoardInput || _isPaused || _comboDisplay.isBlockingInput) {
   return true;
  }

  if(_tutorial != null && _tutorial.gameObject.activeSelf) {
   return true;
  }

  if(DialogManager.isShowingModalDialog) {
   return true;
  }

  if(Main.instance.isSRDebuggerVisible) {
   return true;
  }

  return false;
 }

 /// <summary>
 /// Sends one level-end analytics event; editor tests send none. Star and completed-difficulty
 /// indices and the best combo chain are sent plus one, so none reached reports 0. Reading the
 /// duration destroys the level timer.
 /// </summary>
 private void MentorLevelEndEvent(bool wonLevel, string reason) {
   if (_isEditorTest) { return; }

   // Powerup entries are "type,movesRemaining,wasFree" joined by "|", for example
   // "Destroy,5,True|Swap,2,False".
   StringBuilder powerupsUsed = new StringBuilder();
   for (int i = 0; i < _powerupsUsed.Count; ++i) {
     if (i > 0) {
       powerupsUsed.Append("|");
     }

     powerupsUsed.Append(_powerupsUsed[i].type.ToString());
     powerupsUsed.Append(",");
     powerupsUsed.Append(_powerupsUsed[i].movesRemaining);
     powerupsUsed.Append(",");
     powerupsUsed.Append(_powerupsUsed[i].wasFree);
   }

   // Objective entries are "type,remaining" joined by "|"; must-complete-all types report the live
   // board count.
   StringBuilder objectivesRemaining = new StringBuilder();
   bool isFirst = true;
   foreach (List<LevelObjective> objectiveList in _objectiveTypes.Values) {
     foreach (LevelObjective objective in objectiveList) {
       if (!isFirst) {
         objectivesRemaining.Append("|");
       }

       objectivesRemaining.Append(objective.spaceType);
       objectivesRemaining.Append(",");
       objectivesRemaining.Append(ObjectiveAmountRemaining(objective));

       isFirst = false;
     }
   }

   MentorManager.instance.SendEvent(new LevelEndEvent(_levelReference, 
     wonLevel, reason, 
     _score, objectivesRemaining.ToString(),
     (int)Math.Round(TimeController.GetAndDestroyTimer("levelDuration", TimerAccuracy.S)),
     movesRemaining, 0,
     _extraMovesUsed, GetStarProgress() + 1, (int)_levelData.levelState.completedDifficulty + 1,
     _bestComboChain + 1, _numOfCombosStarted, _bestGemMade, _numOfBestGemMade,
     powerupsUsed.ToString()));
 }

 /// <summary>
 /// Records the type, the moves left before this turn ends and whether the use was free.
 /// </summary>
 private void MentorPowerupUsed(PowerupType type, bool isFree) {
   _powerupsUsed.Add(new PowerupUsage(type, movesRemaining, isFree));
 }

 /// <summary>
 /// Decides whether the turn just ended costs a move; the first rule that matches wins. Powerup
 /// turns and the first fill never cost a move. _isComboModeActive and _wasComboModeActive are
 /// already updated for this turn, and _prevComboLevel is not yet.
 /// </summary>
 private bool ShouldConsumeMove() {
   if (_isUsingPowerup || _state == GameState.Initializing) {
     return false;
   }

   // The turn that starts a combo is free when configured.
   if (_scoreSettings.isComboStartMoveFree && _isComboModeActive && !_wasComboModeActive) {
     return false;
   }

   // The turn that breaks a combo is free when configured, unless the combo was maxed and maxed
   // moves are not free.
   if (_scoreSettings.isComboBreakerMoveFree && !_isComboModeActive && _wasComboModeActive) {
     if (_scoreSettings.isMaxComboMoveFree || !IsComboMaxed(_comboLevel)) {
       return false;
     }
   }

   // With maxed moves free, any turn at a maxed level is free.
   if (_scoreSettings.isMaxComboMoveFree && IsComboMaxed(_comboLevel)) {
     return false;
   }

   // A turn that continues a combo is free when configured, unless last turn's level was maxed and
   // maxed moves are not free.
   if (_scoreSettings.isComboChainMoveFree && _isComboModeActive && _wasComboModeActive) {
     if (_scoreSettings.isMaxComboMoveFree || !IsComboMaxed(_prevComboLevel)) {
      return false;
     }
   }

   return true;
 }

 /// <summary>
 /// Skipped in editor tests, when there are no new values, or while a sequence runs without
 /// feedback enabled. When skipped, onComplete runs at once; when shown, the popup calls it.
 /// </summary>
 private void ShowNewGemFeedback(IEnumerable<int> newGemValues, Action onComplete = null) {
   if (!_isEditorTest && newGemValues.Any() && (!isRunningSequence || _enableGemFeedbackInSequence)) {
     _newGemDisplay.Show(newGemValues, _gemLegend, onComplete);
   } else if (onComplete != null) {
     onComplete();
   }
 }

 /// <summary>
 /// -1 is passed to the legend's highlight update before it toggles.
 /// </summary>
 public void ToggleGemLegend() {
   _gemLegend.UpdateGemHighlights(-1);
   _gemLegend.Toggle();
 }

 /// <summary>
 /// Opens or closes the legend and locks it or not, after the same -1 highlight update.
 /// </summary>
 public void ToggleGemLegend(bool shouldOpen, bool shouldLock) {
   _gemLegend.UpdateGemHighlights(-1);
   _gemLegend.Open(shouldOpen);
   _gemLegend.Lock(shouldLock);
 }

 /// <summary>
 /// Draws links between items of each match group. For every item, each direction from Right to
 /// DiagDownRight is set when the neighbour is in the same group, and the result goes to the space.
 /// Then every space with no selectable item or with an isolated item is cleared with null. Spacer
 /// spaces are skipped in both passes.
 /// </summary>
 private void UpdateMatchConnections() {
   // One status object is reused for all items; every direction is written for each item before
   // UpdateConnections, so no value carries over.
   var connectionStatus = new BoardSpace.ConnectionStatus();
   var allMatches = _board.GetAllMatchGroups();
   
   for (int i = 0; i < allMatches.Count; ++i) {
     var match = allMatches[i];

     foreach (BoardItem item in match) {
       var space = item.space;

       if (space.HasMechanic(MechanicType.Spacer)) {
         continue;
       }

       // This relies on Right to DiagDownRight covering every direction in a row.
       for (var dir = Direction.Right; dir <= Direction.DiagDownRight; dir++) {
         var adjacentItem = item.GetAdjacentItem(dir);
         connectionStatus.Set(dir, adjacentItem != null && match.Contains(adjacentItem));
       }

       space.UpdateConnections(connectionStatus);
     }
   }

   // The second pass clears spaces that are not selectable or whose item the board reports as
   // isolated.
   _board.ForEachSpace(space => {
     if (space.HasMechanic(MechanicType.Spacer)) {
       return;
     }

     if (space.CanSelectItemHere() && !_board.IsItemIsolated(space.item)) {
       return;
     }

     space.UpdateConnections(null);
   });
 }
 
 /// <summary>
 /// -1 means "show the current movesRemaining" and also runs the powerup-prompt check. Any other
 /// value is shown as given, which the level-end countdown and the startup calls use.
 /// </summary>
 private void UpdateMovesOnUI(int manualAmount = -1, float speed = 1f, Action onComplete = null) {
   if (manualAmount == -1) {
    _movesDisplay.SetValueWithAnimation(movesRemaining, speed, onComplete);
     // The prompt is considered only if some display is usable. The settings decide from the moves
     // left, the fail count (99 in editor tests) and free availability, and showing it clears the
     // stored fail count outside editor tests.
     if (_powerupDisplays.Any(x => { return x.isUsable; })) {
       bool hasFreePowerups = _powerupDisplays.Any(x => { return x.freeUses > 0; });
      if (Main.instance.ftueSettings.ShouldShowPowerupPrompt(movesRemaining, _isEditorTest ? 99 : _levelData.levelState.failCount, hasFreePowerups)) {
        ShowPowerupPrompt(hasFreePowerups);
        if (!_isEditorTest) {
          PlayerProgress.instance.ClearFailCount(_levelReference);
        }
      }
     }
   } else {
     _movesDisplay.SetValueWithAnimation(manualAmount, speed, onComplete);
   }
 }

 /// <summary>
 /// Updates only while the score display is active, with the effect starting from the source's
 /// position or Vector3.zero.
 /// </summary>
 private void UpdateScoreOnUI(GameObject source = null) {
   if (_scoreDisplay.gameObject.activeSelf) {
     _scoreDisplay.UpdateScore(_score, source != null ? source.transform.position : Vector3.zero);
   }
 }
}
