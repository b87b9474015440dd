/*
 * Represents one world of a campaign: an ordered list of level identifiers, a separate egg level
 * that fills the slot after them, an optional asset bundle, and a link back to its campaign.
 * Worlds are built from JSON text by LoadWorld and can be kept in a static cache. Level objects
 * load lazily into a cache that every edit clears. The editing methods treat the egg as a final
 * position, so moves and insertions past the regular list swap levels in and out of the egg slot.
 * Access requirements come from the bundle actions of this world and the next.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;

[Serializable]
public partial class World : DBItem {
    /// <summary>
    /// Keyed by world filename, created on first use, and consulted only while cachesWorlds is
    /// true.
    /// </summary>
    private static Dictionary<string, World> _loadedWorlds;

    public static bool cachesWorlds = false;

    public World() {
        name = "New World";
        _levelIdentifiers = new List<string>();
    }

    public static World firstWorld {
        get {
            return Campaign.coreCampaign.worlds[0];
        }
    }

    public static World introWorld {
        get {
            return Campaign.specialCampaign.worlds[0];
        }
    }

    public static World editorWorld {
        get {
            return Campaign.editorCampaign.worlds[0];
        }
    }

    /// <summary>
    /// A cached world is shared by every caller asking for the same filename, and the latest caller
    /// overwrites its campaign link. Otherwise the world is parsed from
    /// worlds/&lt;filename&gt;.json, and its name is set to the filename rather than anything in
    /// the JSON.
    /// </summary>
    internal static World LoadWorld(Campaign campaign, string worldFilename) {
        World world;
        if (cachesWorlds) {
            if (_loadedWorlds == null) {
                _loadedWorlds = new Dictionary<string, World>();
            }

            if (_loadedWorlds.TryGetValue(worldFilename, out world)) {
                world._campaign = campaign;
                return world;
            }
        }

        var data = ContentManager.instance.GetTextForFile("worlds/" + worldFilename + ".json");
        world = JsonUtility.FromJson<World>(data);
        world._campaign = campaign;
        world.name = worldFilename;

        if (cachesWorlds) {
            _loadedWorlds.Add(worldFilename, world);
        }

        return world;
    }

    #region unity/content props

    [SerializeField]
    private EggLevelInfo _eggLevelInfo;

    /// <summary>
    /// _owningWorld is not serialized, so the getter fills it on each read before handing the info
    /// out; the egg's level loading needs it.
    /// </summary>
    public EggLevelInfo eggLevelInfo {
        get {
            _eggLevelInfo._owningWorld = this;
            return _eggLevelInfo;
        }
    }

    [SerializeField]
    private RepeaterSetting _repeaterSetting;

    public RepeaterSetting repeaterSetting {
        get {
            return _repeaterSetting;
        }
    }

    [SerializeField]
    private List<string> _levelIdentifiers;

    /// <summary>
    /// Null until levels is read, and reset to null by every edit to _levelIdentifiers so the next
    /// read reloads.
    /// </summary>
    private ReadOnlyCollection<Level> _levelsCache;

    /// <summary>
    /// ToList loads every level at once on first access.
    /// </summary>
    public ReadOnlyCollection<Level> levels {
        get {
            return _levelsCache ?? (_levelsCache = _levelIdentifiers.Select(x => Level.LoadLevel(this, x)).ToList().AsReadOnly());
        }
    }

    [SerializeField]
    private bool _isPlayable = true;
    public bool isPlayable {
        get {
            return _isPlayable;
        }
    }

    [SerializeField]
    private string _bundleName;
    public string bundleName {
        get {
            return _bundleName;
        }
    }

    private WorldBundle _worldBundleCache;
    private UnityEngine.Object[] _worldBundleObjects;
    public bool isBundleLoaded {
        get {
            return _worldBundleCache != null;
        }
    }
    public WorldBundle loadedWorldBundle {
        get {
            return _worldBundleCache;
        }
    }

    /// <summary>
    /// Keeps every loaded asset for UnloadWorldBundle and requires exactly one WorldBundle among
    /// them, or Single throws. Unload(false) releases the bundle file while the loaded assets stay
    /// usable. When the bundle is already loaded, onComplete runs immediately on the caller's
    /// stack.
    /// </summary>
    public void LoadWorldBundle(Action onComplete) {
        if (!isBundleLoaded) {
            ContentManager.instance.LoadAllAssetBundleAssetsAsync(_bundleName, (bundle, assets) => {
                _worldBundleObjects = assets;
                _worldBundleCache = assets.Select(x => x as WorldBundle).Single(x => x != null);
                bundle.Unload(false);
                onComplete();
            });
        } else {
            onComplete();
        }
    }

    /// <summary>
    /// Synchronous counterpart, with the same caching and the same single-WorldBundle rule.
    /// </summary>
    public WorldBundle LoadWorldBundle() {
        if (!isBundleLoaded) {
            var bundle = ContentManager.instance.GetAssetBundle(_bundleName);
            _worldBundleObjects = bundle.LoadAllAssets();
            _worldBundleCache = _worldBundleObjects.Select(x => x as WorldBundle).Single(x => x != null);
            bundle.Unload(false);
        }

        return _worldBundleCache;
    }

    /// <summary>
    /// Expects a prior load, since it iterates the stored asset array. GameObjects are skipped
    /// because Resources.UnloadAsset does not accept them.
    /// </summary>
    public void UnloadWorldBundle() {
        var assets = _worldBundleObjects;
        _worldBundleObjects = null;

        foreach (var asset in assets) {
            if (!(asset is GameObject)) {
                Resources.UnloadAsset(asset);
            }
        }

        _worldBundleCache = null;
    }

    public WorldAccessRequirements accessRequirements {
        get {
            return GetWorldAccessRequirements();
        }
    }

    Campaign _campaign = null;
    public Campaign campaign {
        get {
            return _campaign;
        }
    }

    /// <summary>
    /// Requires a linked campaign; gives -1 when the world is not in that campaign's list.
    /// </summary>
    public int indexInCampaign {
        get {
            return _campaign.worlds.IndexOf(this);
        }
    }

    public int displayNumber {
        get {
            return indexInCampaign + 1;
        }
    }

    /// <summary>
    /// Null past either end of the campaign.
    /// </summary>
    public World nextWorld {
        get {
            var index = indexInCampaign + 1;
            return index < _campaign.worlds.Count ? _campaign.worlds[index] : null;
        }
    }

    public World previousWorld {
        get {
            var index = indexInCampaign - 1;
            return index >= 0 ? _campaign.worlds[index] : null;
        }
    }

    /// <summary>
    /// Progress is looked up through a reference made of campaign and index, not through this
    /// object.
    /// </summary>
    public WorldState worldState {
        get {
            return PlayerProgress.instance.GetWorldState(new WorldReference(this));
        }
    }

    /// <summary>
    /// Returns the level just before the first locked one, scanning from the second level so the
    /// first is treated as available. Example: levels 0 and 1 unlocked and 2 locked gives level 1.
    /// When no regular level is locked, the egg wins if unlocked, else the last regular level.
    /// </summary>
    public Level lastUnlockedLevel {
        get {
            for (int i = 1; i < levels.Count; i++) {
                if (levels[i].levelState.locked) {
                    return levels[i-1];
                }
            }

            if (!_eggLevelInfo.level.levelState.locked) {
                return _eggLevelInfo.level;
            }

            return levels[levels.Count - 1];
        }
    }

    /// <summary>
    /// Loads the bundle synchronously if it is not loaded yet.
    /// </summary>
    public GameObject levelBGPrefab {
        get {
            var bundle = LoadWorldBundle();
            return bundle != null ? bundle.levelBGPrefab : null;
        }
    }
    #endregion

    #region level management
    public override void Dirty(bool yes) {
        base.Dirty(yes);
    }

    public void SetIsPlayable(bool isPlayable) {
        _isPlayable = isPlayable;
        Dirty(true);
    }

    public void AddLevel(string levelName) {
        _levelIdentifiers.Add(levelName);
        _levelsCache = null;
        Dirty(true);
    }

    /// <summary>
    /// An index inside the list inserts normally. Any index at or past the end makes levelName the
    /// new egg and appends the old egg, if different, to the regular levels. Example: [a, b] with
    /// egg e and AddLevelAt(2, "c") gives [a, b, e] with egg c.
    /// </summary>
    public void AddLevelAt(int index, string levelName) {
        if (_levelIdentifiers.Count > index) {
            _levelIdentifiers.Insert(index, levelName);
            _levelsCache = null;
        } else {
            if (_eggLevelInfo != null && _eggLevelInfo.level.name != levelName) {
                AddLevel(_eggLevelInfo.level.name);
            }

            SetEggLevel(levelName);
        }
        
        Dirty(true);
    }

    public bool HasLevel(string levelName) {
        return _levelIdentifiers.Contains(levelName) ||
            (_eggLevelInfo != null && _eggLevelInfo.levelIdentifier == levelName);
    }

    /// <summary>
    /// Gives the 1-based position passed through ZeroPad(3), EGG for the egg level, and ERROR for a
    /// name not in this world.
    /// </summary>
    public string IndexTag(string levelName) {
        if (_levelIdentifiers.Contains(levelName)) {
            return (_levelIdentifiers.IndexOf(levelName) + 1).ZeroPad(3);
        } else if (_eggLevelInfo != null && _eggLevelInfo.levelIdentifier == levelName) {
            return "EGG";
        } else {
            return "ERROR";
        }
    }

    public void LinkToCampaign(Campaign c) {
        _campaign = c;
    }

    /// <summary>
    /// Target slots 0 to Count are gaps among the regular levels, counted before removal, and
    /// Count+1 is the egg slot; a levelIndex of -1 names the egg. Examples with [a, b, c] and egg
    /// e: MoveLevel(0, 4) gives [b, c, e] with egg a, and MoveLevel(-1, 1) gives [a, e, b] with egg
    /// c.
    /// </summary>
    public void MoveLevel(int levelIndex, int targetIndex) {
        if (targetIndex == _levelIdentifiers.Count() + 1) {
            var levelName = _levelIdentifiers[levelIndex];
            RemoveLevel(levelIndex);
            AddLevel(_eggLevelInfo.level.name);
            SetEggLevel(levelName);
        } else if (levelIndex == -1) {
            _levelIdentifiers.Insert(targetIndex, _eggLevelInfo.level.name);
            SetEggLevel(_levelIdentifiers.Last());
            RemoveLevel(_levelIdentifiers.Count() - 1);
        } else {
            var identifier = _levelIdentifiers[levelIndex];
            // A forward move inserts one place earlier because the removal shifted later items
            // down: [a, b, c, d] with MoveLevel(0, 3) gives [b, c, a, d].
            if (targetIndex <= levelIndex) {
                _levelIdentifiers.RemoveAt(levelIndex);
                _levelIdentifiers.Insert(targetIndex, identifier);
            } else {
                _levelIdentifiers.RemoveAt(levelIndex);
                _levelIdentifiers.Insert(targetIndex - 1, identifier);
            }
        }

        _levelsCache = null;
        Dirty(true);
    }

    public void RemoveLevel(int levelIndex) {
        _levelIdentifiers.RemoveAt(levelIndex);
        _levelsCache = null;
        Dirty(true);
    }

    /// <summary>
    /// Removing the egg promotes the last regular level into the egg slot, so [a, b, c] with egg e
    /// becomes [a, b] with egg c. _eggLevelInfo is cleared first so that AddLevelAt does not push
    /// the old egg back into the list.
    /// </summary>
    public void RemoveLevel(string levelName) {
        if (_levelIdentifiers.Contains(levelName)) {
            _levelIdentifiers.Remove(levelName);
            _levelsCache = null;
        } else if (_eggLevelInfo != null && _eggLevelInfo.level.name == levelName) {
            _eggLevelInfo = null;
            var identifier = _levelIdentifiers.Last();
            RemoveLevel(identifier);
            AddLevelAt(_levelIdentifiers.Count(), identifier);
        }

        Dirty(true);
    }

    /// <summary>
    /// Renames only the first regular level with that identifier; the egg is not checked. The loop
    /// bound reads levels, which loads every level if none are cached.
    /// </summary>
    public void RenameLevel(string levelName, string s) {
        for (int i = 0; i < levels.Count; i++) {
            if (_levelIdentifiers[i] == levelName) {
                _levelIdentifiers[i] = s;
                _levelsCache = null;
                Dirty(true);
                break;
            }
        }
    }

    /// <summary>
    /// Builds a fresh EggLevelInfo, so starsRequired falls back to 0 and any cached Level is
    /// dropped.
    /// </summary>
    void SetEggLevel(string levelName) {
        _eggLevelInfo = new EggLevelInfo();
        _eggLevelInfo._levelIdentifier = levelName;
        _eggLevelInfo._owningWorld = this;
    }

    public void UpdateLevel(int index, string levelName) {
        _levelIdentifiers[index] = levelName;
        _levelsCache = null;
        Dirty(true);
    }
    #endregion

    /// <summary>
    /// Combines flags for this world's bundle and the next one's: None adds nothing, Download adds
    /// the matching download flag, and any other action adds Other. A last world has no next bundle
    /// and is given WaitForUpdate, which reaches the default branch and adds Other.
    /// </summary>
    private WorldAccessRequirements GetWorldAccessRequirements() {
        var result = WorldAccessRequirements.None;

        var myBundle = ContentManager.instance.GetRequiredActionForBundle(this.bundleName);
        var nextBundle = (nextWorld != null) ? ContentManager.instance.GetRequiredActionForBundle(nextWorld.bundleName) : BundleAccessRequiredAction.WaitForUpdate;

        switch (myBundle) {
            case BundleAccessRequiredAction.None:
                break;
            case BundleAccessRequiredAction.Download:
                result |= WorldAccessRequirements.DownloadWorldBundle;
                break;
            default:
                result |= WorldAccessRequirements.Other;
                break;
        }

        switch (nextBundle) {
            case BundleAccessRequiredAction.None:
                break;
            case BundleAccessRequiredAction.Download:
                result |= WorldAccessRequirements.DownloadNextWorldBundle;
                break;
            default:
                result |= WorldAccessRequirements.Other;
                break;
        }


        return result;
    }
}
