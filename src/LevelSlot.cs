/*
 * A listing row for a level that shows its number, name, a peak marker and a small thumbnail drawn
 * from the level's mechanics and items. Thumbnails are kept in a static dictionary keyed by level
 * name and shared across slot instances. A new slot reuses a cached thumbnail by reparenting it.
 * On destroy, the slot parks the thumbnail under the shared thumbnailCache transform and hides it
 * instead of destroying it. UpdateThumbnail drops the cached entry and rebuilds it. The build lays
 * the level out on a 9 by 12 grid of 8-unit cells, centred, with four boundary blocks filling the
 * margins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelSlot : EditorListingSlot 
{
    /// <summary>
    /// Keyed by level name, so levels that share a name share one thumbnail; the dictionary is
    /// created lazily on the first GetThumbnail.
    /// </summary>
    static Dictionary<string, GameObject> thumbnails = null;
    /// <summary>
    /// Must be assigned before any slot is destroyed or any thumbnail is hovered, since parked and
    /// hovered thumbnails are reparented here.
    /// </summary>
    public static RectTransform thumbnailCache;

    [SerializeField]
    Text _indexText = null;

    [SerializeField]
    Text _nameText = null;

    [SerializeField]
    RectTransform _thumbnail = null;

    [SerializeField]
    GameObject _peakIcon = null;

    [Header("Thumbnail Prefabs")]
    [SerializeField]
    GameObject _thumbContainerPrefab = null;

    [SerializeField]
    GameObject _thumbItemPrefab = null;

    [SerializeField]
    GameObject _thumbMechanicPrefab = null;

    [Header("Sprites")]
    [SerializeField]
    ItemSpriteSet[] _itemSprites = null;

    [SerializeField]
    Sprite[] _rockSprites = null;

    [SerializeField]
    Sprite[] _iceSprites = null;

    [SerializeField]
    Sprite[] _mudSprites = null;

    [SerializeField]
    Sprite _catcherSprite = null;

    [SerializeField]
    Sprite _collectorSprite = null;

    [SerializeField]
    Sprite _hoarderSprite = null;

    Level _level = null;

    GameObject _thumbnailContainer = null;

    Transform _thumbBG = null;
    Transform _thumbMG = null;
    Transform _thumbFG = null;
    Transform _thumbBoundaries = null;

    public Level level
    {
        get { return _level; }
    }

    public void Initialize(Level l)
    {
        _level = l;

        if(l.world != null)
        {
            // Egg levels show "EGG" and others show their padded display number; levels with no
            // world get an empty index.
            _indexText.text = l.isEggLevel ? "EGG" : _level.displayNumber.ZeroPad(2);
        }
        else
        {
            _indexText.text = string.Empty;
        }

        _nameText.text = _level.name;

        GetThumbnail();

        _peakIcon.SetActive(level.isPeak);
    }

    public override void Reinitialize()
    {
        Initialize(_level);
    }

    void OnDestroy()
    {
        // The container is parked only if it still sits under this slot's thumbnail; if another
        // slot has taken it over, it is left alone.
        if(_thumbnailContainer != null && _thumbnailContainer.transform.parent == _thumbnail.transform)
        {
            _thumbnailContainer.transform.SetParent(thumbnailCache, false);
            _thumbnailContainer.SetActive(false);
        }
    }

    void GetThumbnail()
    {
        if(thumbnails == null)
            thumbnails = new Dictionary<string, GameObject>();

        GameObject container = null;
        // A cached container is moved here from wherever it is, even from another live slot. The
        // layer fields stay unset on this path.
        if(thumbnails.TryGetValue(level.name, out container))
        {
            _thumbnailContainer = container;
            _thumbnailContainer.transform.SetParent(_thumbnail, false);
            _thumbnailContainer.SetActive(true);
        }
        else
        {
            BuildThumbnail();
        }
    }

    public void UpdateThumbnail()
    {
        Debug.Log("Updating Thumbnail for level: " + level.name);

        if(_thumbnailContainer != null)
        {
            thumbnails.Remove(level.name);
            DestroyImmediate(_thumbnailContainer);
        }

        BuildThumbnail();
    }

    void BuildThumbnail()
    {
        _thumbnailContainer = Instantiate(_thumbContainerPrefab);
        _thumbnailContainer.transform.SetParent(_thumbnail, false);
        // Dictionary.Add throws on a duplicate name, which is why GetThumbnail checks the cache
        // first and UpdateThumbnail removes the entry first.
        thumbnails.Add(level.name, _thumbnailContainer);

        // The container prefab needs at least four children, in this order, used as the BG, MG, FG
        // and boundary parents.
        _thumbBG = _thumbnailContainer.transform.GetChild(0);
        _thumbMG = _thumbnailContainer.transform.GetChild(1);
        _thumbFG = _thumbnailContainer.transform.GetChild(2);
        _thumbBoundaries = _thumbnailContainer.transform.GetChild(3);

        float cellSize = 8f;

        // Integer division centres the level, with any odd cell going right or down. Example: 7
        // columns give offset 1 on each side; 8 give 0 on the left and 1 on the right.
        int columnOffset = (9 - level.columns) / 2;
        int rowOffset = (12 - level.rows) / 2;

        Transform thumbTop = _thumbBoundaries.GetChild(0);
        Transform thumbLeft = _thumbBoundaries.GetChild(1);
        Transform thumbBottom = _thumbBoundaries.GetChild(2);
        Transform thumbRight = _thumbBoundaries.GetChild(3);

        // Boundary scales are in cells. Example for 7 columns by 10 rows: top 9x1, left 1x10 at y
        // -8, bottom 9x1 at y -88, right 1x10 at x 64.
        thumbTop.localScale = new Vector3(9, rowOffset, 1);
        thumbLeft.localPosition = new Vector3(0, -rowOffset * cellSize, 0);
        thumbLeft.localScale = new Vector3(columnOffset, level.rows, 1);
        thumbBottom.localPosition = new Vector3(0, -(rowOffset + level.rows) * cellSize, 0);
        thumbBottom.localScale = new Vector3(9, 12 - level.rows - rowOffset, 1);
        thumbRight.localPosition = new Vector3((columnOffset + level.columns) * cellSize, -rowOffset * cellSize, 0);
        thumbRight.localScale = new Vector3(9 - level.columns - columnOffset, level.rows, 1);

        foreach(LevelSpaceMechanic mechanic in level.spaceMechanics)
        {
            GameObject thumbMech = Instantiate(_thumbMechanicPrefab);

            if(mechanic.type == MechanicType.Blocker)
            {
                thumbMech.transform.SetParent(_thumbFG, false);
                // detail is used as a 1-based index into the sprite array, so 0, or a value past
                // the array length, throws.
                thumbMech.GetComponent<Image>().sprite = _rockSprites[mechanic.detail - 1];
            }
            else if(mechanic.type == MechanicType.Breakable)
            {
                thumbMech.transform.SetParent(_thumbFG, false);
                thumbMech.GetComponent<Image>().sprite = _iceSprites[mechanic.detail - 1];
            }
            else if(mechanic.type == MechanicType.Clearable)
            {
                thumbMech.transform.SetParent(_thumbBG, false);
                thumbMech.GetComponent<Image>().sprite = _mudSprites[mechanic.detail - 1];
            }
            else if(mechanic.type == MechanicType.Spacer)
            {
                // A spacer is drawn as a plain black cell with no sprite.
                thumbMech.transform.SetParent(_thumbBG, false);
                thumbMech.GetComponent<Image>().sprite = null;
                thumbMech.GetComponent<Image>().color = Color.black;
            }
            else if(mechanic.type == MechanicType.Catcher)
            {
                thumbMech.transform.SetParent(_thumbBG, false);
                thumbMech.GetComponent<Image>().sprite = _catcherSprite;
            }
            else if(mechanic.type == MechanicType.Collector)
            {
                thumbMech.transform.SetParent(_thumbBG, false);
                thumbMech.GetComponent<Image>().sprite = _collectorSprite;
            }
            else if(mechanic.type == MechanicType.Hoarder)
            {
                thumbMech.transform.SetParent(_thumbBG, false);
                thumbMech.GetComponent<Image>().sprite = _hoarderSprite;
            }
            else
            {
                // Mechanic types not listed are not drawn, and their instance is discarded.
                Destroy(thumbMech);
                continue;
            }

            // Columns grow rightward and rows downward (negative y), both shifted by the offsets.
            // Example: column 2, row 3 in a 7x10 level lands at (24, -32).
            thumbMech.transform.localPosition = 
                new Vector3((columnOffset + mechanic.pos.col) * cellSize, 
                            (rowOffset + mechanic.pos.row) * -cellSize, 0f);
        }

        foreach(LevelItemSetting item in level.items)
        {
            GameObject thumbItem = Instantiate(_thumbItemPrefab);
            thumbItem.transform.SetParent(_thumbMG, false);
            thumbItem.transform.localPosition = 
                new Vector3((columnOffset + item.pos.col) * cellSize, 
                            (rowOffset + item.pos.row) * -cellSize, 0f);

            // item.value is a 1-based index into _itemSprites.
            thumbItem.GetComponent<Image>().sprite = _itemSprites[item.value - 1].normal;

            List<LevelSpaceMechanic> mechanics = level.spaceMechanics.Where(mech => mech.pos.Equals(item.pos)).ToList();
            // If any mechanic on the same cell RequiresGems, the outline sprite replaces the
            // normal one.
            if(mechanics.Any(mech => mech.type.RequiresGems()))
                thumbItem.GetComponent<Image>().sprite = _itemSprites[item.value - 1].outline;
        }
    }
}
