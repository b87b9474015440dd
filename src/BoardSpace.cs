/*
 * Represents one cell of a game board as a Unity component. It links to up to eight neighbouring
 * cells, holds at most one item and a list of mechanics, and answers placement, selection,
 * blocking and destroyability queries from those mechanics. Pointer input is forwarded as press,
 * release and tap events that carry the cell itself. Visual state covers a selection tint chosen
 * from a ComboStatus, a darken overlay that can lock the cell, and a shake coroutine that drags
 * the item and mechanics along with an animated marker. It also covers grouping connectors whose
 * sides and corners tween as the stored ConnectionStatus changes between calls to
 * UpdateConnections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Immutable snapshot of the current combo, read by Highlight to pick a tile tint. There isMaxCombo
/// outranks isBigMatch, and comboLevel indexes the big-match tint array.
/// </summary>
public struct ComboStatus {
  /// <summary>
  /// Chaining to this() zero-initialises the struct so the auto-property backing fields can be
  /// assigned in the constructor under older C# rules.
  /// </summary>
  public ComboStatus(int comboLevel, bool isBigMatch, bool isMaxCombo) : this() {
    this.comboLevel = comboLevel;
    this.isBigMatch = isBigMatch;
    this.isMaxCombo = isMaxCombo;
  }

  public int comboLevel { get; private set; }
  public bool isBigMatch { get; private set; }
  public bool isMaxCombo { get; private set; }
}

public class BoardSpace : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
  [SerializeField] private GameObject _baseSprite;
  [SerializeField] private GameObject[] _sides;
  [SerializeField] private GameObject[] _corners;
  /// <summary>
  /// Every renderer in this array receives the same material and tint in Highlight.
  /// </summary>
  [SerializeField] private SpriteRenderer[] _tileSprites;
  [SerializeField] private Animation _anim;
  [SerializeField] private Transform _animMarker;
  [SerializeField] private GameObject _darkenOverlay;
  [SerializeField] private Sprite _spriteCornerRetracted;
  [SerializeField] private Sprite _spriteCornerHalfFilled;
  [SerializeField] private Sprite _spriteCornerFilled;
  [SerializeField] private Sprite _spriteCornerFilledWithCutout;
  [Space]
  [SerializeField]
  private Color _tintDefault;
  [SerializeField] private Color _tintSelect;
  /// <summary>
  /// Indexed by ComboStatus.comboLevel, so it needs an entry for every combo level that can come
  /// with a big match.
  /// </summary>
  [SerializeField] private Color[] _tintSelectBigMatch;
  [SerializeField] private Color _tintSelectMaxCombo;
  [SerializeField] private Material _tileDefaultMaterial;
  [SerializeField] private Material _tileMaxComboMaterial;

  private BoardPosition _pos;
  private BoardItem _item;
  /// <summary>
  /// Stays null until the first ConnectMechanic and is set back to null by Clear; most queries
  /// treat null as having no mechanics.
  /// </summary>
  private List<BoardMechanic> _mechanics;
  private bool _isBeingHoarded = false;
  /// <summary>
  /// True only while darkened with lockSpace requested; see ToggleDarken.
  /// </summary>
  private bool _isLocked = false;

  private BoardSpace _right;
  private BoardSpace _up;
  private BoardSpace _left;
  private BoardSpace _down;
  private BoardSpace _rightUp;
  private BoardSpace _upLeft;
  private BoardSpace _leftDown;
  private BoardSpace _downRight;

  public event EventHandler<BoardSpace, System.EventArgs> onSpacePress;

  public event EventHandler<BoardSpace, System.EventArgs> onSpaceRelease;

  public event EventHandler<BoardSpace, System.EventArgs> onSpaceTap;

  public BoardPosition pos {
    get { return _pos; }
  }

  public BoardItem item {
    get { return _item; }
  }

  public bool isBeingHoarded {
    get { return _isBeingHoarded; }
  }

  public bool isLocked {
    get { return _isLocked; }
  }

  public BoardSpace right {
    get { return _right; }
  }

  public BoardSpace up {
    get { return _up; }
  }

  public BoardSpace left {
    get { return _left; }
  }

  public BoardSpace down {
    get { return _down; }
  }

  public BoardSpace rightUp {
    get { return _rightUp; }
  }

  public BoardSpace upLeft {
    get { return _upLeft; }
  }

  public BoardSpace leftDown {
    get { return _leftDown; }
  }

  public BoardSpace downRight {
    get { return _downRight; }
  }

  /// <summary>
  /// The object name encodes column then row, e.g. column 3, row 5 gives BoardSpace_3_5.
  /// </summary>
  public void Initialize(BoardPosition pos) {
    _pos = pos;
    name = "BoardSpace_" + pos.col + "_" + pos.row;
  }

  /// <summary>
  /// One call makes the link in both directions. Setting Left, Up, DiagRightUp or DiagUpLeft also
  /// sets the reverse link on the neighbour. The neighbour's Right, Down, DiagLeftDown or
  /// DiagDownRight branch only stores the value, so the call does not recurse further. For those
  /// four directions space must be non-null.
  /// </summary>
  public void SetAdjacentSpace(Direction dir, BoardSpace space) {
    if (dir == Direction.Left) {
      _left = space;
      _left.SetAdjacentSpace(Direction.Right, this);
    } else if (dir == Direction.Up) {
      _up = space;
      _up.SetAdjacentSpace(Direction.Down, this);
    } else if (dir == Direction.Right) {
      _right = space;
    } else if (dir == Direction.Down) {
      _down = space;
    } else if (dir == Direction.DiagRightUp) {
      _rightUp = space;
      _rightUp.SetAdjacentSpace(Direction.DiagLeftDown, this);
    } else if (dir == Direction.DiagUpLeft) {
      _upLeft = space;
      _upLeft.SetAdjacentSpace(Direction.DiagDownRight, this);
    } else if (dir == Direction.DiagLeftDown) {
      _leftDown = space;
    } else if (dir == Direction.DiagDownRight) {
      _downRight = space;
    }
  }

  /// <summary>
  /// Placement needs an empty cell with no selection-blocking mechanic.
  /// </summary>
  public bool CanPlaceItemHere() {
    return _item == null && !IsBlocked();
  }

  public bool CanSelectItemHere() {
    return _item != null && !IsBlocked();
  }

  /// <summary>
  /// Hides and detaches the item, then hides every mechanic and drops the whole list, so
  /// HasMechanic reports false for every type afterwards.
  /// </summary>
  public void Clear() {
    if (_item != null) {
      _item.Show(false);
      _item.RemoveFromSpace();
    }

    if (_mechanics != null) {
      for (int i = 0; i < _mechanics.Count; i++) {
        _mechanics[i].Show(false);
      }

      _mechanics = null;
    }
  }

  /// <summary>
  /// Starts Clearable's BreakFully coroutine when fullClear is set, otherwise Break, each wrapped
  /// in a Task; nothing happens without a Clearable mechanic.
  /// </summary>
  public void ClearUnderneath(bool fullClear = false) {
    if (HasMechanic(MechanicType.Clearable)) {
      if (fullClear) {
        new Task(GetMechanic<Clearable>(MechanicType.Clearable).BreakFully(), true);
      } else {
        new Task(GetMechanic<Clearable>(MechanicType.Clearable).Break(), true);
      }
    }
  }

  public void ConnectItem(BoardItem item) {
    _item = item;
  }

  public void ConnectMechanic(BoardMechanic mechanic) {
    if (_mechanics == null) {
      _mechanics = new List<BoardMechanic>();
    }
    _mechanics.Add(mechanic);

    // A Spacer hides the whole cell and its base sprite; ToggleDarken activates such cells again
    // while they are darkened.
    if (mechanic.type == MechanicType.Spacer) {
      gameObject.SetActive(false);
      _baseSprite.SetActive(false);
    }

  }

  public void ConnectToHoarder(bool yes) {
    _isBeingHoarded = yes;
  }

  public void DisconnectItem() {
    _item = null;
  }

  public void DisconnectMechanic(BoardMechanic mechanic) {
    _mechanics.Remove(mechanic);
  }

  /// <summary>
  /// Returns the stored neighbour, which is null when no link was set for that direction; unhandled
  /// values log a warning and also return null.
  /// </summary>
  public BoardSpace GetAdjacent(Direction dir) {
    switch (dir) {
      case Direction.Right: return _right;
      case Direction.Up: return _up;
      case Direction.Left: return _left;
      case Direction.Down: return _down;
      case Direction.DiagRightUp: return _rightUp;
      case Direction.DiagUpLeft: return _upLeft;
      case Direction.DiagLeftDown: return _leftDown;
      case Direction.DiagDownRight: return _downRight;
      default:
        Debug.LogWarning("BoardSpace.GetAdjacent could not handle Direction: " + dir);
        return null;
    }
  }

  /// <summary>
  /// Finds the first mechanic of the given type and fetches component T from it. First throws when
  /// none matches, so callers check HasMechanic first, as ClearUnderneath does.
  /// </summary>
  public T GetMechanic<T>(MechanicType mechanic) {
    return _mechanics.First(m => m.type == mechanic).GetComponent<T>();
  }

  /// <summary>
  /// Picks the mechanic that best describes the cell, in fixed order: Breakable, then Blocker, then
  /// the first selection-blocking mechanic in list order, then Clearable, and Error when none
  /// applies. E.g. a cell holding Clearable and Blocker reports Blocker.
  /// </summary>
  public MechanicType GetPriorityMechanic() {
    if (HasMechanic(MechanicType.Breakable)) {
      return MechanicType.Breakable;
    } else if (HasMechanic(MechanicType.Blocker)) {
      return MechanicType.Blocker;
    }

    for (int i = 0; i < _mechanics.Count; i++) {
      if (_mechanics[i].type.IsSelectionBlocking()) {
        return _mechanics[i].type;
      }
    }

    if (HasMechanic(MechanicType.Clearable)) {
      return MechanicType.Clearable;
    }

    return MechanicType.Error;
  }

  /// <summary>
  /// Same condition as HasMovableItem: an item is present and no mechanic blocks selection.
  /// </summary>
  public bool HasDroppableItem() {
    return HasItem() && !IsBlocked();
  }

  public bool HasItem() {
    return item != null;
  }

  public bool HasItem(int value) {
    return (_item != null) && (_item.value == value);
  }

  /// <summary>
  /// True as soon as any attached mechanic type reports RequiresGems; false with no mechanics.
  /// </summary>
  public bool HasItemRequirement() {
    if (_mechanics != null) {
      for (int i = 0; i < _mechanics.Count; i++) {
        if (_mechanics[i].type.RequiresGems()) {
          return true;
        }
      }
    }
    return false;
  }

  public bool HasMechanic(MechanicType mechanic) {
    return _mechanics != null && _mechanics.Any(m => m.type == mechanic);
  }

  public bool HasMovableItem() {
    return HasItem() && !IsBlocked();
  }

  /// <summary>
  /// Adds a cap on the item value: it must be at or below the configured upgradeMaxValue,
  /// inclusive.
  /// </summary>
  public bool HasUpgradeableItem() {
    return HasItem() && !IsBlocked() && _item.value <= GameplayConfig.instance.powerupSettings.upgradeMaxValue;
  }

  /// <summary>
  /// With yes set, max combo wins over big match, which wins over a plain selection; only max combo
  /// swaps in the special material. Turning off restores the default material and tint.
  /// </summary>
  public void Highlight(bool yes, ComboStatus comboStatus) {
    if (yes) {
      if (comboStatus.isMaxCombo) {
        SetTileMaterial(_tileMaxComboMaterial);
        SetTileTint(_tintSelectMaxCombo);
      } else if (comboStatus.isBigMatch) {
        SetTileMaterial(_tileDefaultMaterial);
        SetTileTint(_tintSelectBigMatch[comboStatus.comboLevel]);
      } else {
        SetTileMaterial(_tileDefaultMaterial);
        SetTileTint(_tintSelect);
      }
    } else {
      SetTileMaterial(_tileDefaultMaterial);
      SetTileTint(_tintDefault);
    }
  }

  // Check if any of my _mechanics are blocking
  public bool IsBlocked() {
    if (_mechanics == null) {
      return false;
    }

    for (int i = 0; i < _mechanics.Count; i++) {
      if (_mechanics[i].type.IsSelectionBlocking()) {
        return true;
      }
    }
    return false;
  }

  // Same as IsBlocked, but ignores Breakables.
  public bool IsBlockedInitially() {
    if (_mechanics == null) {
      return false;
    }

    for (int i = 0; i < _mechanics.Count; i++) {
      if (_mechanics[i].type != MechanicType.Breakable) {
        if (_mechanics[i].type.IsSelectionBlocking()) {
          return true;
        }
      }
    }
    return false;
  }

  // Check if anything on this space can be destroyed
  // Returns false if there is an indestructible _mechanic
  public bool IsDestroyable() {
    if (_mechanics == null) {
      return true;
    }

    // Breakable or Blocker makes the cell destroyable even when an indestructible mechanic is also
    // present, because this check runs before the loop.
    if (HasMechanic(MechanicType.Breakable) || HasMechanic(MechanicType.Blocker)) {
      return true;
    }

    for (int i = 0; i < _mechanics.Count; i++) {
      if (!_mechanics[i].type.CanBeDestroyed()) {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Unity calls this when a mouse press and release both land on this object's collider; it raises
  /// the tap event with null event args.
  /// </summary>
  public void OnMouseUpAsButton() {
    if (onSpaceTap != null) {
      onSpaceTap(this, null);
    }
  }

  /// <summary>
  /// Press and release come through the EventSystem interfaces and are forwarded without the
  /// pointer data.
  /// </summary>
  public void OnPointerDown(PointerEventData eventData) {
    if (onSpacePress != null) {
      onSpacePress(this, null);
    }
  }

  public void OnPointerUp(PointerEventData eventData) {
    if (onSpaceRelease != null) {
      onSpaceRelease(this, null);
    }
  }

  void SetTileMaterial(Material mat) {
    for (int i = 0; i < _tileSprites.Length; i++) {
      _tileSprites[i].material = mat;
    }
  }

  void SetTileTint(Color tint) {
    for (int i = 0; i < _tileSprites.Length; i++) {
      _tileSprites[i].color = tint;
    }
  }

  public bool ShouldOutlineItem() {
    if (_mechanics == null) {
      return false;
    }

    for (int i = 0; i < _mechanics.Count; i++) {
      if (_mechanics[i].showItemAsOutline) {
        return true;
      }
    }
    return false;
  }

  private Coroutine shakeRoutine;

  /// <summary>
  /// Ignores calls while a shake is already running, since the routine clears shakeRoutine only
  /// when it ends.
  /// </summary>
  public void ShowObjectiveShakeFeedback() {
    if (shakeRoutine == null) {
      shakeRoutine = StartCoroutine(ObjectiveShakeFeedbackRoutine());
    }
  }

  /// <summary>
  /// Plays the shake clip and, each frame, copies the animated marker's offset, scale and Z
  /// rotation onto the item and every mechanic. The previous frame's values are undone first so the
  /// transforms do not pile up. With the marker at x 0.1 then 0.2, the item moves +0.1, then -0.1
  /// and +0.2, ending 0.2 from its rest position rather than 0.3.
  /// </summary>
  private IEnumerator ObjectiveShakeFeedbackRoutine() {
    _anim.enabled = true;
    _anim.Play("Space_Objective_Shake");
    Vector3 prevOffset = Vector3.zero;
    Vector3 prevScaleRatio = Vector3.one;
    float prevRotation = 0;
    while (_anim.isPlaying) {
      // Item
      if (_item != null) {
        _item.transform.localPosition -= prevOffset;
        _item.transform.localScale = new Vector3(_item.transform.localScale.x / prevScaleRatio.x, _item.transform.localScale.y / prevScaleRatio.y, _item.transform.localScale.z / prevScaleRatio.z);
        _item.transform.Rotate(0, 0, -prevRotation);

        _item.transform.localPosition += _animMarker.localPosition;
        _item.transform.localScale = new Vector3(_item.transform.localScale.x * _animMarker.localScale.x, _item.transform.localScale.y * _animMarker.localScale.y, _item.transform.localScale.z * _animMarker.localScale.z);
        _item.transform.Rotate(0, 0, _animMarker.localEulerAngles.z);
      }

      // Mechanics
      for (int i = 0; _mechanics != null && i < _mechanics.Count; i++) {
        BoardMechanic mech = _mechanics[i];

        mech.transform.localPosition -= prevOffset;
        mech.transform.localScale = new Vector3(mech.transform.localScale.x / prevScaleRatio.x, mech.transform.localScale.y / prevScaleRatio.y, mech.transform.localScale.z / prevScaleRatio.z);
        mech.transform.Rotate(0, 0, -prevRotation);

        mech.transform.localPosition += _animMarker.localPosition;
        mech.transform.localScale = new Vector3(mech.transform.localScale.x * _animMarker.localScale.x, mech.transform.localScale.y * _animMarker.localScale.y, mech.transform.localScale.z * _animMarker.localScale.z);
        mech.transform.Rotate(0, 0, _animMarker.localEulerAngles.z);
      }

      // Stored so the next frame can undo exactly what was applied this frame.
      prevOffset = _animMarker.localPosition;
      prevScaleRatio = _animMarker.localScale;
      prevRotation = _animMarker.localEulerAngles.z;
      yield return null;
    }
    // Disabling the Animation component and clearing the handle lets ShowObjectiveShakeFeedback
    // start a new shake.
    _anim.enabled = false;
    shakeRoutine = null;
  }

  /// <summary>
  /// The overlay follows on. The lock is set only when both on and lockSpace are true, so turning
  /// the darkness off always unlocks. Spacer cells, hidden by ConnectMechanic, become visible only
  /// while darkened.
  /// </summary>
  public void ToggleDarken(bool on, bool lockSpace = false) {
    if (gameObject != null) {
      _darkenOverlay.SetActive(on);
      _isLocked = on && lockSpace;

      if (HasMechanic(MechanicType.Spacer)) {
        gameObject.SetActive(on);
      }
    }
  }

  /// <summary>
  /// Stores the new connection set, with null meaning no connections. It tweens each side connector
  /// only when that side changed since the last call, and re-tweens all four corners on every call.
  /// The side loop walks Right through Down, relying on those directions having consecutive values
  /// 1 to 4, as GetSideConnector's index arithmetic does. At the end the current set is copied into
  /// _prevConnectStatus so the next call can detect changes.
  /// </summary>
  public void UpdateConnections(ConnectionStatus connections = null) {
    if (connections == null) {
      _connectStatus.Clear();
    } else {
      _connectStatus.Clone(connections);
    }

    bool right = ConnectsTo(Direction.Right);
    bool up = ConnectsTo(Direction.Up);
    bool left = ConnectsTo(Direction.Left);
    bool down = ConnectsTo(Direction.Down);

    // Sides
    for (Direction dir = Direction.Right; dir <= Direction.Down; dir++) {
      ConnectionChange change = GetConnectionChange(dir);
      // Expand
      if (change == ConnectionChange.NewConnection) {
        StartCoroutine(TweenSprite(GetSideConnector(dir), _scaleSideExpanded));
      }
      // Retract
      else if (change == ConnectionChange.LostConnection) {
        StartCoroutine(TweenSprite(GetSideConnector(dir), _scaleSideRetracted));
      }
    }

    // Corners
    UpdateCornerConnection(Direction.DiagRightUp, right, up, false, false);
    UpdateCornerConnection(Direction.DiagUpLeft, left, up, true, false);
    UpdateCornerConnection(Direction.DiagLeftDown, left, down, true, true);
    UpdateCornerConnection(Direction.DiagDownRight, right, down, false, true);

    _prevConnectStatus.Clone(_connectStatus);
  }

  /// <summary>
  /// The corner's scale expands per axis when the side on that axis connects. Both sides plus the
  /// diagonal give the filled sprite, both sides without it give the cutout, and one side gives
  /// filled. No side gives the retracted sprite. Filled sprites swap in at the end of the tween
  /// (threshold 1), while the retracted one swaps almost at once (threshold 0.1).
  /// </summary>
  private void UpdateCornerConnection(Direction dirDiag, bool connectX, bool connectY, bool flipX, bool flipY) {
    GameObject corner = GetCornerConnector(dirDiag);
    Vector2 scale = new Vector2(connectX ? _scaleCornerExpanded : _scaleCornerRetracted, connectY ? _scaleCornerExpanded : _scaleCornerRetracted);

    Queue<SpriteSwap> spriteSwaps = new Queue<SpriteSwap>();
    if (connectX && connectY) {
      if (ConnectsTo(dirDiag)) {
        spriteSwaps.Enqueue(new SpriteSwap(_spriteCornerFilled, 1));
      } else {
        spriteSwaps.Enqueue(new SpriteSwap(_spriteCornerFilledWithCutout, 1));
      }
    } else if (connectX || connectY) {
      spriteSwaps.Enqueue(new SpriteSwap(_spriteCornerFilled, 1));
    } else {
      spriteSwaps.Enqueue(new SpriteSwap(_spriteCornerRetracted, 0.1f));
    }
    StartCoroutine(TweenSprite(corner, scale, spriteSwaps));
  }

  /// <summary>
  /// Lerps local scale from its current value toward targetScale over _connectDuration seconds, one
  /// step per frame, and snaps to the target at the end. After each frame's time step, the head of
  /// spriteSwaps is applied once progress divided by duration reaches its threshold, at most one
  /// swap per frame. With duration 0.1 and 0.03 s frames, progress runs 0.03, 0.06, 0.09, 0.12. A
  /// threshold-1 swap fires at 0.12 in the last pass, a 0.1 threshold at 0.03.
  /// </summary>
  IEnumerator TweenSprite(GameObject go, Vector2 targetScale, Queue<SpriteSwap> spriteSwaps = null) {
    SpriteRenderer spriteR = go.GetComponentInChildren<SpriteRenderer>();
    Vector2 startingScale = go.transform.localScale;
    float progress = 0;
    while (progress <= _connectDuration) {
      go.transform.localScale = Vector2.Lerp(startingScale, targetScale, progress / _connectDuration);

      yield return null;
      progress += Time.deltaTime;

      if (spriteSwaps != null && spriteSwaps.Count > 0) {
        SpriteSwap swap = spriteSwaps.Peek();
        if (progress / _connectDuration >= swap.threshold) {
          spriteR.sprite = swap.sprite;
          spriteSwaps.Dequeue();
        }
      }
    }
    go.transform.localScale = targetScale;
  }

  private bool ConnectsTo(Direction dir) {
    return _connectStatus.Get(dir);
  }

  private bool DidConnectTo(Direction dir) {
    return _prevConnectStatus.Get(dir);
  }

  private GameObject GetSideConnector(Direction dir) {
    // Sides are Direction values 1 to 4, mapped to array slots 0 to 3.
    return _sides[(int)dir - 1];
  }

  private GameObject GetCornerConnector(Direction dir) {
    // Diagonals are Direction values 5 to 8, mapped to slots 0 to 3 of _corners.
    return _corners[(int)dir - 5];
  }

  /// <summary>
  /// Compares the stored previous state with the current one; a side that stays connected, or stays
  /// unconnected, yields Unchanged.
  /// </summary>
  private ConnectionChange GetConnectionChange(Direction dir) {
    bool didConnect = DidConnectTo(dir);
    bool connects = ConnectsTo(dir);

    if (!didConnect && connects) {
      return ConnectionChange.NewConnection;
    } else if (didConnect && !connects) {
      return ConnectionChange.LostConnection;
    }
    return ConnectionChange.Unchanged;
  }

  /// <summary>
  /// A sprite to apply once the tween's progress fraction reaches threshold.
  /// </summary>
  struct SpriteSwap {
    public SpriteSwap(Sprite sprite, float threshold) {
      this.sprite = sprite;
      this.threshold = threshold;
    }

    public Sprite sprite { get; private set; }
    public float threshold { get; private set; }
  }

  private enum ConnectionChange {
    Unchanged,
    NewConnection,
    LostConnection
  }

  /// <summary>
  /// Eight connection flags, one per direction, stored at the direction value minus one. Clone
  /// copies values, so the two instances never share an array.
  /// </summary>
  public class ConnectionStatus {
    private bool[] _connections = new bool[8];

    public void Clear() {
      for (int i = 0; i < 8; i++) {
        _connections[i] = false;
      }
    }

    public void Clone(ConnectionStatus other) {
      for (int i = 0; i < 8; i++) {
        _connections[i] = other._connections[i];
      }
    }

    public bool Get(Direction dir) {
      return _connections[(int)dir - 1];
    }

    /// <summary>
    /// Order matters: a diagonal keeps a true value only if one of its two flanking sides is
    /// already set, so sides must be set before diagonals. E.g. with Right true, Set(DiagRightUp,
    /// true) stays true; with Right and Up both false it is stored as false. Setting false, or
    /// setting a side, applies no check and leaves earlier diagonals as they were.
    /// </summary>
    public void Set(Direction dir, bool isConnected) {
      _connections[(int)dir - 1] = isConnected;

      // In the diagonal range, the connection only holds
      // if one of its neighbouring sides connects as well.
      if (isConnected && (int)dir >= 5) {
        switch (dir) {
          case Direction.DiagRightUp:
          _connections[(int)dir - 1] &= _connections[0] || _connections[1];
          break;
          case Direction.DiagUpLeft:
          _connections[(int)dir - 1] &= _connections[1] || _connections[2];
          break;
          case Direction.DiagLeftDown:
          _connections[(int)dir - 1] &= _connections[2] || _connections[3];
          break;
          case Direction.DiagDownRight:
          _connections[(int)dir - 1] &= _connections[3] || _connections[0];
          break;
        }
      }
    }
  }

  #region Tile Grouping
  [Header("Tile Grouping")]
  [SerializeField]
  private float _connectDuration = 0.1f;

  [SerializeField]
  private Vector2 _scaleSideRetracted = new Vector2(0.28f, 1.2f);
  [SerializeField]
  private Vector2 _scaleSideExpanded = new Vector2(0.4f, 1.2f);
  [SerializeField]
  private float _scaleCornerRetracted = 0.875f;
  [SerializeField]
  private float _scaleCornerExpanded = 1.25f;

  /// <summary>
  /// Holds the set from the previous UpdateConnections call, used to detect side changes.
  /// </summary>
  private ConnectionStatus _prevConnectStatus = new ConnectionStatus();
  private ConnectionStatus _connectStatus = new ConnectionStatus();
  #endregion
}
