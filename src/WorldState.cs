using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Tracks progress for a single <see cref="World"/>.
/// </summary>
[Serializable]
public class WorldState : ISerializationCallbackReceiver
{
    /// <summary>
    /// The <see cref="WorldReference"/> for the <see cref="World"/> that this <see cref="WorldState"/> tracks.
    /// </summary>
    public WorldReference worldReference { get { return _worldReference; } }

    /// <summary>
    /// Returns the stars needed to unlock the egg level for the <see cref="world"/> that this <see cref="WorldState"/> tracks.
    /// </summary>
    public int starsNeeded { get { return Mathf.Max( 0, world.eggLevelInfo.starsRequired - (
        ( Inventory.instance.GetCurrency(CurrencyType.EasyCompletion) as MultiSourcedCurrency ).GetTotalForSource(_worldReference, false) +
        ( Inventory.instance.GetCurrency(CurrencyType.MediumCompletion) as MultiSourcedCurrency ).GetTotalForSource(_worldReference, false) +
        ( Inventory.instance.GetCurrency(CurrencyType.HardCompletion) as MultiSourcedCurrency ).GetTotalForSource(_worldReference, false) ) ); } }

    /// <summary>
    /// Returns true if the egg level for the <see cref="world"/> that this <see cref="WorldState"/> tracks has been unlocked.
    /// </summary>
    public bool isEggLevelUnlocked { get { return starsNeeded == 0; } }

    /// <summary>
    /// Returns true if the egg level for the <see cref="world"/> that this <see cref="WorldState"/> tracks has been completed.
    /// </summary>
    public bool isComplete { get { return world.eggLevelInfo.level.levelState.completedDifficulty != Difficulty.None; } }

    /// <summary>
    /// Returns true if the <see cref="world"/> that this <see cref="WorldState"/> tracks has no previous world, or the previous world
    /// has been completed.
    /// </summary>
    public bool isAccessible
    {
        get
        {
            var previousWorld = world.previousWorld;
            // Depends on the previous world's egg level being completed, which chains back to the
            // first world.
            return previousWorld == null || previousWorld.worldState.isComplete;
        }
    }

    /// <summary>
    /// Returns true if at least one level in the <see cref="world"/> that this <see cref="WorldState"/> tracks has been visited.
    /// </summary>
    public bool hasBeenVisited { get { return _hasBeenVisited; } }

    /// <summary>
    /// Returns true if the dragon has landed in the <see cref="world"/> that this <see cref="WorldState"/> tracks.
    /// </summary>
    public bool hasDragonLanded
    {
        get { return _hasDragonLanded; }
    }

    public RepeaterState repeaterState
    {
        get { return _repeaterState; }
    }

    #region Public Methods

    public void DragonLanded()
    {
        _hasDragonLanded = true;
    }
    


    public void Visit()
    {
        _hasBeenVisited = true;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Dropped so that world resolves again from the reference that was just loaded.
        _worldCache = null;

        // Settings are attached only when the index is inside the campaign's world count.
        // Otherwise the saved repeater state is left without a setting.
        if ( _worldReference.worldIndex < _worldReference.campaignReference.campaign.worldCount )
        {
            // Saves without repeater data get a fresh state. Its progress starts from the current
            // time.
            if ( _repeaterState == null ) _repeaterState = new RepeaterState();
            _repeaterState.Initialize( _worldReference.world );
        }
    }

    #endregion

    #region Constructors

    public WorldState( WorldReference worldReference )
    {
        _worldReference = worldReference;
        _repeaterState = new RepeaterState();
        // The setting is not serialized, so it must be set here and again after every load.
        _repeaterState.Initialize( _worldReference.world );
    }

    #endregion

    #region WorldState Private Variables

    [SerializeField]
    [SerializedName("WREF")]
    private WorldReference _worldReference;

    private World          _worldCache;
    public  World          world { get { return _worldCache ?? ( _worldCache = _worldReference.world ); } }

    [SerializeField]
    [SerializedName("VISIT")]
    private bool _hasBeenVisited;

    [SerializeField]
    [SerializedName("LANDED")]
    private bool _hasDragonLanded;

    [SerializeField]
    [SerializedName("RPT")]
    private RepeaterState _repeaterState;

    #endregion
}
