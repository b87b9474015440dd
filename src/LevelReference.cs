/*
 * Serializable pointer to a level, stored as world reference, level index and egg flag under short
 * serialized names. It resolves the level again on each read.
 */
using UnityEngine;

[System.Serializable]
public class LevelReference
{
    public bool isEggLevel
    {
        get { return _isEggLevel; }
    }

    public int levelIndex
    {
        get { return _levelIndex; }
    }

    public WorldReference worldReference
    {
        get { return _worldReference; }
    }

    public Level level
    {
        // Egg levels resolve through the world's egg level info; other levels resolve by index.
        get { return isEggLevel ? _worldReference.world.eggLevelInfo.level : _worldReference.world.levels[_levelIndex]; }
    }

    [SerializeField, SerializedName("EGG")]
    private bool _isEggLevel;

    [SerializeField, SerializedName("LI")]
    private int _levelIndex;

    [SerializeField, SerializedName("WREF")]
    private WorldReference _worldReference;

    private LevelReference() { }

    public LevelReference(Level level)
    {
        _isEggLevel = level.isEggLevel;
        // Stores indexInWorld, which is the level's IndexOf in the world's levels list.
        _levelIndex = level.indexInWorld;
        _worldReference = new WorldReference(level.world);
    }

    public override bool Equals(object obj)
    {
        LevelReference other = obj as LevelReference;
        // Equality and hashing use only the level index and world reference, not the egg flag.
        return other != null 
            && other._levelIndex == _levelIndex && other._worldReference.Equals(_worldReference);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Combines the two fields with the common 17 and 23 multiply-add hash; unchecked lets
            // it wrap on overflow.
            int hash = 17;
            hash = hash * 23 + this._levelIndex.GetHashCode();
            hash = hash * 23 + this._worldReference.GetHashCode();

            return hash;
        }
    }
}
