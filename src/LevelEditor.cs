/*
 * Runs a grid-based level editor as a Unity component. Start subscribes to the events of every UI
 * display and board space. From then on, mouse handlers use the current mode and selection to
 * place or erase items, mechanics and regions, or to drag out a board boundary. LoadLevel copies a
 * Level onto the editor grid. MapDataToLevel does the reverse, storing positions relative to the
 * boundary's top-left corner. DataChanged marks the level dirty and DataWasSaved clears it. Load,
 * reset, test and export first route through an unsaved-changes dialog that parks the interrupted
 * action in _saveCompletionCallback. A once-per-second coroutine rebuilds an error log, and while
 * it reports errors, saving and testing are refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps the editor state, so exactly one instance is expected to own the board spaces and side
/// panels wired in Start.
/// </summary>
public class LevelEditor : MonoBehaviour
{
	[Header("Core References")]
	[SerializeField] private GameObject _eventSystem;
	[SerializeField] private AssetLookup _mainAssets;
	[SerializeField] private ItemScoreSettings _itemScoring;
	[SerializeField] private CampaignEditor _campaignEditor;

	[Header("UI References")]
	[SerializeField] private GameObject _container;
	[SerializeField] private Text _saveButtonText;
	[SerializeField] private GameObject _unsavedChangesDialog;
	[SerializeField] private GameObject _unsavedChangesTestDialog;
	[SerializeField] private GameObject _fileSelectorPanel;
	[SerializeField] private GameObject _fileSelectorContent;
	[SerializeField] private InputField _levelNameInput;
	[SerializeField] private Toggle _peakToggle;
	[SerializeField] private Toggle _levelTypeMovesToggle;
	[SerializeField] private Toggle _levelTypeTimedToggle;
	[SerializeField] private GameObject _boundaryBlackout;
	[SerializeField] private GameObject _minMaxItemPanel;
	[SerializeField] private Image _minItemImage;
	[SerializeField] private Image _maxItemImage;
	[SerializeField] private GameObject _itemObjectivePrefab;
	[SerializeField] private Transform _itemObjectiveContainer;
	[SerializeField] private Transform _freePowerupContainer;
	[SerializeField] private Toggle _disableCombosToggle;
	[SerializeField] private Text _tutorial;
	[SerializeField] private Text _background;
	[SerializeField] private Text _ftue;
	[SerializeField] private Text _errorLog;
	[SerializeField] private Image _errorLogBG;
	[SerializeField] private EditorDifficultyDisplay[] _difficultyDisplays;
	[SerializeField] private Transform _regionUIContainer;
	[SerializeField] private Transform _mechanicUIContainer;
	[SerializeField] private Transform _itemUIContainer;
	[SerializeField] private Text _initialDropTotalText;
	[SerializeField] private EditorMechanicDetailsDisplay _mechanicDetails;
	[SerializeField] private RectTransform _boardArea;
	[SerializeField] private Transform _spaceContainer;

	[Header("Library References")]
	[SerializeField] private GameObject _fileSelectorSlotPrefab;
	[SerializeField] private GameObject _itemPrefab;
	[SerializeField] private ItemSpriteSet[] _itemSprites;
	[SerializeField] private GameObject _mechanicPrefab;
	[SerializeField] private GameObject _regionPrefab;
	[SerializeField] private ItemDropWeightTable _itemDropWeights;
	[SerializeField] private Sprite _redX;

	// State
	private LevelEditorMode _mode;
	/// <summary>
	/// When false, the next UpdateItemDrop call sets the minimum drop; when true, it sets the
	/// maximum.
	/// </summary>
	private bool _minMaxToggle;
	/// <summary>
	/// Drag flags are raised on mouse down over a space and cleared on button or Ctrl release in
	/// Update, so MouseEnterOnSpace can keep painting or erasing while the button is held.
	/// </summary>
	private bool _isPlacing;
	private bool _isErasing;
	private bool _isFullErasing;
	/// <summary>
	/// Zero means no item is selected, which blocks placement; a positive value also indexes
	/// _itemSprites at value - 1.
	/// </summary>
	private int _itemValue;
	/// <summary>
	/// MechanicType.Error acts as the no-selection value, set by DeselectMechanic.
	/// </summary>
	private MechanicType _mechType;
	private RegionType _regionType;
	/// <summary>
	/// -1 means no region is selected; otherwise it matches an EditorRegionDisplay.index assigned
	/// in Start.
	/// </summary>
	private int _regionIndex = -1;
	/// <summary>
	/// The detail of the last edited mechanic, used as the starting detail for every newly placed
	/// mechanic.
	/// </summary>
	private int _lastUsedDetail = -1;
	private string _levelName = string.Empty;
	/// <summary>
	/// Boundary position in the editor grid; saved levels store coordinates relative to this
	/// corner.
	/// </summary>
	private BoardPosition _topLeftBoundary = new BoardPosition();
	/// <summary>
	/// Holds spans (count minus one), not counts: the default 8 by 11 covers 9 columns by 12 rows.
	/// </summary>
	private Vector2 _boardSize = new Vector2(8, 11);
	private int _minItemDrop = 1;
	private int _maxItemDrop = 3;
	/// <summary>
	/// The space where a boundary drag began; null when no boundary drag is in progress.
	/// </summary>
	private EditorBoardSpace _boundaryDragStart;
	private Action _discardCompletionCallback;
	/// <summary>
	/// Action to resume after a save or discard from an unsaved-changes dialog; cancelling or a
	/// failed save clears it.
	/// </summary>
	private Action _saveCompletionCallback;
	private LevelType _levelType;
	private List<EditorItemObjectiveEntry> _itemObjectiveEntries;
	private List<EditorFreePowerupSlot> _freePowerupSlots;
	/// <summary>
	/// Set by any DataChanged call and cleared only by DataWasSaved.
	/// </summary>
	private bool _isDirty;
	/// <summary>
	/// Written only by ErrorCheckRoutine, so it can lag behind edits by up to one second.
	/// </summary>
	private bool _hasErrors;
	/// <summary>
	/// Lets UpdateMechanicCounts zero the first score target once when the auto-calculated score
	/// falls to zero, without touching a score typed by hand.
	/// </summary>
	private bool _wasScoreAutoCalculated;

	// UI Components
	private List<EditorFileSelectorSlot> _fileSlots;
	private List<EditorItemDisplay> _itemDisplays;
	private List<EditorMechanicDisplay> _mechanicDisplays;
	private List<EditorRegionDisplay> _regionDisplays;

	// Board Components
	private List<EditorBoardSpace> _spaces;
	private EditorBoardSpace _mouseTargetSpace;

	// Data
	private TextAsset[] _levelFiles;


	// Accessors
	public ItemSpriteSet[] itemSprites { get { return _itemSprites; } }
	public Sprite redX { get { return _redX; } }


	// Methods
	private void Start()
	{
		// Wiring happens once here. Each list keeps only active children that carry the matching
		// component, so list order is the sibling order of the accepted children.
		foreach (EditorDifficultyDisplay dd in _difficultyDisplays) {
			dd.onDataChange += DataChanged;
		}

		_itemObjectiveEntries = new List<EditorItemObjectiveEntry>();
		_freePowerupSlots = _freePowerupContainer.GetComponentsInChildren<EditorFreePowerupSlot>().ToList();
		foreach (EditorFreePowerupSlot ffs in _freePowerupSlots) {
			ffs.onDataChange += DataChanged;
		}

		_itemDisplays = new List<EditorItemDisplay>();
		foreach (Transform child in _itemUIContainer) {
			EditorItemDisplay iid = child.GetComponent<EditorItemDisplay>();
			if (iid == null || !iid.gameObject.activeSelf) {
				continue;
			}
			iid.onSelect += SelectItem;
			iid.onDataChange += DataChanged;
			_itemDisplays.Add(iid);
		}

		_mechanicDisplays = new List<EditorMechanicDisplay>();
		foreach (Transform child in _mechanicUIContainer) {
			EditorMechanicDisplay mid = child.GetComponent<EditorMechanicDisplay>();
			if (mid == null || !mid.gameObject.activeSelf) {
				continue;
			}
			mid.onAmountChange += MechanicAmountChanged;
			mid.onSelect += SelectMechanic;
			mid.onDataChange += DataChanged;
			_mechanicDisplays.Add(mid);
		}

		int regionIndex = 0;
		_regionDisplays = new List<EditorRegionDisplay>();
		foreach (Transform child in _regionUIContainer) {
			EditorRegionDisplay rid = child.GetComponent<EditorRegionDisplay>();
			if (rid == null || !rid.gameObject.activeSelf) {
				continue;
			}
			// Indices count only accepted displays, giving 0, 1, 2 and so on without gaps.
			// LoadLevel, placement and erasing look displays up by this index.
			rid.index = regionIndex++;
			rid.onColorChange += UpdateRegionColor;
			rid.onSelect += SelectRegion;
			rid.onVisibilityChange += UpdateRegionVisibility;
			rid.onDataChange += DataChanged;
			_regionDisplays.Add(rid);
		}

		_spaces = new List<EditorBoardSpace>();
		int spaceIndex = 0;
		// Every child of the space container is expected to carry an EditorBoardSpace; each gets a
		// running index in sibling order.
		foreach (Transform child in _spaceContainer) {
			EditorBoardSpace ebs = child.GetComponent<EditorBoardSpace>();
			ebs.onLeftMouseDown += LeftMouseDownOnSpace;
			ebs.onDropReceived += SpaceDragCompleted;
			ebs.onMiddleMouseDown += MiddleMouseDownOnSpace;
			ebs.onRightMouseDown += RightMouseDownOnSpace;
			ebs.onMouseEnter += MouseEnterOnSpace;
			ebs.onMouseExit += MouseExitOnSpace;
			ebs.onMechanicSelected += MechanicSelectedOnSpace;
			ebs.onDataChange += DataChanged;
			ebs.Initialize(spaceIndex++);
			_spaces.Add(ebs);
		}

		// Refreshes the mechanic labels and score target before Reset fills in the defaults.
		UpdateMechanicCounts();
		_initialDropTotalText.text = string.Empty;

		// Reset raises DataChanged through the drop setters; the following DataWasSaved makes sure
		// a fresh editor starts clean.
		Reset();
		DataWasSaved();

		// Runs for the whole life of the component, since the loop never exits.
		StartCoroutine(ErrorCheckRoutine());

		GameViewUtils.EditorView();
	}

	public void Show(bool yes)
	{
		_container.SetActive(yes);
	}

	private void Update()
	{
		// Ignores all input while the editor is hidden, for example during a test play.
		if (!_container.activeSelf) {
			return;
		}

		// Each release ends the drag it started: left ends placing, right ends both erase kinds,
		// and middle ends full erasing. Releasing Ctrl also ends full erasing, because Ctrl plus
		// right click starts it.
		if (Input.GetMouseButtonUp(0)) {
			_isPlacing = false;
		}
		if (Input.GetMouseButtonUp(1)) {
			_isErasing = false;
			_isFullErasing = false;
		}
		if (Input.GetMouseButtonUp(2)) {
			_isFullErasing = false;
		}
		if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl)) {
			_isFullErasing = false;
		}

		// Scrolling over a space only acts when the selected mechanic has durability or needs
		// gems. It selects that mechanic on the hovered space, and changes the detail by one step
		// only when the details panel already shows a mechanic on that same space.
		float scroll = Input.GetAxisRaw("Mouse ScrollWheel");
		if (scroll != 0 && _mouseTargetSpace != null) {
			if (_mechType.HasDurability() || _mechType.RequiresGems()) {
				_mouseTargetSpace.SelectMechanicType(_mechType);
				if (_mouseTargetSpace == _mechanicDetails.mechanic.space) {
					if (scroll < 0) {
						_mechanicDetails.AdjustDetail(-1);
					}
					if (scroll > 0) {
						_mechanicDetails.AdjustDetail(1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Every edit funnels through this handler, including internal calls with null arguments.
	/// Besides marking the level dirty, it refreshes the initial-drop total label, because board
	/// edits change the number of free spaces.
	/// </summary>
	public void DataChanged(object sender, EventArgs e)
	{
		_isDirty = true;
		_saveButtonText.text = "Save *";

		InitialDropValueChanged(null, null);
	}

	/// <summary>
	/// Remembers the detail for the next placement and recounts mechanics, since the auto score
	/// target depends on each mechanic's detail.
	/// </summary>
	private void MechanicDataChanged(EditorBoardMechanic mech, EventArgs e)
	{
		_lastUsedDetail = mech.detail;
		UpdateMechanicCounts();
	}

	private void DataWasSaved()
	{
		_isDirty = false;
		_saveButtonText.text = "Save";
	}

	/// <summary>
	/// Rebuilds the log from scratch each second and appends one line per failed rule. The log
	/// comes out empty, and shows "None", only when every rule passes.
	/// </summary>
	IEnumerator ErrorCheckRoutine()
	{
		var delay = new WaitForSeconds(1f);
		while (true) {
			yield return delay;

			_errorLog.text = string.Empty;

			if (_levelNameInput.text == string.Empty) {
				_errorLog.text += "Level has not been named.\n";
			}

			// Only the first difficulty's limit is checked, and only when the level type is not
			// Unlimited.
			if (_levelType != LevelType.Unlimited && _difficultyDisplays[0].moves == 0) {
				_errorLog.text += "A move/time limit is missing.\n";
			}

			if (_minItemDrop > _maxItemDrop) {
				_errorLog.text += "Min Item Drop > Max Item Drop.\n";
			}

			// All three score targets must be non-zero and must not decrease. For example, 5000,
			// 10000 and 15000 pass, and 10000, 5000 and 15000 fail. A fresh Reset leaves the first
			// score at 0, so this line shows until a score is set.
			if (_difficultyDisplays[0].score == 0 || _difficultyDisplays[1].score == 0 || _difficultyDisplays[2].score == 0) {
				_errorLog.text += "A score target is missing.\n";
			}

			if (_difficultyDisplays[1].score < _difficultyDisplays[0].score || _difficultyDisplays[2].score < _difficultyDisplays[1].score) {
				_errorLog.text += "Star score thresholds are out of order.\n";
			}

			foreach (EditorItemObjectiveEntry entry in _itemObjectiveEntries) {
				// Adds one line per offending entry, so the same message can appear several times.
				if (entry.state.itemObjectiveValue > 0 && entry.state.itemObjectiveCount == 0) {
					_errorLog.text += "Item Objective count must be greater than 0.\n";
				}
			}

			foreach (EditorRegionDisplay region in _regionDisplays) {
				var spaces = GetRegionSpaces(region, true);
				// Because && binds tighter than ||, a type of None is reported only when the
				// region has spaces inside the boundary, while a type of Error is reported in
				// every case.
				if (spaces.Count > 0 && region.type == RegionType.None || region.type == RegionType.Error) {
					_errorLog.text += "Region " + region.index + " does not have a valid type.\n";
				}
			}

			foreach (EditorBoardSpace space in _spaces) {
				foreach (EditorBoardMechanic mech in space.mechanics) {
					if (mech.type.RequiresGems()) {
						// Mechanics that need gems count as configured only when their space holds
						// an item and their detail is non-zero.
						if (space.item == null || mech.detail == 0) {
							_errorLog.text += "Mechanic at " + space.pos + " is not fully configured.\n";
						}
					}
				}
			}

			// The initial drops must fill the free spaces exactly. For example, with 40 free
			// spaces, drop amounts that add up to 38 produce this error.
			int availableSpaces = CalculateAvailableSpacesForItemDrops();
			int totalInitialDrops = CalculateTotalInitialDrops();

			if (totalInitialDrops != availableSpaces) {
				_errorLog.text += "Initial Drop Weights not set correctly.\n";
			}

			if (_errorLog.text == string.Empty) {
				_errorLog.text = "None";
				_errorLog.color = new Color(.25f, .25f, .25f, 1f); // dark gray
				_hasErrors = false;
			} else {
				_errorLog.color = new Color(.5f, 0f, 0f, 1f); // dark red
				_hasErrors = true;
			}
		}
	}

	/// <summary>
	/// Hands over to the campaign editor without any unsaved-changes check; the edited data stays
	/// in this component.
	/// </summary>
	public void CampaignModePressed()
	{
		_container.SetActive(false);
		_campaignEditor.Show(true);
		_campaignEditor.DetectNewLocalLevelData();
	}

	/// <summary>
	/// If the level is dirty, the dialog stores this same method. After a save or a discard clears
	/// the dirty flag, the stored call runs again and goes straight to Load.
	/// </summary>
	public void LoadPressed()
	{
		if (_isDirty) {
			WarnOfUnsavedChanges(LoadPressed);
			return;
		}

		Load();
	}

	/// <summary>
	/// Both dialogs can lead here. When errors exist, the pending action is dropped so it does not
	/// run on unsaved data. Otherwise Save runs and then invokes the pending action itself.
	/// </summary>
	public void SavePressed()
	{
		_unsavedChangesDialog.SetActive(false);
		_unsavedChangesTestDialog.SetActive(false);

		if (_hasErrors) {
			StartCoroutine(IndicateErrorStatus());
			_saveCompletionCallback = null;
		} else {
			Save();
		}
	}

	public void ResetPressed()
	{
		if (_isDirty) {
			WarnOfUnsavedChanges(ResetPressed);
			return;
		}

		Reset();
	}

	private void WarnOfUnsavedChanges(Action saveCallback)
	{
		_saveCompletionCallback = saveCallback;
		_unsavedChangesDialog.SetActive(true);
	}

	public void CancelFromUnsavedChanges()
	{
		_unsavedChangesDialog.SetActive(false);
		_saveCompletionCallback = null;
	}

	/// <summary>
	/// Reset wipes the board and clears the dirty flag before the stored action resumes, so the
	/// action no longer finds unsaved changes.
	/// </summary>
	public void DiscardUnsavedChanges()
	{
		_unsavedChangesDialog.SetActive(false);

		Reset();

		_saveCompletionCallback?.Invoke();
		_saveCompletionCallback = null;
	}

	/// <summary>
	/// Fills the shared file selector with one slot per level asset. The selector panel stays
	/// hidden when there are no files.
	/// </summary>
	private void Load()
	{
		Debug.Log("Load()");

		// This Resources-relative folder matches the folder under Assets/Resources that
		// ExportLevelFile writes to.
		string path = "Data/Features/Data/levels/";
		_fileSlots = new List<EditorFileSelectorSlot>();
		_levelFiles = Resources.LoadAll<TextAsset>(path);
		foreach (TextAsset ta in _levelFiles) {
			GameObject go = Instantiate(_fileSelectorSlotPrefab);
			go.transform.SetParent(_fileSelectorContent.transform, false);
			EditorFileSelectorSlot slot = go.GetComponent<EditorFileSelectorSlot>();
			slot.onClick += LoadFileSlot;
			slot.Initialize(ta);
			_fileSlots.Add(slot);
		}
		_fileSelectorPanel.SetActive(_levelFiles.Length > 0);
	}

	/// <summary>
	/// Destroys whatever slots were last built by Load, TutorialSelect or BackgroundSelect, since
	/// all three share _fileSlots and the panel.
	/// </summary>
	public void ClearLoadDisplay()
	{
		foreach (EditorFileSelectorSlot efss in _fileSlots) {
			Destroy(efss.gameObject);
		}
		_fileSelectorPanel.SetActive(false);
	}

	/// <summary>
	/// The asset's name, not any name stored in the JSON, becomes the level name, because
	/// LoadLevelFromJSON overwrites it.
	/// </summary>
	private void LoadFileSlot(EditorFileSelectorSlot slot, EventArgs e)
	{
		Debug.Log("Selected file to load: " + slot.levelName);
		TextAsset text = slot.fileData;
		LoadLevelFromJSON(text.name, text.text);
		ClearLoadDisplay();
	}

	private void LoadLevelFromJSON(string levelName, string json)
	{
		Level level = JsonUtility.FromJson<Level>(json);
		level.name = levelName;
		LoadLevel(level);
	}

	/// <summary>
	/// Starts from Reset. The placement loops below reuse the selection fields (_itemValue,
	/// _mechType, _regionIndex, _regionType) as inputs to the Place methods, and the final SetMode
	/// clears them again.
	/// </summary>
	public void LoadLevel(Level level)
	{
		Reset();
		_levelName = level.name;
		_levelNameInput.text = _levelName;
		_peakToggle.isOn = level.isPeak;
		_levelTypeMovesToggle.isOn = !level.isTimed;
		_levelTypeTimedToggle.isOn = level.isTimed;
		UpdateMinItemDrop(level.minDrop);
		UpdateMaxItemDrop(level.maxDrop);
		_disableCombosToggle.isOn = level.combosAreDisabled;
		_tutorial.text = level.tutorial == string.Empty ? "None" : level.tutorial;
		_background.text = level.overrideBackground == string.Empty ? "Default" : level.overrideBackground;
		_ftue.text = level.ftueSequence == string.Empty ? "None" : level.ftueSequence;

		// Only MakeItem objectives become item objective entries here; objectives for other
		// mechanics are applied to the mechanic displays further down.
		IEnumerable<LevelObjective> objs = level.objectives.Where(o => o.spaceType == MechanicType.MakeItem);
		foreach (LevelObjective obj in objs) {
			AddItemObjective(obj);
		}

		foreach (LevelFreePowerup freePowerup in level.freePowerups) {
			// First throws when no slot of the saved type exists, so every saved power-up type
			// needs a slot in the container.
			EditorFreePowerupSlot slot = _freePowerupSlots.First(s => s.type == freePowerup.type);
			slot.amount = freePowerup.amount;
		}

		// Centres the saved board in the 9 by 12 editor grid using integer division. For example,
		// 7 columns and 10 rows give left 1 and top 1, and 8 columns give left 0.
		int left = (9 - level.columns) / 2;
		int top = (12 - level.rows) / 2;

		_topLeftBoundary.col = left;
		_topLeftBoundary.row = top;
		// Stored as spans, so a 7-column level becomes 6.
		_boardSize.Set(level.columns - 1, level.rows - 1);
		UpdateBoundaryDisplay();

		DeselectAll();

		foreach (LevelItemSetting levelItem in level.items) {
			// Saved positions are relative to the boundary, so the top-left offset maps them back
			// to editor spaces.
			BoardPosition editPos = new BoardPosition(_topLeftBoundary.col + levelItem.pos.col, _topLeftBoundary.row + levelItem.pos.row);
			EditorBoardSpace space = _spaces.First(s => s.pos.Equals(editPos));
			_itemValue = levelItem.value;
			PlaceItemOn(space);
		}

		foreach (LevelSpaceMechanic mechanic in level.spaceMechanics) {
			BoardPosition editPos = new BoardPosition(_topLeftBoundary.col + mechanic.pos.col, _topLeftBoundary.row + mechanic.pos.row);
			EditorBoardSpace space = _spaces.First(s => s.pos.Equals(editPos));
			_mechType = mechanic.type;
			// Placement starts from _lastUsedDetail, so the saved detail is applied afterwards on
			// the mechanic just added.
			PlaceMechanicOn(space);
			EditorBoardMechanic boardMech = space.mechanics.First(m => m.type == _mechType);
			boardMech.SetDetail(mechanic.detail);
		}

		for (int i = 0; i < level.regions.Count; i++) {
			// Regions are stored as typed references and unwrapped here. Each one is matched to
			// its display by the saved index before its spaces are painted.
			LevelRegion region = level.regions[i].GetValue<LevelRegion>();

			EditorRegionDisplay display = _regionDisplays.First(x => x.index == region.index);
			display.color = region.color;
			display.type = region.type;
			_regionIndex = region.index;
			_regionType = region.type;

			foreach (BoardPosition pos in region.spaces) {
				BoardPosition editPos = new BoardPosition(_topLeftBoundary.col + pos.col, _topLeftBoundary.row + pos.row);
				EditorBoardSpace space = _spaces.First(s => s.pos.Equals(editPos));
				PlaceRegionOn(space);
			}
		}

		// A mechanic display is flagged as an objective when the level has an objective of its
		// type; Spacer displays never get the flag set here.
		foreach (EditorMechanicDisplay mechDisplay in _mechanicDisplays) {
			LevelObjective mechObjective = level.objectives.FirstOrDefault(o => o.spaceType == mechDisplay.type);
			if (mechDisplay.type != MechanicType.Spacer) {
				mechDisplay.SetObjectiveStatus(mechObjective != null);
			}
			if (mechObjective != null) {
				mechDisplay.SetRequirement(mechObjective.amount);
			}
		}

		// With fewer than 11 saved entries, the drops are regenerated from the weight table.
		// Otherwise entry i goes to the display whose value is i + 1, so entry 0 goes to value 1.
		if (level.initialDrops == null || level.initialDrops.Count < 11) {
			GenerateInitialDropWeights();
		} else {
			for (int i = 0; i <= 10; i++) {
				_itemDisplays.First(d => d.value == i + 1).SetInitialDropAmount(level.initialDrops[i]);
			}
			InitialDropValueChanged(null, null);
		}

		// Fills in defaults the same way Reset does: a limit of 0 becomes 25, and a zero score for
		// the second or third entry becomes (i + 1) * 5000, which is 10000 and 15000.
		for (int i = 0; i < level.difficulties.Count; i++) {
			if (level.difficulties[i].limit == 0) {
				level.difficulties[i].limit = 25;
			}
			if (level.difficulties[i].score == 0 && i > 0) {
				level.difficulties[i].score = (i + 1) * 5000;
			}
			_difficultyDisplays[i].Initialize(level.difficulties[i].limit, level.difficulties[i].score);
		}
		
		// The placements above raised DataChanged many times; a freshly loaded level counts as
		// saved.
		DataWasSaved();
		SetMode(LevelEditorMode.None);
	}

	/// <summary>
	/// Builds a new Level from the editor state. Only spaces inside the boundary are written, with
	/// positions relative to its top-left corner.
	/// </summary>
	private Level MapDataToLevel()
	{
		Level level = new Level();
		level.name = _levelName;
		level.isPeak = _peakToggle.isOn;
		// Both Moves and Unlimited save as not timed.
		level.isTimed = _levelType == LevelType.Timed;
		// Converts spans back to counts, so a span of 8 saves as 9 columns.
		level.columns = Mathf.RoundToInt(_boardSize.x + 1);
		level.rows = Mathf.RoundToInt(_boardSize.y + 1);
		level.minDrop = _minItemDrop;
		level.maxDrop = _maxItemDrop;
		level.combosAreDisabled = _disableCombosToggle.isOn;
		level.tutorial = _tutorial.text == "None" ? string.Empty : _tutorial.text;
		level.overrideBackground = _background.text == "Default" ? string.Empty : _background.text;
		level.ftueSequence = _ftue.text == "None" ? string.Empty : _ftue.text;

		// Indexes level.difficulties directly, so a new Level must already hold at least as many
		// entries as there are difficulty displays.
		for (int i = 0; i < _difficultyDisplays.Length; i++) {
			level.difficulties[i].limit = _difficultyDisplays[i].moves;
			level.difficulties[i].score = _difficultyDisplays[i].score;
		}
		// Bounds are inclusive. For example, with top-left (1,1), editor space (3,2) is saved at
		// (2,1). Content outside the boundary stays in the editor but is left out of the level.
		for (int c = _topLeftBoundary.col; c <= _topLeftBoundary.col + _boardSize.x; c++) {
			for (int r = _topLeftBoundary.row; r <= _topLeftBoundary.row + _boardSize.y; r++) {
				BoardPosition editPos = new BoardPosition(c, r);
				BoardPosition savePos = new BoardPosition(c - _topLeftBoundary.col, r - _topLeftBoundary.row);
				EditorBoardSpace space = _spaces.First(s => s.pos.Equals(editPos));
				if (space.item != null) {
					level.items.Add(new LevelItemSetting {
						pos = savePos.Clone(),
						value = space.item.value
					});
				}
				foreach (EditorBoardMechanic mechanic in space.mechanics) {
					level.spaceMechanics.Add(new LevelSpaceMechanic {
						pos = savePos.Clone(),
						type = mechanic.type,
						detail = mechanic.detail
					});
				}
			}
		}

		foreach (EditorItemObjectiveEntry entry in _itemObjectiveEntries) {
			// Entries whose value or count is zero or less are dropped silently, whereas the error
			// check only flags a zero count with a positive value.
			if (entry.state.itemObjectiveValue <= 0 || entry.state.itemObjectiveCount <= 0) {
				continue;
			}
			level.objectives.Add(new LevelObjective {
				spaceType = MechanicType.MakeItem,
				amount = entry.state.itemObjectiveCount,
				detail = entry.state.itemObjectiveValue
			});
		}

		level.freePowerups = new List<LevelFreePowerup>();
		foreach (EditorFreePowerupSlot ffs in _freePowerupSlots) {
			if (ffs.amount <= 0) {
				continue;
			}
			level.freePowerups.Add(new LevelFreePowerup {
				type = ffs.type,
				amount = ffs.amount
			});
		}

		foreach (EditorRegionDisplay region in _regionDisplays) {
			// Regions are skipped when their type is None or Error, or when they have no spaces
			// inside the boundary.
			if (region.type == RegionType.None || region.type == RegionType.Error) {
				continue;
			}

			List<BoardPosition> positions = GetRegionSpaces(region, true);
			if (positions.Count == 0) {
				continue;
			}

			// adjust spaces to new boundaries:
			for (int i = 0; i < positions.Count; i++) {
				positions[i] = new BoardPosition(positions[i].col - _topLeftBoundary.col, positions[i].row - _topLeftBoundary.row);
			}

			LevelRegion levelRegion;
			// Flowing regions use the FlowRegion subtype. Wrapping in SerializableTypedReference
			// pairs with the GetValue call in LoadLevel.
			if (region.type == RegionType.Flowing) {
				levelRegion = new FlowRegion();
			} else {
				levelRegion = new LevelRegion();
			}
			levelRegion.color = region.color;
			levelRegion.index = region.index;
			levelRegion.type = region.type;
			levelRegion.spaces = positions;

			level.regions.Add(new SerializableTypedReference(levelRegion));
		}

		foreach (EditorMechanicDisplay mechDisplay in _mechanicDisplays) {
			// Only displays flagged as objectives that have placed mechanics produce an objective,
			// and Error and Spacer types never do.
			if (!mechDisplay.isObjective || mechDisplay.amountTotal == 0 || mechDisplay.type == MechanicType.Error || mechDisplay.type == MechanicType.Spacer) {
				continue;
			}

			int detail = 0;
			// For durability mechanics, the objective detail is the highest detail saved for that
			// type; for example, details 1, 3 and 2 give 3.
			if (mechDisplay.type.HasDurability()) {
				detail = level.spaceMechanics.Where(x => x.type == mechDisplay.type).Max(x => x.detail);
			}

			level.objectives.Add(new LevelObjective {
				spaceType = mechDisplay.type,
				amount = mechDisplay.objectiveCount,
				detail = detail
			});
		}

		// Drops are written in display order, while LoadLevel reads entry i back into value i + 1.
		// A round trip therefore relies on the item displays being ordered by value, starting at
		// 1.
		foreach (EditorItemDisplay itemDisplay in _itemDisplays) {
			level.initialDrops.Add(itemDisplay.initialDropAmount);
		}

		return level;
	}

	/// <summary>
	/// The order matters. DataWasSaved runs before the pending action, so a resumed LoadPressed,
	/// ResetPressed or TestPressed finds the level clean and does not warn again.
	/// </summary>
	private void Save()
	{
		Debug.Log("Save()");

		Level level = MapDataToLevel();
		string json = JsonUtility.ToJson(level, true);

		Level.UpdateLevel(level);

		Debug.Log(json);
		ExportLevelFile(level.name, json);

		DataWasSaved();

		_campaignEditor.UpdateLevelSlot(level.name);

		_saveCompletionCallback?.Invoke();
		_saveCompletionCallback = null;
	}

	/// <summary>
	/// The path is relative to the process working directory and is built from the level name.
	/// Creating the directory first allows a missing folder.
	/// </summary>
	private void ExportLevelFile(string levelName, string json)
	{
		var filepath = "Assets/Resources/Data/Features/Data/levels/" + levelName + ".json";
		Debug.Log("Exporting file to: " + filepath);
		Directory.CreateDirectory(Path.GetDirectoryName(filepath));
		// OpenOrCreate keeps an existing file, so SetLength(0) truncates it; otherwise a shorter
		// JSON would leave old bytes at the end.
		using (FileStream fs = new FileStream(filepath, FileMode.OpenOrCreate)) {
			fs.SetLength(0);
			using (StreamWriter sr = new StreamWriter(fs)) {
				sr.Write(json);
			}
		}
	}

	/// <summary>
	/// Restores the default full 9 by 12 board with top-left (0,0), items 1 to 3, default labels
	/// and empty panels, and leaves the editor clean with nothing selected.
	/// </summary>
	public void Reset()
	{
		_levelNameInput.text = string.Empty;
		_levelTypeMovesToggle.isOn = true;
		_boardSize = new Vector2(8f, 11f);
		_topLeftBoundary = new BoardPosition();
		UpdateMinItemDrop(1);
		UpdateMaxItemDrop(3);

		// Entries are destroyed and the list emptied, so the error check and MapDataToLevel see
		// none.
		foreach (EditorItemObjectiveEntry entry in _itemObjectiveEntries) {
			Destroy(entry.gameObject);
		}
		_itemObjectiveEntries.Clear();

		_tutorial.text = "None";
		_background.text = "Default";
		_ftue.text = "None";

		for (int i = 0; i < _difficultyDisplays.Count(); i++) {
			EditorDifficultyDisplay dd = _difficultyDisplays[i];
			// Limits reset to 25; the first score resets to 0 and the others to 10000 and 15000.
			dd.Reset("25", i == 0 ? "0" : ((i + 1) * 5000).ToString());
		}

		foreach (EditorFreePowerupSlot slot in _freePowerupSlots) {
			slot.amount = 0;
		}

		foreach (EditorRegionDisplay region in _regionDisplays) {
			region.Reset();
		}
		foreach (EditorMechanicDisplay mechanic in _mechanicDisplays) {
			mechanic.Reset();
		}
		foreach (EditorItemDisplay item in _itemDisplays) {
			item.Reset();
		}
		foreach (EditorBoardSpace space in _spaces) {
			space.Reset();
		}

		DeselectAll();
		DataWasSaved();
		SetMode(LevelEditorMode.None);
	}

	/// <summary>
	/// Flashes the error log background red for 0.1 s, then fades it back to gray over 0.25 s; each
	/// tween finishes before the next starts.
	/// </summary>
	private IEnumerator IndicateErrorStatus()
	{
		yield return StartCoroutine(Tweens.ColorOverTime(_errorLogBG, Color.red, 0.1f));
		yield return StartCoroutine(Tweens.ColorOverTime(_errorLogBG, new Color(.66f, .66f, .66f), 0.25f));
	}

	/// <summary>
	/// Errors block a test before the dirty check. The test dialog can either save, which resumes
	/// this method, or continue without saving.
	/// </summary>
	public void TestPressed()
	{
		if (_hasErrors) {
			StartCoroutine(IndicateErrorStatus());
			return;
		}

		if (_isDirty) {
			WarnOfTestUnsavedChanges(TestPressed);
			return;
		}

		Test();
	}

	private void Test()
	{
		// The edited level plays in the editor world, without saving, and the editor comes back
		// when the game ends it.
		Level level = MapDataToLevel();
		// The level is built from the current editor state rather than the saved file and attached
		// to the editor world before the Game scene loads.
		Level.AttachToWorld(World.editorWorld, level);
		Show(false);
		// The Game scene is loaded additively. Once loaded, the controller gets an end callback
		// and a restart callback; the restart callback unloads the scene and runs Test again,
		// which re-maps the current editor data.
		StartCoroutine(LoadScenes("Game", () => {
			GameController gameController = FindObjectOfType<GameController>();
			gameController.InitializeDelegate(new DummyGameControllerDelegate());
			gameController.EditorTestInitialize(level, EndTest, () => {
				EndTest();
				Test();
			});
		}));
	}

	/// <summary>
	/// Unloads the additively loaded Game scene and brings the editor container back.
	/// </summary>
	private void EndTest()
	{
		SceneManager.UnloadScene("Game");
		Show(true);
	}

	public void CancelFromTestUnsavedChanges()
	{
		_unsavedChangesTestDialog.SetActive(false);
		_saveCompletionCallback = null;
	}

	/// <summary>
	/// Drops the pending action and tests the unsaved editor data directly.
	/// </summary>
	public void ContinueFromTestUnsavedChanges()
	{
		_unsavedChangesTestDialog.SetActive(false);
		_saveCompletionCallback = null;
		Test();
	}

	private void WarnOfTestUnsavedChanges(Action saveCallback)
	{
		_saveCompletionCallback = saveCallback;
		_unsavedChangesTestDialog.SetActive(true);
	}

	private IEnumerator LoadScenes(string scene, Action onComplete)
	{
		return LoadScenes(new string[] { scene }, onComplete);
	}

	/// <summary>
	/// Loads each scene additively, one after another, yielding every frame until it finishes; the
	/// callback runs only after the last one.
	/// </summary>
	private IEnumerator LoadScenes(string[] scenesToLoad, Action onComplete = null)
	{
		foreach (string scene in scenesToLoad) {
			AsyncOperation op = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
			while (!op.isDone) {
				yield return null;
			}
			Debug.Log("Loaded scene: " + scene);
		}

		onComplete?.Invoke();
	}

	/// <summary>
	/// Requires a clean level because the export loads every level into the editor and overwrites
	/// whatever is there.
	/// </summary>
	public void ExportScreenshotsPressed()
	{
		if (_isDirty) {
			WarnOfUnsavedChanges(ExportScreenshotsPressed);
			return;
		}

		StartCoroutine(ExportScreenshots());
	}

	/// <summary>
	/// Worlds are loaded only to name the files. Any earlier LevelScreenshots folder is deleted
	/// recursively, and an IOException there stops the export before any level loads.
	/// </summary>
	private IEnumerator ExportScreenshots()
	{
		List<TextAsset> worldFiles = Resources.LoadAll<TextAsset>("Data/Features/Data/worlds").ToList();
		List<World> worlds = new List<World>();
		foreach (TextAsset ta in worldFiles) {
			World world = JsonUtility.FromJson<World>(ta.text);
			world.name = ta.name;
			worlds.Add(world);
		}

		List<TextAsset> levelFiles = Resources.LoadAll<TextAsset>("Data/Features/Data/levels").ToList();
		string rootPath = "LevelScreenshots/";
		try {
			if (Directory.Exists(rootPath)) {
				Directory.Delete(rootPath, true);
			}
		} catch (IOException ex) {
			Debug.LogWarning("Could not access the export folder. You may have files open.\n" + ex);
			yield break;
		}

		// Each level is loaded, then WaitForEndOfFrame lets the board render before pixels are
		// read.
		foreach (TextAsset levelFile in levelFiles) {
			LoadLevelFromJSON(levelFile.name, levelFile.text);
			yield return new WaitForEndOfFrame();

			var tex = new Texture2D(Mathf.RoundToInt(_boardArea.sizeDelta.x), Mathf.RoundToInt(_boardArea.sizeDelta.y), TextureFormat.RGB24, false);
			// Screen coordinates start at the bottom left, so this rectangle is the top-right
			// corner, sized to the board area's sizeDelta. For example, an 800 by 900 board on a
			// 1920 by 1080 screen reads from (1120,180).
			tex.ReadPixels(new Rect(Screen.width - Mathf.RoundToInt(_boardArea.sizeDelta.x), Screen.height - Mathf.RoundToInt(_boardArea.sizeDelta.y), Mathf.RoundToInt(_boardArea.sizeDelta.x), (float)Mathf.RoundToInt(_boardArea.sizeDelta.y)), 0, 0);
			tex.Apply();

			byte[] bytes = tex.EncodeToPNG();
			Destroy(tex);

			string path = rootPath;
			// File names follow world name, underscore and IndexTag, or "none" for levels in no
			// world, then four underscores and the level name. For example, level L1 in no world
			// becomes LevelScreenshots/none____L1.png.
			World world = worlds.FirstOrDefault(w => w.HasLevel(levelFile.name));
			if (world != null) {
				path += world.name;
				path += "_";
				path += world.IndexTag(levelFile.name);
			} else {
				path += "none";
			}
			path += "____";
			path += levelFile.name + ".png";

			Debug.Log("Exporting level screenshot to: " + path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);

			yield return null;
		}

		// Leaves an empty, clean editor after the last screenshot.
		Reset();
	}

	/// <summary>
	/// DeselectAll runs even when the mode is unchanged, so every Select handler clears the old
	/// selection before setting its own value.
	/// </summary>
	private void SetMode(LevelEditorMode newMode)
	{
		DeselectAll();
		if (newMode == _mode) {
			return;
		}

		Debug.Log("Switching Editor mode from " + _mode + " to " + newMode);

		_mode = newMode;
		// The boundary blackout shows only in Boundary mode.
		_boundaryBlackout.SetActive(_mode == LevelEditorMode.Boundary);
	}

	private void DeselectAll()
	{
		DeselectItem();
		DeselectMechanic();
		DeselectRegion();
	}

	private void DeselectItem()
	{
		_itemDisplays.ForEach(x => x.Deselect());
		_itemValue = 0;
	}

	private void DeselectMechanic()
	{
		_mechanicDisplays.ForEach(x => x.Deselect());
		_mechType = MechanicType.Error;
		_mechanicDetails.gameObject.SetActive(false);
	}

	private void DeselectRegion()
	{
		_regionDisplays.ForEach(x => x.Deselect());
		_regionIndex = -1;
		_regionType = RegionType.Error;
	}

	/// <summary>
	/// SetMode must come first, because its DeselectAll resets _itemValue to 0.
	/// </summary>
	private void SelectItem(EditorItemDisplay itemDisplay, EventArgs e)
	{
		Debug.Log("Selected Item: " + itemDisplay.value);
		SetMode(LevelEditorMode.Items);
		_itemValue = itemDisplay.value;
	}

	private void SelectMechanic(EditorMechanicDisplay mechDisplay, EventArgs e)
	{
		Debug.Log("Selected Mechanic: " + mechDisplay.type);
		SetMode(LevelEditorMode.Mechanics);
		_mechType = mechDisplay.type;
	}

	/// <summary>
	/// A region that already has spaces inside the boundary is made visible again when selected.
	/// </summary>
	private void SelectRegion(EditorRegionDisplay regionDisplay, EventArgs e)
	{
		Debug.Log("Selected Region[" + regionDisplay.index + "]: " + regionDisplay.type);
		SetMode(LevelEditorMode.Regions);
		_regionIndex = regionDisplay.index;
		_regionType = regionDisplay.type;
		if (GetRegionSpaces(regionDisplay, false).Count > 0) {
			regionDisplay.isVisible = true;
		}
	}

	public void ShowMinItemPanel()
	{
		_minMaxToggle = false;
		_minMaxItemPanel.SetActive(true);
	}

	public void ShowMaxItemPanel()
	{
		_minMaxToggle = true;
		_minMaxItemPanel.SetActive(true);
	}

	public void ToggleBoundaryEditing()
	{
		if (_mode != LevelEditorMode.Boundary) {
			SetMode(LevelEditorMode.Boundary);
		} else {
			SetMode(LevelEditorMode.None);
		}
	}

	public void ToggleComboMode()
	{
		DataChanged(this, null); // triggers IsDirty()
	}

	public void UpdateLevelName()
	{
		// Strips everything except letters, digits and underscore before storing the name; for
		// example, "Level 3-b!" becomes "Level3b".
		_levelNameInput.text = Regex.Replace(_levelNameInput.text, "[^a-zA-Z0-9_]", string.Empty); // alphanumeric + underscore
		_levelName = _levelNameInput.text;
		DataChanged(this, null); // triggers IsDirty()
	}

	/// <summary>
	/// Toggles report both turning on and turning off, and only the one turning on counts. The type
	/// is parsed from the toggle's GameObject name after its first six characters, so "ToggleTimed"
	/// gives Timed; Enum.Parse throws on a name with no match.
	/// </summary>
	public void UpdateLevelType(Toggle toggle)
	{
		if (!toggle.isOn) {
			return;
		}

		_levelType = (LevelType)Enum.Parse(typeof(LevelType), toggle.name.Substring(6));
		DataChanged(this, null); // triggers IsDirty()
	}

	public void UpdateItemDrop(int value)
	{
		if (!_minMaxToggle) {
			UpdateMinItemDrop(value);
		} else {
			UpdateMaxItemDrop(value);
		}
	}

	/// <summary>
	/// The value must be between 1 and the number of sprite sets, since it indexes _itemSprites at
	/// value - 1. Changing it does not regenerate the initial drops.
	/// </summary>
	private void UpdateMinItemDrop(int value)
	{
		_minMaxItemPanel.SetActive(false);
		_minItemDrop = value;
		_minItemImage.sprite = _itemSprites[_minItemDrop-1].normal;
		DataChanged(this, null); // triggers IsDirty()
	}

	private void UpdateMaxItemDrop(int value)
	{
		_minMaxItemPanel.SetActive(false);
		_maxItemDrop = value;
		_maxItemImage.sprite = _itemSprites[_maxItemDrop-1].normal;
		DataChanged(this, null); // triggers IsDirty()
	}

	public void TogglePeakStatus()
	{
		DataChanged(this, null); // triggers IsDirty()
	}

	/// <summary>
	/// Removes the item, all mechanics and all regions, then recounts, because mechanics were
	/// removed.
	/// </summary>
	private void FullyClearSpace(EditorBoardSpace space)
	{
		space.RemoveItem();
		space.RemoveAllMechanics();
		space.RemoveAllRegions();
		UpdateMechanicCounts();
	}

	/// <summary>
	/// Item placement first removes the existing item, so it replaces it, while mechanics and
	/// regions are added next to what is there. In Boundary mode this only records the drag start.
	/// </summary>
	private void LeftMouseDownOnSpace(EditorBoardSpace space, EventArgs e)
	{
		if (_mode == LevelEditorMode.Items && _itemValue > 0) {
			_isPlacing = true;
			space.RemoveItem();
			PlaceItemOn(space);
		} else if (_mode == LevelEditorMode.Mechanics && _mechType != MechanicType.Error) {
			_isPlacing = true;
			PlaceMechanicOn(space);
		} else if (_mode == LevelEditorMode.Regions && _regionIndex >= 0) {
			_isPlacing = true;
			PlaceRegionOn(space);
		} else if (_mode == LevelEditorMode.Boundary) {
			_boundaryDragStart = space;
		}
	}

	private void MiddleMouseDownOnSpace(EditorBoardSpace space, EventArgs e)
	{
		_isFullErasing = true;
		FullyClearSpace(space);
	}

	/// <summary>
	/// Ctrl plus right click fully clears the space in any mode. Otherwise only the content of the
	/// current mode is erased. Region erasing here also forces the selected region's display
	/// visible.
	/// </summary>
	private void RightMouseDownOnSpace(EditorBoardSpace space, EventArgs e)
	{
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
			_isFullErasing = true;
			FullyClearSpace(space);
		} else if (_mode == LevelEditorMode.Items) {
			_isErasing = true;
			space.RemoveItem();
		} else if (_mode == LevelEditorMode.Mechanics) {
			_isErasing = true;
			space.RemoveMechanicType(_mechType);
			UpdateMechanicCounts();
		} else if (_mode == LevelEditorMode.Regions) {
			_isErasing = true;
			space.RemoveRegion(_regionIndex);
			_regionDisplays.First(x => x.index == _regionIndex).isVisible = true;
		}
	}

	/// <summary>
	/// Records the hovered space for scroll handling, then continues any drag in progress; full
	/// erasing overrides the mode.
	/// </summary>
	private void MouseEnterOnSpace(EditorBoardSpace space, EventArgs e)
	{
		_mouseTargetSpace = space;
		if (_isFullErasing) {
			FullyClearSpace(space);
		} else if (_mode == LevelEditorMode.Items) {
			if (_isPlacing) {
				space.RemoveItem();
				PlaceItemOn(space);
			} else if (_isErasing) {
				space.RemoveItem();
			}
		} else if (_mode == LevelEditorMode.Mechanics) {
			if (_isPlacing) {
				PlaceMechanicOn(space);
			} else if (_isErasing) {
				space.RemoveMechanicType(_mechType);
				UpdateMechanicCounts();
			}
		} else if (_mode == LevelEditorMode.Regions) {
			if (_isPlacing) {
				PlaceRegionOn(space);
			} else if (_isErasing) {
				space.RemoveRegion(_regionIndex);
			}
		} else if (_mode == LevelEditorMode.Boundary && _boundaryDragStart != null) {
			// The start space is passed as the first argument and the entered space as the event
			// target, so the boundary follows the mouse while dragging.
			SpaceDragUpdate(_boundaryDragStart, new SpaceEventArgs(space));
		}
	}

	/// <summary>
	/// Clears the target only when leaving the space that was recorded, so it cannot undo a later
	/// enter on another space.
	/// </summary>
	private void MouseExitOnSpace(EditorBoardSpace space, EventArgs e)
	{
		if (_mouseTargetSpace == space) {
			_mouseTargetSpace = null;
		}
	}

	private void MechanicSelectedOnSpace(EditorBoardSpace space, MechanicEventArgs e)
	{
		_mechanicDetails.gameObject.SetActive(true);
		_mechanicDetails.Initialize(e.mechanic);
	}

	/// <summary>
	/// Ends the boundary drag. A null argument means there was no end space, so the boundary keeps
	/// its last update.
	/// </summary>
	private void SpaceDragCompleted(EditorBoardSpace space, SpaceEventArgs e)
	{
		_boundaryDragStart = null;
		if (e != null) {
			SpaceDragUpdate(space, e);
		}
	}

	/// <summary>
	/// The size is start minus end and the corner is the end space; UpdateBoundaryDisplay then
	/// flips any negative span.
	/// </summary>
	private void SpaceDragUpdate(EditorBoardSpace space, SpaceEventArgs e)
	{
		if (_mode == LevelEditorMode.Boundary) {
			_boardSize = new Vector2(space.pos.col - e.space.pos.col, space.pos.row - e.space.pos.row);
			_topLeftBoundary = e.space.pos.Clone();
			UpdateBoundaryDisplay();
			DataChanged(this, null); // triggers IsDirty()
		}
	}

	/// <summary>
	/// Normalises the corner and spans. For example, a start of (2,3) and an end of (6,8) give size
	/// (-4,-5) at corner (6,8), which becomes span (4,5) at (2,3): 5 columns by 6 rows. Spaces
	/// outside the boundary are blacked out.
	/// </summary>
	private void UpdateBoundaryDisplay()
	{
		if (_boardSize.x < 0) {
			_boardSize.x = -_boardSize.x;
			_topLeftBoundary.col -= (int)_boardSize.x;
		}

		if (_boardSize.y < 0) {
			_boardSize.y = -_boardSize.y;
			_topLeftBoundary.row -= (int)_boardSize.y;
		}

		foreach (EditorBoardSpace space in _spaces) {
			space.Blackout(space.pos.col < _topLeftBoundary.col || space.pos.col > _topLeftBoundary.col + _boardSize.x
				|| space.pos.row < _topLeftBoundary.row || space.pos.row > _topLeftBoundary.row + _boardSize.y);
		}
	}

	/// <summary>
	/// Counts spaces inside the boundary that can hold an item and are still empty. For example, a
	/// full 9 by 12 board with 10 items and 5 blocked empty spaces gives 108 - 15 = 93.
	/// </summary>
	public int CalculateAvailableSpacesForItemDrops()
	{
		int availableSpaces = 0;
		foreach (EditorBoardSpace space in _spaces) {
			if (!space.CanPlaceItemHere() || space.item != null) {
				continue;
			}
			if (space.pos.col < _topLeftBoundary.col || space.pos.col > _topLeftBoundary.col + _boardSize.x) {
				continue;
			}
			if (space.pos.row < _topLeftBoundary.row || space.pos.row > _topLeftBoundary.row + _boardSize.y) {
				continue;
			}
			availableSpaces++;
		}

		return availableSpaces;
	}

	private int CalculateTotalInitialDrops()
	{
		int total = 0;
		foreach (EditorItemDisplay display in _itemDisplays) {
			total += display.initialDropAmount;
		}
		return total;
	}

	/// <summary>
	/// Sums table weights for item values min through max, indexed at value - 1.
	/// </summary>
	private int CalculateTotalDropWeights()
	{
		int totalWeight = 0;
		for (int i = _minItemDrop; i <= _maxItemDrop; i++) {
			totalWeight += _itemDropWeights.weights[i - 1];
		}
		return totalWeight;
	}

	/// <summary>
	/// Splits the free spaces by weight, rounding each share; the smallest value takes whatever is
	/// left. For example, with 40 spaces and weights 5, 3 and 2 for values 1 to 3, value 2 gets 12,
	/// value 3 gets 8 and value 1 gets 20. Values outside the range get 0.
	/// </summary>
	public void GenerateInitialDropWeights()
	{
		int availableSpaces = CalculateAvailableSpacesForItemDrops();
		int totalWeight = CalculateTotalDropWeights();

		int placed = 0;
		foreach (EditorItemDisplay display in _itemDisplays) {
			if (display.value < _minItemDrop || display.value > _maxItemDrop) {
				display.SetInitialDropAmount(0);
				continue;
			}
			if (display.value == _minItemDrop) { // the remainder goes into the minimum-value drops afterward
				continue;
			}
			int weight = _itemDropWeights.weights[display.value - 1];
			int drops = Mathf.RoundToInt(((float)weight / totalWeight) * availableSpaces);
			display.SetInitialDropAmount(drops);
			placed += drops;
		}

		_itemDisplays.First(d => d.value == _minItemDrop).SetInitialDropAmount(availableSpaces - placed);

		InitialDropValueChanged(null, null);
	}

	/// <summary>
	/// Returns the positions of spaces tagged with the region's index that lie inside the boundary.
	/// </summary>
	private List<BoardPosition> GetRegionSpaces(EditorRegionDisplay region, bool ignoreOutsideBoundaries)
	{
		List<BoardPosition> list = new List<BoardPosition>();
		foreach (EditorBoardSpace space in _spaces) {
			if (space.HasRegion(region.index)
				&& space.pos.col >= _topLeftBoundary.col && space.pos.col <= _topLeftBoundary.col + _boardSize.x
				&& space.pos.row >= _topLeftBoundary.row && space.pos.row <= _topLeftBoundary.row + _boardSize.y) {

				list.Add(space.pos);
			}
		}
		return list;
	}

	/// <summary>
	/// Shows the placed drops against the free spaces, for example "38/40"; the arguments are not
	/// read.
	/// </summary>
	private void InitialDropValueChanged(EditorItemDisplay sender, EventArgs e)
	{
		int availableSpaces = CalculateAvailableSpacesForItemDrops();
		int totalInitialDrops = CalculateTotalInitialDrops();
		_initialDropTotalText.text = totalInitialDrops + "/" + availableSpaces;
	}

	private void MechanicAmountChanged(EditorMechanicDisplay sender, EventArgs e)
	{
		UpdateMechanicCounts();
	}

	/// <summary>
	/// Spaces that refuse items are skipped. This does not clear an existing item, so callers that
	/// replace an item remove it first. _itemValue must be at least 1.
	/// </summary>
	private void PlaceItemOn(EditorBoardSpace space)
	{
		if (!space.CanPlaceItemHere()) {
			return;
		}

		var obj = Instantiate(_itemPrefab);
		var item = obj.GetComponent<EditorBoardItem>();
		item.Initialize(_itemValue, _itemSprites[_itemValue - 1]);
		space.AddItem(item);
	}

	/// <summary>
	/// The mechanic is created and subscribed before the space decides. If the space refuses it,
	/// the object is destroyed and counts stay as they were.
	/// </summary>
	private void PlaceMechanicOn(EditorBoardSpace space)
	{
		var obj = Instantiate(_mechanicPrefab);
		var mech = obj.GetComponent<EditorBoardMechanic>();
		mech.Initialize(_mechType, _lastUsedDetail);
		mech.onDetailChange += MechanicDataChanged;
		if (space.AddMechanic(mech)) {
			UpdateMechanicCounts();
		} else {
			Destroy(obj);
		}
	}
	
	/// <summary>
	/// Marks the selected region's display visible, then adds a region tile that the space may
	/// refuse, in which case it is destroyed.
	/// </summary>
	private void PlaceRegionOn(EditorBoardSpace space)
	{
		var display = _regionDisplays.First(x => x.index == _regionIndex);
		display.isVisible = true;

		var obj = Instantiate(_regionPrefab);
		var region = obj.GetComponent<EditorBoardRegion>();
		region.Initialize(display);
		if (!space.AddRegion(region)) {
			Destroy(obj);
		}
	}

	/// <summary>
	/// Counts every mechanic on every space, inside or outside the boundary, and shows the count on
	/// each display.
	/// </summary>
	public void UpdateMechanicCounts()
	{
		Dictionary<MechanicType, int> mechCounts = new Dictionary<MechanicType, int>();
		foreach (EditorBoardSpace space in _spaces) {
			foreach (EditorBoardMechanic mechanic in space.mechanics) {
				if (!mechCounts.ContainsKey(mechanic.type)) {
					mechCounts.Add(mechanic.type, 0);
				}
				mechCounts[mechanic.type]++;
			}
		}

		foreach (EditorMechanicDisplay md in _mechanicDisplays) {
			if (!mechCounts.ContainsKey(md.type)) {
				md.UpdateMechanicCountLabel(0);
			} else {
				md.UpdateMechanicCountLabel(mechCounts[md.type]);
			}
		}

		// Update Score Target
		int targetScore = 0;
		// For each objective mechanic type that is present, except Spacer, adds the scoring
		// table's remaining points for the first mechanic of that type on each space.
		foreach (EditorMechanicDisplay mechDisplay in _mechanicDisplays) {
			if (!mechDisplay.isObjective) {
				continue;
			}
			if (!mechCounts.ContainsKey(mechDisplay.type)) {
				continue;
			}
			if (mechCounts[mechDisplay.type] == 0) {
				continue;
			}
			if (mechDisplay.type == MechanicType.Spacer) {
				continue;
			}
			
			foreach (EditorBoardSpace space in _spaces) {
				EditorBoardMechanic boardMechanic = space.mechanics.FirstOrDefault(x => x.type == mechDisplay.type);
				if (boardMechanic == null) {
					continue;
				}

				targetScore += _itemScoring.GetTotalPointsRemainingForMechanic(boardMechanic.type, boardMechanic.detail);
			}
		}

		// Add Item-Making Objectives to Score Target:
		foreach (EditorItemObjectiveEntry entry in _itemObjectiveEntries) {
			if (entry.state.itemObjectiveCount > 0 && entry.state.itemObjectiveValue > 0) {
				// Each item objective adds its count times the score for its value.
				targetScore += entry.state.itemObjectiveCount * _itemScoring.GetScoreForValue(entry.state.itemObjectiveValue);
			}
		}

		// Update Score display
		if (targetScore > 0) {
			_wasScoreAutoCalculated = true;
			_difficultyDisplays[0].SetScore(targetScore);
			DataChanged(null, null); // triggers IsDirty()
		} else if (_wasScoreAutoCalculated) {
			_wasScoreAutoCalculated = false;
			_difficultyDisplays[0].SetScore(0);
			DataChanged(null, null); // triggers IsDirty()
		}
	}

	/// <summary>
	/// Region colour and visibility changes are pushed to every space, letting each space update
	/// its own tile for that region.
	/// </summary>
	private void UpdateRegionColor(EditorRegionDisplay region, EventArgs e)
	{
		foreach (EditorBoardSpace space in _spaces) {
			space.UpdateRegion(region);
		}
	}

	private void UpdateRegionVisibility(EditorRegionDisplay region, EventArgs e)
	{
		foreach (EditorBoardSpace space in _spaces) {
			space.UpdateRegion(region);
		}
	}

	/// <summary>
	/// Reuses the shared selector: one slot per asset ID starting with "Tutorial_", with "None"
	/// first. The panel opens even when only "None" exists.
	/// </summary>
	public void TutorialSelect()
	{
		_fileSlots = new List<EditorFileSelectorSlot>();
		List<string> keys = _mainAssets.GetAssetIDsStartingWith("Tutorial_");
		keys.Insert(0, "None");
		foreach (string key in keys) {
			GameObject go = Instantiate(_fileSelectorSlotPrefab);
			go.transform.SetParent(_fileSelectorContent.transform, false);
			EditorFileSelectorSlot slot = go.GetComponent<EditorFileSelectorSlot>();
			slot.onClick += SetTutorial;
			slot.InitializeGeneric(key);
			_fileSlots.Add(slot);
		}
		_fileSelectorPanel.SetActive(true);
	}

	/// <summary>
	/// "None" is stored as an empty tutorial by MapDataToLevel.
	/// </summary>
	private void SetTutorial(EditorFileSelectorSlot sender, EventArgs e)
	{
		_tutorial.text = sender.genericName;
		ClearLoadDisplay();
		DataChanged(null, e);
	}

	/// <summary>
	/// Lists asset IDs ending in "_Background", with "Default" first, which MapDataToLevel saves as
	/// an empty override.
	/// </summary>
	public void BackgroundSelect()
	{
		_fileSlots = new List<EditorFileSelectorSlot>();
		List<string> keys = _mainAssets.GetAssetIDsEndingWith("_Background");
		keys.Insert(0, "Default");
		foreach (string key in keys) {
			GameObject go = Instantiate(_fileSelectorSlotPrefab);
			go.transform.SetParent(_fileSelectorContent.transform, false);
			EditorFileSelectorSlot slot = go.GetComponent<EditorFileSelectorSlot>();
			slot.onClick += SetBackground;
			slot.InitializeGeneric(key);
			_fileSlots.Add(slot);
		}
		_fileSelectorPanel.SetActive(true);
	}

	private void SetBackground(EditorFileSelectorSlot sender, EventArgs e)
	{
		_background.text = sender.genericName;
		ClearLoadDisplay();
		DataChanged(null, e);
	}

	public void FTUESelect()
	{
	}

	private void SetFTUE(EditorFileSelectorSlot sender, EventArgs e)
	{
		_ftue.text = sender.genericName;
		ClearLoadDisplay();
		DataChanged(null, e);
	}

	public void HandleItemObjectiveAddButtonPressed()
	{
		AddItemObjective();
	}

	/// <summary>
	/// A null objective gives a blank entry. Entries feed the score target in UpdateMechanicCounts
	/// and are saved by MapDataToLevel.
	/// </summary>
	public void AddItemObjective(LevelObjective objective = null)
	{
		var obj = Instantiate(_itemObjectivePrefab);
		EditorItemObjectiveEntry entry = obj.GetComponent<EditorItemObjectiveEntry>();
		entry.transform.SetParent(_itemObjectiveContainer, false);
		entry.Initialize(this, objective);
		_itemObjectiveEntries.Add(entry);
	}

	/// <summary>
	/// Removes the entry from the list before destroying it, so later scans never meet a destroyed
	/// entry.
	/// </summary>
	public void RemoveItemObjective(EditorItemObjectiveEntry objectiveEntry)
	{
		_itemObjectiveEntries.Remove(objectiveEntry);
		Destroy(objectiveEntry.gameObject);
	}
}
