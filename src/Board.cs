/*
 * Builds a grid of BoardSpace objects from a Level and answers gameplay queries about the items,
 * mechanics and regions placed on it. InitializeSettings and SetEventHandlers must both run before
 * Build, because Build reads the sizes and drop bounds, and it subscribes the stored handlers to
 * each space, pooled item and mechanic as they are created. Build then fits the board to the
 * camera, creates and links the spaces, fills the item pool, places preset items and mechanics,
 * and records regions. It also draws the outline and finds the rectangle of non-spacer spaces.
 * After that, callers flood-fill match groups, find landing spaces for falling items, draw new
 * item values from weighted decks, and switch the combo outline and darkening visuals.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Game board. Maintains the <see cref="BoardSpace"/>s and all <see cref="BoardItem"/>s that occupy them.
/// Also provides an API for analyzing the board as needed for comboing items together and dropping new ones in.
/// </summary>
public class Board : MonoBehaviour {

    /// <summary>
    /// These prefabs are instantiated at different times: the space prefab once per cell, the edge
    /// and corner prefabs by OutlineBoard, the item prefab by PopulateItemPool, and the blackout
    /// prefab four times per DarkenAroundBoard(true) call.
    /// </summary>
    [Header("Prefab References")]
    [SerializeField] private GameObject _spacePrefab;
    [SerializeField] private GameObject _boardBorderEdge;
    [SerializeField] private GameObject _boardBorderCornerOuter;
    [SerializeField] private GameObject _boardBorderCornerInner;
    [SerializeField] private GameObject _boardBorderCornerInnerFlipped;
        
    [SerializeField] private GameObject _itemPrefab;
    [SerializeField] private GameObject _blackoutPrefab;

    /// <summary>
    /// Each container parents one kind of spawned object. DarkenAroundBoard(false) destroys every
    /// child of _blackoutContainer.
    /// </summary>
    [Header("Prefab Containers")]
    [SerializeField] Transform _spaceContainer;
    [SerializeField] Transform _borderContainer;
    [SerializeField] Transform _itemContainer;
    [SerializeField] Transform _mechanicContainer;
    [SerializeField] Transform _blackoutContainer;


    /// <summary>
    /// FitToPlayArea subtracts these world-unit margins from the camera view: _offsetYTop and
    /// _offsetYBottom from its height, and _sideMargins from each side.
    /// </summary>
    [Header("Configure Board Area")]
    [SerializeField] private float _offsetYBottom = 1f;
    [SerializeField] private float _offsetYTop = 3f;
    [SerializeField] private float _sideMargins = 0.25f;

    /// <summary>
    /// _spaceSize feeds _spaceOffset and the width of the top and bottom blackout bars. Cell
    /// spacing in GetPositionAt stays one local unit per column or row whatever this value is.
    /// </summary>
    [SerializeField] private float _spaceSize = 1f;
    /// <summary>
    /// Reserved on every side of the play area in FitToPlayArea, so the outline drawn around the
    /// spaces has room inside the margins.
    /// </summary>
    [SerializeField] private float _borderSize = 0.25f;
    /// <summary>
    /// Restored on every outline renderer by DectivateComboMode; ActivateComboMode uses white
    /// instead.
    /// </summary>
    [SerializeField] private Color _borderColorDefault = new Color(0.88f, 0.88f, 0.88f);

    [Header("Misc")]
    [SortingLayer, SerializeField] private SortingLayerSetting _itemsLayer;
    [SerializeField] private Material _boardOutlineDefaultMaterial;
    [SerializeField] private Material _boardOutlineComboMaterial;
    /// <summary>
    /// Grows by 0.25 per second in UpdateComboVisuals and is not reset here, so the overlay resumes
    /// from its last offset each time combo mode returns.
    /// </summary>
    private float _outlineOffsetPhase;

    // Prefab References.
    public Transform mechanicContainer { get { return _mechanicContainer; } }
    public SortingLayerSetting itemsLayer { get { return _itemsLayer; } }

    // Private variables
    private int _columns;
    /// <summary>
    /// _columns and _rows are copied from the Level in InitializeSettings and bound nearly every
    /// loop over _spaces.
    /// </summary>
    private int _rows;
    /// <summary>
    /// Half of _spaceSize, added in GetPositionAt so positions land on cell centres.
    /// </summary>
    private float _spaceOffset;
    /// <summary>
    /// Bounds for random drops in the same 1-based numbering as item values. GenerateNewItemValue
    /// shifts them down by one for the deck. Only ItemUpgraded changes _maxItemDrop after setup,
    /// and it only raises it.
    /// </summary>
    private int _minItemDrop;
    private int _maxItemDrop;

    /// <summary>
    /// Corners of the smallest rectangle holding every non-spacer space. AnalyzeVisibleBoundaries
    /// sets them at the end of Build; DarkenAroundBoard, DarkenSpaces and the visible counts read
    /// them.
    /// </summary>
    private BoardPosition _visibleTopLeft;
    private BoardPosition _visibleBotRight;

    /// <summary>
    /// Outer list is columns and inner lists are rows, so lookups are always _spaces[col][row].
    /// </summary>
    private List<List<BoardSpace>> _spaces;
    /// <summary>
    /// A key exists only for mechanic types that were placed, which is why the lookups below return
    /// null, zero or false for absent types.
    /// </summary>
    private Dictionary<MechanicType, List<BoardMechanic>> _mechanics;

    /// <summary>
    /// Filled by InitializeRegions: one list per RegionType, and one entry per unique region index.
    /// </summary>
    private Dictionary<RegionType, List<LevelRegion>> _regionsByType;
    private Dictionary<int, LevelRegion> _regionsByIndex;

    public int columns { get { return _columns; } }
    public int rows { get { return _rows; } }
    /// <summary>
    /// Inclusive counts: a left column of 1 and a right column of 5 give _visibleColumns = 5.
    /// </summary>
    private int _visibleColumns { get { return _visibleBotRight.col - _visibleTopLeft.col + 1; } }
    private int _visibleRows { get { return _visibleBotRight.row - _visibleTopLeft.row + 1; } }




    private ItemPool<BoardItem> _itemPool;          // Collection of reusable items. Items are recycled when they are removed from the board.
    private ItemDropDeck _itemDropDeck;             // Weighted deck of possible items to drop in the row after an upgrade.
    private WeightedDeckNoReplacement<ItemDrop> _initialDropDeck;        // Weighted deck of predetermined item drops.

    /// <summary>
    /// Every SpriteRenderer created by OutlineBoard; the combo mode methods recolour exactly these.
    /// </summary>
    private List<SpriteRenderer> _boardOutlines;

    // Delegates
    private EventHandler<BoardSpace, EventArgs> _spaceTapHandler;
    /// <summary>
    /// Stored by SetEventHandlers but only attached while Build creates objects. Replacing them
    /// after Build does not reach spaces, items or mechanics that already exist.
    /// </summary>
    private EventHandler<BoardSpace, EventArgs> _spacePressedHandler;
    private EventHandler<BoardSpace, EventArgs> _spaceReleasedHandler;
    private EventHandler<BoardItem, ItemUpgradeArgs> _itemUpgradeHandler;
    private EventHandler<BoardMechanic, EventArgs> _mechanicProgressedHandler;
    private EventHandler<BoardMechanic, EventArgs> _mechanicCompleteHandler;

    /// <summary>
    /// Safely initialize all level settings.
    /// </summary>
    /// <param name="level">Level generation settings for the generating the current board.</param>
    public void InitializeSettings( Level level ) {
        // Copies the level's grid size and drop bounds. FitToPlayArea divides by _columns and
        // _rows, so these must be set before Build.
        _columns = level.columns;
        _rows = level.rows;
        // With _spaceSize 1, _spaceOffset is 0.5.
        _spaceOffset = _spaceSize * 0.5f;
        _minItemDrop = level.minDrop;
        _maxItemDrop = level.maxDrop;

        // Build the initial drop deck.
        _initialDropDeck = new WeightedDeckNoReplacement<ItemDrop>();
        // Index i of level.initialDrops becomes a deck entry with value i and weight
        // initialDrops[i]. DropInitialItemInto adds 1, so with weights [0, 3, 1], value 2 has
        // weight 3 and value 3 has weight 1.
        for ( int i = 0; i < level.initialDrops.Count; i++ ) {
            _initialDropDeck.AddItem( new ItemDrop { value = i, weight = level.initialDrops[i] } );
        }
    }

    /// <summary>
    /// Call this before Build. The handlers are added to each space's tap, press and release
    /// events, each pooled item's onUpgrade, and each mechanic's onProgress and onComplete during
    /// Build.
    /// </summary>
    public void SetEventHandlers( EventHandler<BoardSpace, EventArgs> spaceTapHandler, EventHandler<BoardSpace, EventArgs> spacePressedHandler, EventHandler<BoardSpace, EventArgs> spaceReleasedHandler, EventHandler<BoardItem, ItemUpgradeArgs> itemUpgradeHandler, EventHandler<BoardMechanic, EventArgs> mechanicProgressedHandler, EventHandler<BoardMechanic, EventArgs> mechanicCompleteHandler) {
        _spaceTapHandler = spaceTapHandler;
        _spacePressedHandler = spacePressedHandler;
        _spaceReleasedHandler = spaceReleasedHandler;
        _itemUpgradeHandler = itemUpgradeHandler;
        _mechanicProgressedHandler = mechanicProgressedHandler;
        _mechanicCompleteHandler = mechanicCompleteHandler;
    }

    /// <summary>
    /// Generate the BoardSpaces that makeup the Board.
    /// </summary>
    /// <param name="level">Level generation settings for the generating the current board.</param>
    public void Build( Level level ) {
        // Scales and positions this transform from the camera bounds. Spaces are then placed in
        // local coordinates beneath it.
        FitToPlayArea();

        // Initializations Step 1: Create board spaces.
        InstantiateBoardSpaces( level );

        // Initializations Step 2: Builds drop decks.
        GenerateDropDeck();

        // Initialization Step 3: Pre-populate board.
        PopulateItemPool( level );
        // Must follow PopulateItemPool, because AddItemAt draws from the pool, and
        // InstantiateBoardSpaces, because it looks spaces up by position.
        PlacePresetItems( level );

        // Initialize Step 4: Board Mechanics
        PlaceMechanics( level );

        // Initialize Step 5: Board Regions
        InitializeRegions( level );

        // OutlineBoard and AnalyzeVisibleBoundaries both test for the Spacer mechanic, so they
        // need PlaceMechanics to have run first.
        OutlineBoard();

        AnalyzeVisibleBoundaries();
    }

    /// <summary>
    /// Anchors the board's top-left corner inside the margins and borders, then scales it uniformly
    /// so one local unit equals one cell.
    /// </summary>
    private void FitToPlayArea() {
        Bounds cameraView = Camera.main.OrthographicBounds();

        transform.localPosition = new Vector3(
            cameraView.min.x + _sideMargins + _borderSize,
            cameraView.max.y - _offsetYTop - _borderSize,
            0f
            );

        Vector2 playArea = new Vector2(
            cameraView.size.x - _sideMargins * 2f - _borderSize * 2f,
            cameraView.size.y - _borderSize * 2f - _offsetYTop - _offsetYBottom
            );

        // Example: a view 6 wide and 10 tall, with margins 0.25, borders 0.25, top offset 3 and
        // bottom offset 1, gives a play area of 5 by 5.5. A 5x5 board then gets a horizontal fit
        // of 1 and a vertical fit of 1.1.
        float spaceHorizFit = playArea.x / _columns;
        float spaceVertFit = playArea.y / _rows;

        // The smaller fit wins so the whole grid fits both ways; the leftover space on the other
        // axis is split evenly.
        if ( spaceHorizFit < spaceVertFit ) {
            transform.localScale = new Vector3( spaceHorizFit, spaceHorizFit, 1f );

            // boardHeight is the leftover height, not the board's own height. In the example it is
            // 5.5 - 5 * 1 = 0.5, so the board moves down 0.25 to sit centred vertically.
            float boardHeight = playArea.y - _rows * spaceHorizFit;
            transform.Translate( 0f, -boardHeight * 0.5f, 0f );
        } else {
            transform.localScale = new Vector3( spaceVertFit, spaceVertFit, 1f );

            // Same idea sideways: the unused width is halved and the board shifts right by that
            // amount.
            float boardWidth = playArea.x - _columns * spaceVertFit;
            transform.Translate( boardWidth * 0.5f, 0f, 0f );
        }
    }

    private void InstantiateBoardSpaces( Level level ) {
        // Each inner list built below holds one column, despite its variable name.
        _spaces = new List<List<BoardSpace>>( _columns );

        for ( int col = 0; col < _columns; col++ ) {
            List<BoardSpace> spaceRow = new List<BoardSpace>( _rows );
            for ( int row = 0; row < _rows; row++ ) {
                GameObject instance = Instantiate( _spacePrefab );
                instance.transform.SetParent( _spaceContainer, false );
                // Example: column 2, row 3 sits at local (2.5, -3.5), because rows grow downward.
                instance.transform.localPosition = GetPositionAt( col, row );

                BoardSpace space = instance.GetComponent<BoardSpace>();
                // Each space gets its own BoardPosition and the three input handlers stored by
                // SetEventHandlers.
                space.Initialize( new BoardPosition( col, row ) );
                space.onSpaceTap += _spaceTapHandler;
                space.onSpacePress += _spacePressedHandler;
                space.onSpaceRelease += _spaceReleasedHandler;

                spaceRow.Add( space );
            }
            _spaces.Add( spaceRow );
        }

        // Runs as a second pass so every neighbour already exists. Only the links toward the left,
        // up and the two upper diagonals are assigned here, and edge cells skip the neighbours
        // that would fall off the grid.
        for ( int col = 0; col < _columns; col++ ) {
            for ( int row = 0; row < _rows; row++ ) {
                BoardSpace space = GetSpaceAt( col, row );

                if ( col > 0 ) {
                    space.SetAdjacentSpace( Direction.Left, GetSpaceAt( col - 1, row ) );
                }

                if ( row > 0 ) {
                    space.SetAdjacentSpace( Direction.Up, GetSpaceAt( col, row - 1 ) );
                }

                if ( col > 0 && row > 0 ) {
                    space.SetAdjacentSpace( Direction.DiagUpLeft, GetSpaceAt( col - 1, row - 1 ) );
                }

                if ( col < _columns - 1 && row > 0 ) {
                    space.SetAdjacentSpace( Direction.DiagRightUp, GetSpaceAt( col + 1, row - 1 ) );
                }
            }
        }
    }

    private void GenerateDropDeck() {
        // The random drop deck comes from the shared GameplayConfig weight table, not from the
        // level.
        _itemDropDeck = new ItemDropDeck( GameplayConfig.instance.itemDropWeightTable );
    }

    private void PopulateItemPool( Level level ) {
        // Pool size is two items per cell; a 7x9 board makes 126 pooled items.
        int matchSize = 2;
        int items = level.columns * level.rows * (matchSize);
        _itemPool = new ItemPool<BoardItem>();

        // The pre-decrement makes the loop body run exactly the starting count of times.
        while ( --items >= 0 ) {
            GameObject instance = Instantiate( _itemPrefab );
            instance.transform.SetParent( _itemContainer, false );

            BoardItem boardItem = instance.GetComponent<BoardItem>();
            boardItem.onUpgrade += _itemUpgradeHandler;
            // Every pooled item reports upgrades both to the external handler and to ItemUpgraded,
            // which raises _maxItemDrop.
            boardItem.onUpgrade += ItemUpgraded;

            // Items stay inactive in the pool until AddItemAt activates them.
            instance.SetActive( false );
            _itemPool.Add( boardItem );
        }
    }

    private void PlacePresetItems( Level level ) {
        // Initializations Step 3.2
        for ( int i = 0; i < level.items.Count; i++ ) {
            LevelItemSetting itemSetting = level.items[i];
            // Each preset item is placed at its stored position with its stored value, through the
            // same path as dropped items.
            AddItemAt( itemSetting.pos, itemSetting.value );
        }
    }

    private void PlaceMechanics( Level level ) {
        _mechanics = new Dictionary<MechanicType, List<BoardMechanic>>();
        for ( int i = 0; i < level.spaceMechanics.Count; i++ ) {
            // Mechanics are created in level order and grouped by type in _mechanics.
            AddMechanic( level.spaceMechanics[i] );
        }
    }

    private void InitializeRegions( Level level ) {
        _regionsByIndex = new Dictionary<int, LevelRegion>();
        _regionsByType = new Dictionary<RegionType, List<LevelRegion>>();

        for ( int i = 0; i < level.regions.Count; i++ ) {
            LevelRegion region = level.regions[i].GetValue<LevelRegion>();
            // Dictionary.Add throws if two regions share an index.
            _regionsByIndex.Add( region.index, region );

            List<LevelRegion> typeList = null;
            // A type's list is created the first time a region of that type appears.
            if ( !_regionsByType.TryGetValue( region.type, out typeList ) ) {
                typeList = new List<LevelRegion>();
                _regionsByType.Add( region.type, typeList );
            }

            typeList.Add( region );
        }
    }

    private void OutlineBoard() {
        _boardOutlines = new List<SpriteRenderer>();

        for ( int col = 0; col < _columns; col++ ) {
            for ( int row = 0; row < _rows; row++ ) {
                BoardSpace space = GetSpaceAt( col, row );
                // Spacer cells get no outline; they are treated as holes in the board.
                if ( space.HasMechanic( MechanicType.Spacer ) ) {
                    continue;
                }

                // A side gets a border when it is on the grid edge or its neighbour is a spacer.
                // The col and row tests short-circuit, so the left and up neighbours are only read
                // when they exist.
                bool topLeftBorder = col == 0 || space.GetAdjacent( Direction.Left ).HasMechanic( MechanicType.Spacer );
                bool topRightBorder = row == 0 || space.GetAdjacent( Direction.Up ).HasMechanic( MechanicType.Spacer );
                bool botRightBorder = col == _columns - 1 || space.GetAdjacent( Direction.Right ).HasMechanic( MechanicType.Spacer );
                bool botLeftBorder = row == _rows - 1 || space.GetAdjacent( Direction.Down ).HasMechanic( MechanicType.Spacer );

                // Cached inner borders for computing compound styles.
                bool topLeftInner = topLeftBorder && col > 0 && row > 0 && !GetSpaceAt( col - 1, row - 1 ).HasMechanic( MechanicType.Spacer );
                // The inner flags pair a border side with a non-spacer diagonal above the cell:
                // up-left for the first two, up-right for the last two. The outer flags below use
                // the diagonals below in the same way. Together they decide how edge pieces are
                // shortened and where inner corner pieces go.
                bool topRightInner = topRightBorder && col > 0 && row > 0 && !GetSpaceAt( col - 1, row - 1 ).HasMechanic( MechanicType.Spacer );
                bool botRightInner = topRightBorder && col < _columns - 1 && row > 0 && !GetSpaceAt( col + 1, row - 1 ).HasMechanic( MechanicType.Spacer );
                bool botLeftInner = botRightBorder && col < _columns - 1 && row > 0 && !GetSpaceAt( col + 1, row - 1 ).HasMechanic( MechanicType.Spacer );

                bool topLeftOuter = topLeftBorder && col > 0 && row < _rows - 1 && !GetSpaceAt( col - 1, row + 1 ).HasMechanic( MechanicType.Spacer );
                bool topRightOuter = botLeftBorder && col > 0 && row < _rows - 1 && !GetSpaceAt( col - 1, row + 1 ).HasMechanic( MechanicType.Spacer );
                bool botRightOuter = botLeftBorder && col < _columns - 1 && row < _rows - 1 && !GetSpaceAt( col + 1, row + 1 ).HasMechanic( MechanicType.Spacer );
                bool botLeftOuter = botRightBorder && col < _columns - 1 && row < _rows - 1 && !GetSpaceAt( col + 1, row + 1 ).HasMechanic( MechanicType.Spacer );

                // Cached outer borders for computing compound styles.
                bool topLeftOuterEdge = !topRightInner && topLeftBorder && topRightBorder && (col == 0 || row == 0 || GetSpaceAt( col - 1, row - 1 ).HasMechanic( MechanicType.Spacer ));
                // An outer-edge flag needs the two borders that meet at a corner, with the
                // diagonal between them off the grid or a spacer; each flag adds one outer corner
                // piece. The top-left flag also requires topRightInner to be false.
                bool topRightOuterEdge = topRightBorder && botRightBorder && (col == _columns - 1 || row == 0 || GetSpaceAt( col + 1, row - 1 ).HasMechanic( MechanicType.Spacer ));
                bool botRightOuterEdge = botRightBorder && botLeftBorder && (col == _columns - 1 || row == _rows - 1 || GetSpaceAt( col + 1, row + 1 ).HasMechanic( MechanicType.Spacer ));
                bool botLeftOuterEdge = botLeftBorder && topLeftBorder && (col == 0 || row == _rows - 1 || GetSpaceAt( col - 1, row + 1 ).HasMechanic( MechanicType.Spacer ));

                // 0.7 shortens an edge that meets one corner piece. 0.15 is half of the 0.3
                // removed, used to shift the piece toward one end. 0.4 is the length when corner
                // pieces sit at both ends.
                float shortenedSize = 0.7f;
                float compoundOffset = 0.4f;
                float offsetDist = 0.15f;

                // Left-side edge, drawn in the prefab's unrotated orientation. The other three
                // sides reuse the same prefab turned 270, 180 and 90 degrees.
                if ( topLeftBorder ) {
                    GameObject borderInstance = Instantiate( _boardBorderEdge );
                    borderInstance.transform.SetParent( _borderContainer.transform, false );
                    borderInstance.transform.localPosition = space.transform.localPosition;
                    _boardOutlines.Add( borderInstance.GetComponentInChildren<SpriteRenderer>() );

                    // Both flags set: the edge is shrunk to 0.4 and stays centred. One flag set:
                    // it is cut to 0.7 and moved 0.15 one way or the other.
                    if ( topLeftInner && topLeftOuter ) {
                        borderInstance.transform.localScale = new Vector3( 1f, compoundOffset, 1f );
                    } else if ( topLeftInner ) {
                        borderInstance.transform.localPosition += new Vector3( 0f, -offsetDist, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    } else if ( topLeftOuter ) {
                        borderInstance.transform.localPosition += new Vector3( 0f, offsetDist, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    }
                }

                if ( topRightBorder ) {
                    GameObject borderInstance = Instantiate( _boardBorderEdge );
                    borderInstance.transform.SetParent( _borderContainer.transform, false );
                    borderInstance.transform.localPosition = space.transform.localPosition;
                    borderInstance.transform.localEulerAngles = new Vector3( 0, 0, 270 );
                    _boardOutlines.Add( borderInstance.GetComponentInChildren<SpriteRenderer>() );

                    if ( topRightInner && botRightInner ) {
                        borderInstance.transform.localScale = new Vector3( 1f, compoundOffset, 1f );
                    } else if ( topRightInner ) {
                        borderInstance.transform.localPosition += new Vector3( offsetDist, 0f, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    } else if ( botRightInner ) {
                        borderInstance.transform.localPosition += new Vector3( -offsetDist, 0f, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    }
                }

                if ( botRightBorder ) {
                    GameObject borderInstance = Instantiate( _boardBorderEdge );
                    borderInstance.transform.SetParent( _borderContainer.transform, false );
                    borderInstance.transform.localPosition = space.transform.localPosition;
                    borderInstance.transform.localEulerAngles = new Vector3( 0, 0, 180 );
                    _boardOutlines.Add( borderInstance.GetComponentInChildren<SpriteRenderer>() );

                    if ( botLeftInner && botLeftOuter ) {
                        borderInstance.transform.localScale = new Vector3( 1f, compoundOffset, 1f );
                    } else if ( botLeftInner ) {
                        borderInstance.transform.localPosition += new Vector3( 0f, -offsetDist, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    } else if ( botLeftOuter ) {
                        borderInstance.transform.localPosition += new Vector3( 0f, offsetDist, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    }
                }

                if ( botLeftBorder ) {
                    GameObject borderInstance = Instantiate( _boardBorderEdge );
                    borderInstance.transform.SetParent( _borderContainer.transform, false );
                    borderInstance.transform.localPosition = space.transform.localPosition;
                    borderInstance.transform.localEulerAngles = new Vector3( 0, 0, 90 );
                    _boardOutlines.Add( borderInstance.GetComponentInChildren<SpriteRenderer>() );

                    if ( topRightOuter && botRightOuter ) {
                        borderInstance.transform.localScale = new Vector3( 1f, compoundOffset, 1f );
                    } else if ( topRightOuter ) {
                        borderInstance.transform.localPosition += new Vector3( offsetDist, 0f, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    } else if ( botRightOuter ) {
                        borderInstance.transform.localPosition += new Vector3( -offsetDist, 0f, 0f );
                        borderInstance.transform.localScale = new Vector3( 1f, shortenedSize, 1f );
                    }
                }


                // Inner corner pieces alternate between the flipped and plain prefabs and are
                // rotated to match the side they finish.
                if ( topLeftInner ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerInnerFlipped );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    cornerInstance.transform.localEulerAngles = new Vector3( 0, 0, 90 );
                    _boardOutlines.Add( cornerInstance.GetComponentInChildren<SpriteRenderer>() );
                }

                if ( topRightInner ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerInner );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    _boardOutlines.Add( cornerInstance.GetComponentInChildren<SpriteRenderer>() );
                }

                if ( botRightInner ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerInnerFlipped );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    _boardOutlines.Add( cornerInstance.GetComponentInChildren<SpriteRenderer>() );
                }

                if ( botLeftInner ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerInner );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    cornerInstance.transform.localEulerAngles = new Vector3( 0, 0, 270 );
                    _boardOutlines.Add( cornerInstance.GetComponentInChildren<SpriteRenderer>() );
                }


                if ( topLeftOuterEdge ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerOuter );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    // Only the first three SpriteRenderers of an outer corner join _boardOutlines,
                    // so any further renderers in that prefab ignore combo mode.
                    _boardOutlines.AddRange( cornerInstance.GetComponentsInChildren<SpriteRenderer>().Take( 3 ) );
                }

                if ( topRightOuterEdge ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerOuter );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    cornerInstance.transform.localEulerAngles = new Vector3( 0, 0, 270 );
                    _boardOutlines.AddRange( cornerInstance.GetComponentsInChildren<SpriteRenderer>().Take( 3 ) );
                }

                if ( botRightOuterEdge ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerOuter );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    cornerInstance.transform.localEulerAngles = new Vector3( 0, 0, 180 );
                    _boardOutlines.AddRange( cornerInstance.GetComponentsInChildren<SpriteRenderer>().Take( 3 ) );
                }

                if ( botLeftOuterEdge ) {
                    GameObject cornerInstance = Instantiate( _boardBorderCornerOuter );
                    cornerInstance.transform.SetParent( _borderContainer.transform, false );
                    cornerInstance.transform.localPosition = space.transform.localPosition;
                    cornerInstance.transform.localEulerAngles = new Vector3( 0, 0, 90 );
                    _boardOutlines.AddRange( cornerInstance.GetComponentsInChildren<SpriteRenderer>().Take( 3 ) );
                }
            }
        }

        // Gives every outline renderer just created the default colour and material.
        DectivateComboMode();
    }

    /// <summary>
    /// Each side scans inward one line at a time. A line whose cells are all spacers moves that
    /// side in by one; the first non-spacer cell stops the scan. Example: if every cell in row 0 is
    /// a spacer and row 1 has a normal cell, top ends at 1.
    /// </summary>
    private void AnalyzeVisibleBoundaries() {
        // Top
        int top = 0;
        for ( int col = 0; col < _columns; col++ ) {
            if ( !_spaces[col][top].HasMechanic( MechanicType.Spacer ) ) {
                break;
            }

            if ( col == _columns - 1 ) {
                // Setting the counter to -1 restarts the scan at column 0 of the next row after
                // the loop increment. The board must hold at least one non-spacer cell, or top
                // runs past the last row and the index goes out of range.
                col = -1;
                top++;
            }
        }

        // Bottom
        int bot = _rows - 1;
        for ( int col = 0; col < _columns; col++ ) {
            if ( !_spaces[col][bot].HasMechanic( MechanicType.Spacer ) ) {
                break;
            }

            if ( col == _columns - 1 ) {
                col = -1;
                bot--;
            }
        }

        // Left
        int left = 0;
        for ( int row = 0; row < _rows; row++ ) {
            if ( !_spaces[left][row].HasMechanic( MechanicType.Spacer ) ) {
                break;
            }

            if ( row == _rows - 1 ) {
                row = -1;
                left++;
            }
        }

        // Right
        int right = _columns - 1;
        for ( int row = 0; row < _rows; row++ ) {
            if ( !_spaces[right][row].HasMechanic( MechanicType.Spacer ) ) {
                break;
            }

            if ( row == _rows - 1 ) {
                row = -1;
                right--;
            }
        }

        // BoardPosition takes column first, so left and top fill the col and row of the top-left
        // corner.
        _visibleTopLeft = new BoardPosition( left, top );
        _visibleBotRight = new BoardPosition( right, bot );
    }

    /// <summary>
    /// Fills the caller's selection with every item connected to boardItem through matching
    /// neighbours. It returns true only when the group holds at least two items; the selection is
    /// left filled either way.
    /// </summary>
    public bool TrySelectItem( BoardItem boardItem, BoardSelection selection ) {
        CheckItemMatch( boardItem, selection );

        return selection.Count > 1;
    }

    /// <summary>
    /// Depth-first flood fill that records, for each item, the item it was reached from. Recursion
    /// depth grows with the size of the group.
    /// </summary>
    private void CheckItemMatch( BoardItem item, BoardSelection selection, BoardItem previous = null ) {
        // Stops revisits, so the recursion ends even though neighbours point back at each other.
        if ( selection.Contains( item ) ) {
            return;
        }

        selection.Add( item, previous );

        // Only directions where CanMatchWith reports true are followed, in the order right, up,
        // left, down.
        if ( item.CanMatchWith( Direction.Right ) ) {
            CheckItemMatch( item.GetAdjacentItem( Direction.Right ), selection, item );
        }

        if ( item.CanMatchWith( Direction.Up ) ) {
            CheckItemMatch( item.GetAdjacentItem( Direction.Up ), selection, item );
        }

        if ( item.CanMatchWith( Direction.Left ) ) {
            CheckItemMatch( item.GetAdjacentItem( Direction.Left ), selection, item );
        }

        if ( item.CanMatchWith( Direction.Down ) ) {
            CheckItemMatch( item.GetAdjacentItem( Direction.Down ), selection, item );
        }
    }

    /// <summary>
    /// Returns true at the first selectable item with a match in any of the four directions. Any
    /// predicate given is passed through to CanMatchWith; null keeps its default check.
    /// </summary>
    public bool HasValidMatches( Func<BoardSpace, BoardSpace, bool> matchPredicate = null ) {
        for ( int col = 0; col < _columns; col++ ) {
            for ( int row = 0; row < _rows; row++ ) {
                // Cells whose item can't be selected are skipped before their item is read.
                if ( !CanSelectItemAt( col, row ) ) {
                    continue;
                }

                BoardItem item = GetSpaceAt( col, row ).item;
                if ( item.CanMatchWith( Direction.Right, matchPredicate ) ) {
                    return true;
                }

                if ( item.CanMatchWith( Direction.Up, matchPredicate ) ) {
                    return true;
                }

                if ( item.CanMatchWith( Direction.Left, matchPredicate ) ) {
                    return true;
                }

                if ( item.CanMatchWith( Direction.Down, matchPredicate ) ) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True only when no direction can match, using CanMatchWith with no predicate.
    /// </summary>
    public bool IsItemIsolated( BoardItem item ) {
        return
            !item.CanMatchWith( Direction.Right ) &&
            !item.CanMatchWith( Direction.Up ) &&
            !item.CanMatchWith( Direction.Left ) &&
            !item.CanMatchWith( Direction.Down );
    }

    /// <summary>
    /// Keeps random drops within two values of the highest upgrade. Example: with _maxItemDrop 4,
    /// an item whose value is 7 when the event fires raises it to 5, while a value of 6 leaves it
    /// at 4.
    /// </summary>
    private void ItemUpgraded( BoardItem item, ItemUpgradeArgs e ) {
        if ( item.value - 2 > _maxItemDrop ) {
            _maxItemDrop = item.value - 2;
        }
    }


    /// <summary>
    /// Recolours only the renderers gathered by OutlineBoard, so it needs Build to have run.
    /// </summary>
    public void ActivateComboMode() {
        for ( int i = 0; i < _boardOutlines.Count; i++ ) {
            _boardOutlines[i].color = Color.white;
            _boardOutlines[i].material = _boardOutlineComboMaterial;
        }
    }

    /// <summary>
    /// Undoes ActivateComboMode and also sets the initial look at the end of OutlineBoard.
    /// </summary>
    public void DectivateComboMode() {
        for ( int i = 0; i < _boardOutlines.Count; i++ ) {
            _boardOutlines[i].color = _borderColorDefault;
            _boardOutlines[i].material = _boardOutlineDefaultMaterial;
        }
    }

    /// <summary>
    /// Takes a pooled item, binds it to this board and the pool, places it in the space at pos and
    /// activates it. The item gets its own copy of pos through Clone.
    /// </summary>
    private BoardItem AddItemAt( BoardPosition pos, int value ) {
        BoardItem boardItem = _itemPool.Get();
        boardItem.Initialize( this, _itemPool, pos.Clone(), value );
        boardItem.AddToSpace( GetSpaceAt( pos ) );
        boardItem.gameObject.SetActive( true );

        return boardItem;
    }

    /// <summary>
    /// Creates the list for a new mechanic type on demand, then spawns that type's prefab from
    /// GameplayConfig.
    /// </summary>
    private void AddMechanic( LevelSpaceMechanic setting ) {
        if ( !_mechanics.ContainsKey( setting.type ) ) {
            _mechanics.Add( setting.type, new List<BoardMechanic>() );
        }

        // The variable named prefab holds the new instance, not the prefab asset.
        GameObject prefab = Instantiate( GameplayConfig.instance.GetPrefab( setting.type ) );
        prefab.transform.SetParent( _mechanicContainer, false );

        BoardMechanic mechanic = prefab.GetComponent<BoardMechanic>();
        mechanic.Initialize( this, setting );
        // Each mechanic reports progress and completion through the handlers stored by
        // SetEventHandlers.
        mechanic.AddToSpace( GetSpaceAt( setting.pos ) );
        mechanic.onProgress += _mechanicProgressedHandler;
        mechanic.onComplete += _mechanicCompleteHandler;
        _mechanics[setting.type].Add( mechanic );
    }

    /// <summary>
    /// A cell counts only if it holds an item of the given value and that item is currently
    /// selectable.
    /// </summary>
    private bool CanMatchAt( int value, BoardPosition pos ) {
        BoardSpace space = _spaces[pos.col][pos.row];
        return space.HasItem( value ) && space.CanSelectItemHere();
    }

    private bool CanPlaceItemAt( int col, int row ) {
        return _spaces[col][row].CanPlaceItemHere();
    }

    public bool CanSelectItemAt( int col, int row ) {
        return _spaces[col][row].CanSelectItemHere();
    }

    public bool CanSelectItemAt( BoardPosition pos ) {
        return _spaces[pos.col][pos.row].CanSelectItemHere();
    }

    /// <summary>
    /// Loops over the actual list sizes rather than _columns and _rows, and clears every cell's
    /// highlight with a default ComboStatus.
    /// </summary>
    public void ClearAllBigMatchHighlights() {
        for ( int col = 0; col < _spaces.Count; col++ ) {
            for ( int row = 0; row < _spaces[col].Count; row++ ) {
                _spaces[col][row].Highlight( false, default(ComboStatus) );
            }
        }
    }

    /// <summary>
    /// For each cell the predicate accepts, the item is taken off its space and hidden. The
    /// predicate must only accept cells that hold an item, since the item is dereferenced.
    /// </summary>
    public void ClearBoardSpaces( Func<BoardSpace, bool> clearPredicate ) {
        for ( int col = 0; col < _columns; col++ ) {
            for ( int row = 0; row < _rows; row++ ) {
                if ( clearPredicate.Invoke( _spaces[col][row] ) ) {
                    BoardItem item = _spaces[col][row].item;
                    item.RemoveFromSpace();
                    item.Show( false );
                }
            }
        }
    }

    /// <summary>
    /// With true, it shows the container and adds four new bars covering the camera view outside
    /// the visible rectangle; each true call adds another four. With false, it destroys all bars
    /// and hides the container.
    /// </summary>
    public void DarkenAroundBoard(bool on) {
        if (on) {
            _blackoutContainer.gameObject.SetActive(true);

            Bounds cameraView = Camera.main.OrthographicBounds();
            // The world-space scale of one cell is used as its size, so the bars follow the scale
            // set in FitToPlayArea.
            float spaceSize = GetSpaceAt( 0, 0 ).transform.lossyScale.x;
            float spaceOffset = spaceSize / 2f;


            // The top bar starts at the top edge of the first visible row. Example: with that edge
            // at y 3.2 and the camera top at 5, the bar is 1.8 long.
            float topBarScaleY = GetSpaceAt( _visibleTopLeft ).transform.position.y + spaceOffset;
            float topBarLength = cameraView.max.y - topBarScaleY;

            GameObject topBarInstance = Instantiate( _blackoutPrefab );
            topBarInstance.transform.SetParent( _blackoutContainer, false );
            topBarInstance.transform.position = new Vector3( 0, topBarScaleY, 0 );
            // The width of the top and bottom bars covers only the visible columns; the side bars
            // fill the rest.
            topBarInstance.transform.localScale = new Vector3( _visibleColumns * _spaceSize * spaceSize, topBarLength );

            float bottomBarScaleY = GetSpaceAt( _visibleBotRight ).transform.position.y - spaceOffset;
            // Length runs from the camera bottom up to the lower edge of the last visible row.
            float bottomBarLength = -(cameraView.min.y - bottomBarScaleY);

            GameObject botBarInstance = Instantiate( _blackoutPrefab );
            botBarInstance.transform.SetParent( _blackoutContainer, false );
            botBarInstance.transform.position = new Vector3( 0, bottomBarScaleY, 0 );
            botBarInstance.transform.localEulerAngles = new Vector3( 0, 0, 180 );
            botBarInstance.transform.localScale = new Vector3( _visibleColumns * _spaceSize * spaceSize, bottomBarLength );

            float leftBarScaleX = GetSpaceAt( _visibleTopLeft ).transform.position.x - spaceOffset;
            float leftBarLength = -(cameraView.min.x - leftBarScaleX);
            // Side bars are as thick as the full camera height so they cover the corners too.
            float barThickness = cameraView.extents.y * 2;

            GameObject leftBarInstance = Instantiate( _blackoutPrefab );
            leftBarInstance.transform.SetParent( _blackoutContainer, false );
            leftBarInstance.transform.position = new Vector3( leftBarScaleX, 0, 0 );
            leftBarInstance.transform.localEulerAngles = new Vector3( 0, 0, 90 );
            leftBarInstance.transform.localScale = new Vector3( barThickness, leftBarLength );

            float rightBarScaleX = GetSpaceAt( _visibleBotRight ).transform.position.x + spaceOffset;
            float rightBarLength = cameraView.max.x - rightBarScaleX;

            GameObject rightBarInstance = Instantiate( _blackoutPrefab );
            rightBarInstance.transform.SetParent( _blackoutContainer, false );
            rightBarInstance.transform.position = new Vector3( rightBarScaleX, 0, 0 );
            rightBarInstance.transform.localEulerAngles = new Vector3( 0, 0, 270 );
            rightBarInstance.transform.localScale = new Vector3( barThickness, rightBarLength );
        } else if (_blackoutContainer != null) {
            foreach ( Transform t in _blackoutContainer.transform) {
                Destroy(t.gameObject);
            }
            _blackoutContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only cells inside the visible rectangle are touched. With forceOff, each one is undarkened
    /// and unlocked and the predicate is never called, so it may be null.
    /// </summary>
    public void DarkenSpaces( Predicate<BoardSpace> predicate, bool forceOff = false, bool lockSpaces = false ) {
        for ( int col = _visibleTopLeft.col; col <= _visibleBotRight.col; col++ ) {
            for ( int row = _visibleTopLeft.row; row <= _visibleBotRight.row; row++ ) {
                if ( forceOff ) {
                    _spaces[col][row].ToggleDarken( false, false );
                } else {
                    _spaces[col][row].ToggleDarken( predicate( _spaces[col][row] ), lockSpaces );
                }
            }
        }
    }

    /// <summary>
    /// Draws from the initial deck while it still has weight, adding 1 to turn its 0-based index
    /// into an item value. Once totalWeights is zero, it falls back to a random drop.
    /// </summary>
    public BoardItem DropInitialItemInto( BoardSpace space ) {
        if (_initialDropDeck.totalWeights > 0) {
            return AddItemAt(space.pos, _initialDropDeck.GetItem().value + 1 );
        }

        return AddItemAt( space.pos, GenerateNewItemValue() );
    }

    /// <summary>
    /// Always uses the random drop deck, skipping any initial drops that remain.
    /// </summary>
    public BoardItem DropRandomItemInto( BoardSpace space ) {
        return AddItemAt( space.pos, GenerateNewItemValue() );
    }

    public void ForEachSpace( Action<BoardSpace> action ) {
        for ( int col = 0; col < _columns; col++ ) {
            for ( int row = 0; row < _rows; row++ ) {
                action( _spaces[col][row] );
            }
        }
    }

    private int GenerateNewItemValue() {
        // Shifts the 1-based bounds to the deck's 0-based values and back. Example: minDrop 1 and
        // maxDrop 4 ask the deck for 0 to 3 and add 1 to the value drawn.
        return _itemDropDeck.GetItem( _minItemDrop - 1, _maxItemDrop - 1 ).value + 1;
    }

    /// <summary>
    /// Returns null for a type with no placed mechanics. Otherwise it returns the board's own list,
    /// so changes to it alter what the board tracks.
    /// </summary>
    public List<BoardMechanic> GetAllOfMechanic( MechanicType type ) {
        List<BoardMechanic> matches = null;
        _mechanics.TryGetValue( type, out matches );
        return matches;
    }

    public List<T> GetAllOfMechanic<T>( MechanicType type ) where T: BoardMechanic {
        List<BoardMechanic> matches = null;
        if ( !_mechanics.TryGetValue( type, out matches ) ) {
            return null;
        }

        // Builds a new list; mechanics without a T component contribute Unity null entries.
        return matches.Select( m => m.GetComponent<T>() ).ToList();
    }

    /// <summary>
    /// Counts mechanics of the type whose isComplete is false; 0 when the type was never placed.
    /// </summary>
    public int GetAmountOfMechanicRemaining( MechanicType type ) {
        List<BoardMechanic> matches = null;
        if ( !_mechanics.TryGetValue( type, out matches ) ) {
            return 0;
        }

        return matches.Count( m => !m.isComplete );
    }

    /// <summary>
    /// Walks down the column from the row below pos. It remembers the lowest placeable cell, passes
    /// over blocked cells, and stops at the first cell that is neither. Returns null if nothing
    /// below is placeable.
    /// </summary>
    public BoardSpace GetAvailableSpaceBelow( BoardPosition pos, BoardItem fallingItem ) {
        // Clone(0, 1) gives the cell one row down; the loop then moves this position on one row
        // per step.
        BoardPosition belowPos = pos.Clone( 0, 1 );
        BoardSpace availableSpace = null;
        while ( IsOnBoard( belowPos ) ) {
            BoardSpace below = GetSpaceAt( belowPos );

            // Check to see if it's landing in a catcher preventing it from dropping in there.
            if ( below.HasMechanic( MechanicType.Catcher ) && !below.HasMechanic( MechanicType.Breakable ) && below.item.value == fallingItem.value ) {
                Catcher catcher = below.GetMechanic<Catcher>( MechanicType.Catcher );
                if ( catcher.numItemsBeingCaught < catcher.amountRemaining ) {
                    return below;
                }
            }

            // Example: rows 3 and 4 empty and row 5 occupied returns row 4. If row 4 were blocked
            // and row 5 placeable, the scan would pass row 4 and return row 5.
            if ( below.CanPlaceItemHere() ) {
                availableSpace = below;
            } else if ( !below.IsBlocked() )
                break;

            belowPos.row += 1;
        }

        return availableSpace;
    }

    private BoardItem GetItemAt( BoardPosition pos ) {
        return _spaces[pos.col][pos.row].item;
    }

    /// <summary>
    /// Local position of a cell's centre under the board transform; col 0, row 0 maps to (0.5,
    /// -0.5) when _spaceOffset is 0.5.
    /// </summary>
    public Vector3 GetPositionAt( BoardPosition pos ) {
        return new Vector3(
            pos.col + _spaceOffset,
            -pos.row - _spaceOffset,
            0f
        );
    }

    public Vector3 GetPositionAt( int col, int row ) {
        return new Vector3(
            col + _spaceOffset,
            -row - _spaceOffset,
            0f
            );
    }

    /// <summary>
    /// No bounds check; callers pass in-grid coordinates, and IsOnBoard exists for positions that
    /// may fall outside.
    /// </summary>
    public BoardSpace GetSpaceAt( int col, int row ) {
        return _spaces[col][row];
    }

    public BoardSpace GetSpaceAt( BoardPosition pos ) {
        return _spaces[pos.col][pos.row];
    }

    /// <summary>
    /// Scans in column order, flood-filling from each selectable item not yet claimed. Groups of
    /// two or more are returned and their items marked so they start no further fills.
    /// </summary>
    public List<BoardSelection> GetAllMatchGroups() {
        List<BoardSelection> matchGroups = new List<BoardSelection>();
        HashSet<BoardItem> visited = new HashSet<BoardItem>();

        for ( int x = 0; x < _columns; x++ ) {
            for ( int y = 0; y < _rows; y++ ) {
                if ( _spaces[x][y].CanSelectItemHere() ) {
                    BoardItem item = _spaces[x][y].item;

                    if ( visited.Contains( item ) ) {
                        continue;
                    }

                    BoardSelection group = new BoardSelection();
                    // Each attempt gets a fresh selection, so a failed single-item fill leaves
                    // nothing behind in the results.
                    if ( TrySelectItem( item, group ) ) {
                        foreach ( BoardItem matchItem in group ) {
                            visited.Add( matchItem );
                        }

                        matchGroups.Add( group );
                    }
                }
            }
        }

        return matchGroups;
    }

    /// <summary>
    /// Returns null when no region has that index.
    /// </summary>
    public LevelRegion GetRegionByIndex( int index ) {
        return _regionsByIndex.ContainsKey( index ) ? _regionsByIndex[index] : null;
    }

    /// <summary>
    /// Returns null for an absent type. Otherwise it returns a new read-only list; Cast throws if
    /// any region in the list is not a T.
    /// </summary>
    public ReadOnlyCollection<T> GetRegionsByType<T>( RegionType type ) where T: class {
        if ( !_regionsByType.ContainsKey( type ) ) {
            return null;
        }

        return _regionsByType[type].Cast<T>().ToList().AsReadOnly();
    }

    /// <summary>
    /// Returns matches in column order: all rows of column 0 first, then column 1, and so on.
    /// </summary>
    public List<BoardSpace> GetSpaces( Func<BoardSpace, bool> predicate ) {
        List<BoardSpace> spaceMatches = new List<BoardSpace>();
        for ( int col = 0; col < _columns; col++ ) {
            for ( int row = 0; row < _rows; row++ ) {
                if ( predicate( _spaces[col][row] ) ) {
                    spaceMatches.Add( _spaces[col][row] );
                }
            }
        }

        return spaceMatches;
    }

    /// <summary>
    /// Stops at the first incomplete mechanic; false when none of the type were placed.
    /// </summary>
    public bool HasIncompleteMechanic( MechanicType type ) {
        List<BoardMechanic> matches = null;
        if ( !_mechanics.TryGetValue( type, out matches ) ) {
            return false;
        }

        for ( int i = 0; i < matches.Count; i++ ) {
            if ( !matches[i].isComplete ) {
                return true;
            }
        }

        return false;
    }

    private bool IsOnBoard( BoardPosition pos ) {
        return pos.col >= 0 && pos.col < _columns && pos.row >= 0 && pos.row < _rows;
    }

    /// <summary>
    /// Returns null, not an empty list, when nothing is found. A capAmount of -1 means no limit.
    /// The cap is checked after each add, so a cap of 0 still returns one item.
    /// </summary>
    public List<BoardItem> SearchForItems( int value, bool mustBeMatchable, int capAmount = -1 ) {
        List<BoardItem> items = null;
        for ( int col = 0; col < _columns; col++ ) {
            for ( int row = 0; row < _rows; row++ ) {
                if ( _spaces[col][row].HasItem( value ) ) {
                    // With mustBeMatchable, an item of the value still counts only if its cell
                    // allows selection.
                    if ( mustBeMatchable && !_spaces[col][row].CanSelectItemHere() ) {
                        continue;
                    }

                    if ( items == null ) {
                        items = new List<BoardItem>();
                    }

                    items.Add( _spaces[col][row].item );

                    if ( capAmount > -1 && items.Count >= capAmount ) {
                        return items;
                    }
                }
            }
        }

        return items;
    }

    /// <summary>
    /// Every outline in combo mode uses this one material object, so one SetFloat scrolls the
    /// overlay on all of them together.
    /// </summary>
    public void UpdateComboVisuals() {
        _outlineOffsetPhase += Time.deltaTime * 0.25f;
        _boardOutlineComboMaterial.SetFloat( "_OverlayOffsetY", _outlineOffsetPhase );
    }
}
