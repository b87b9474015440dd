/*
 * Level data loaded from levels/<name>.json. Its position, display number and next or previous
 * level all come from the owning world's levels list and egg level. When cachesLevels is on,
 * LoadLevel shares one instance per level name, and UpdateLevel copies edited data into that
 * shared instance. The world link is set by LoadLevel, AttachToWorld or LinkToWorld.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Level : DBItem
{
    /// <summary>
    /// When true, LoadLevel reuses one instance per level name across all worlds.
    /// </summary>
    public static bool cachesLevels = false;
    
    public bool isPeak;
    public bool isTimed;
    
    public int columns;
    public int rows;
    
    public int minDrop;
    public int maxDrop;
    public List<int> initialDrops;
    
    public List<LevelDifficultySetting> difficulties;
    public bool combosAreDisabled;
    
    public string overrideBackground;
    
    public string tutorial;
    public string ftueSequence;
    
    public List<LevelItemSetting> items;
    public List<LevelSpaceMechanic> spaceMechanics;
    public List<SerializableTypedReference> regions;
    public List<LevelObjective> objectives;
    public List<LevelFreePowerup> freePowerups;

    internal World _world;
    
    /// <summary>
    /// Keyed by level name and created on the first cached load.
    /// </summary>
    private static Dictionary<string, Level> _loadedLevels;

    public static Level introLevel
    {
        get { return World.introWorld.levels[0]; }
    }

    public static Level firstLevel
    {
        get { return World.firstWorld.levels[0]; }
    }

    public World world
    {
        get { return _world; }
    }

    public int indexInWorld
    {
        get { return _world.levels.IndexOf(this); }
    }

    /// <summary>
    /// Reference comparison against the world's egg level.
    /// </summary>
    public bool isEggLevel
    {
        get { return _world.eggLevelInfo.level == this; }
    }

    /// <summary>
    /// In a world with 4 regular levels, the egg level displays 5 and levels[2] displays 3.
    /// </summary>
    public int displayNumber
    {
        get { return isEggLevel ? _world.levels.Count() + 1 : indexInWorld + 1; }
    }

    /// <summary>
    /// The last regular level leads to the egg level, and the egg level leads to null, which ends
    /// the world.
    /// </summary>
    public Level nextLevel {
        get {
            if (isEggLevel) {
                return null;
            }

            var i = indexInWorld + 1;
            return i < _world.levels.Count ? _world.levels[i] : _world.eggLevelInfo.level;
        }
    }

    /// <summary>
    /// The egg level steps back to the last regular level, and index 0 returns null.
    /// </summary>
    public Level previousLevel {
        get {
            if (isEggLevel) {
                return _world.levels.Last();
            }
            var i = indexInWorld - 1;
            return i >= 0 ? _world.levels[i] : null;
        }
    }

    public LevelState levelState {
        get { return PlayerProgress.instance.GetLevelState(new LevelReference(this)); }
    }

    public LevelReference levelReference
    {
        get { return new LevelReference(this); }
    }

    /// <summary>
    /// Defaults are a 5 by 5 board, drops from 1 to 3, and three empty difficulty settings.
    /// </summary>
    public Level() {
        name = "New Level";
        isPeak = false;
        isTimed = false;
        columns = 5;
        rows = 5;
        minDrop = 1;
        maxDrop = 3;
        initialDrops = new List<int>();
        difficulties = new List<LevelDifficultySetting>() {
            new LevelDifficultySetting(),
            new LevelDifficultySetting(),
            new LevelDifficultySetting()
        };
        combosAreDisabled = false;
        overrideBackground = string.Empty;
        tutorial = string.Empty;
        ftueSequence = string.Empty;
        items = new List<LevelItemSetting>();
        spaceMechanics = new List<LevelSpaceMechanic>();
        regions = new List<SerializableTypedReference>();
        objectives = new List<LevelObjective>();
        freePowerups = new List<LevelFreePowerup>();
    }

    internal static Level LoadLevel(World owningWorld, string levelName)
    {
        Level level;
        if (cachesLevels) {
            if (_loadedLevels == null) {
                _loadedLevels = new Dictionary<string, Level>();
            }

            // A cached instance is moved to owningWorld, so a name loaded by two worlds ends up
            // pointing at whichever world loaded it last.
            if (_loadedLevels.TryGetValue(levelName, out level)) {
                level._world = owningWorld;
                return level;
            }
        }

        var json = ContentManager.instance.GetTextForFile("levels/" + levelName + ".json");
        level = JsonUtility.FromJson<Level>(json);
        level.name = levelName;
        level._world = owningWorld;
        
        if (cachesLevels)
        {
            _loadedLevels.Add(levelName, level);
        }
        
        return level;
    }

    /// <summary>
    /// Does nothing when caching is off or the name was never loaded. Otherwise holders of the
    /// cached instance see the new data.
    /// </summary>
    internal static void UpdateLevel(Level level)
    {
        Level cachedLevel;
        if (_loadedLevels != null && _loadedLevels.TryGetValue(level.name, out cachedLevel))
        {
            cachedLevel.ReplaceWith(level);
        }
    }

    internal static void AttachToWorld(World owningWorld, Level level)
    {
        level._world = owningWorld;
    }

    /// <summary>
    /// Assigns list references rather than copying them, and leaves _world unchanged.
    /// </summary>
    private void ReplaceWith(Level level)
    {
        name = level.name;
        isPeak = level.isPeak;
        isTimed = level.isTimed;
        columns = level.columns;
        rows = level.rows;
        minDrop = level.minDrop;
        maxDrop = level.maxDrop;
        initialDrops = level.initialDrops;
        difficulties = level.difficulties;
        combosAreDisabled = level.combosAreDisabled;
        overrideBackground = level.overrideBackground;
        tutorial = level.tutorial;
        ftueSequence = level.ftueSequence;
        items = level.items;
        spaceMechanics = level.spaceMechanics;
        regions = level.regions;
        objectives = level.objectives;
        freePowerups = level.freePowerups;
    }

    public override void Dirty(bool yes)
    {
        base.Dirty(yes);
    }

    public void LinkToWorld(World world)
    {
        _world = world;
    }

    public string UserFriendlyName() {
        return string.Format("{0}-{1}", world != null ? world.name : "?", world != null ? displayNumber.ToString() : "?");
    }

    public override string ToString() {
        // Uses 0 for both numbers when there is no world, whereas UserFriendlyName uses "?".
        return string.Format("Level {0}-{1}", world != null ? world.displayNumber : 0, world != null ? displayNumber : 0);
    }
}
