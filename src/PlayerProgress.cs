/*
 * Holds a player's saved progress as a lazily created singleton that Unity serializes. It keeps
 * per-level and per-world state lists, bought pack IDs, reached progress events, fail and session
 * counters, and claimed credit and request records. Level and world states are created on first
 * lookup and kept both in a serialized list and in a dictionary cache built from that list. The
 * caches are cleared on Initialize and after loading, so they are rebuilt from the loaded lists.
 * Credits are queued, handed out one at a time by a coroutine, then reported to the backend, which
 * clears them locally and saves.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[Serializable]
public class PlayerProgress : ISerializationCallbackReceiver
{
    /// <summary>
    /// Identifies a claimed request by provider name plus provider ID. Equality compares both
    /// strings, so List.Contains and Remove in the claim methods can match a freshly built key
    /// against stored ones.
    /// </summary>
    [Serializable]
    private struct RequestID
    {
        public RequestID(string providerName, string providerID)
        {
            _requestProviderName = providerName;
            _requestProviderID   = providerID;
        }

        public string requestProviderName
        {
            get { return _requestProviderName; }
        }

        public string requestProviderID
        {
            get { return _requestProviderID; }
        }

        [SerializeField]
        [SerializedName("RPN")]
        private string _requestProviderName;

        [SerializeField]
        [SerializedName("RPID")]
        private string _requestProviderID;

        public override bool Equals(object obj)
        {
            if ( !( obj is RequestID ) ) return false;

            RequestID obj_rqID = ( RequestID )obj;
            return obj_rqID.requestProviderName == requestProviderName && obj_rqID.requestProviderID == requestProviderID;
        }

        public override int GetHashCode()
        {
            // Combines both string hashes, e.g. hashes 3 and 5 give 3*17+5 = 56, while swapped
            // fields give 5*17+3 = 88.
            return _requestProviderName.GetHashCode() * 17 + _requestProviderID.GetHashCode();
        }
    }

    private static PlayerProgress _instance;

    public static PlayerProgress instance
    {
        // Created on first access with the empty constructor. The level and world state lists have
        // no initializer, so they stay null until Initialize runs or a load fills them.
        get { return _instance ?? (_instance = new PlayerProgress()); }
    }

    public string uid
    {
        get
        {
            // Prefers the backend's UID once it has been retrieved and copies it into the
            // serialized field, so a saved UID is used only until then. Returns "n/a" when neither
            // exists.
            if ( Main.instance.backendManager.isUIDRetrieved ) _uid = Main.instance.backendManager.uid;
            return _uid ?? "n/a";
        }
    }

    public HatchedScene lastSavedScene
    {
        get { return _lastSavedScene; }
    }

    [SerializedName("EMAIL")]
    public string userEmailAddress = string.Empty;

    [SerializeField]
    [SerializedName("UID")]
    private string _uid;

    [SerializeField]
    [SerializedName("CV")]
    private string _clientVersion;

    [SerializeField]
    [SerializedName("SCENE")]
    private HatchedScene _lastSavedScene;

    [SerializeField]
    [SerializedName("LS")]
    private List<LevelState> _levelStates;

    /// <summary>
    /// Built lazily from _levelStates. GetLevelState adds to both so they stay in step, and the
    /// cache must be nulled whenever the list is replaced.
    /// </summary>
    private Dictionary<LevelReference, LevelState> _levelStateLookupCache;

    private Dictionary<LevelReference, LevelState> _levelStateLookup
    {
        // ToDictionary throws if the list holds two states with the same level reference.
        get { return _levelStateLookupCache ?? ( _levelStateLookupCache = _levelStates.ToDictionary( x => x.levelReference, x => x ) ); }
    }

    [SerializeField]
    [SerializedName("WS")]
    private List<WorldState> _worldStates;

    private Dictionary<WorldReference, WorldState> _worldStateLookupCache;

    private Dictionary<WorldReference, WorldState> _worldStateLookup
    {
        get { return _worldStateLookupCache ?? ( _worldStateLookupCache = _worldStates.ToDictionary( x => x.worldReference, x => x ) ); }
    }

    [SerializeField]
    [SerializedName("PIDS")]
    private List<string> _purchasedStorePackIDs = new List<string>();

    [SerializeField]
    [SerializedName("SES")]
    private int _sessionCount;

    [SerializedName("INSTALL")]
    public bool hasTrackedInstallEvent;

    [SerializedName("INTRO")]
    public bool hasSeenIntro;

    [SerializedName("PLOC")]
    public LevelReference playerLocation;

    [SerializeField]
    [SerializedName("PROG")]
    private List<ProgressEvent> _progressEvents = new List<ProgressEvent>();

    [SerializeField]
    [SerializedName("GFAIL")]
    private int _globalFailCount;

    public int highestGemValueMade { get { return _highestGemValueMade; } }

    /// <summary>
    /// Only ever raises the stored value: with 8 stored, 5 leaves 8 and 12 stores 12.
    /// </summary>
    public void UpdateHighestGemValue( int value ) { _highestGemValueMade = Mathf.Max( _highestGemValueMade, value ); }

    public void ResetHighestGemValue() { _highestGemValueMade = 1; }

    public int globalFailCount { get { return _globalFailCount; } }

    [SerializeField]
    [SerializedName("CRED")]
    private List<int> _claimedCreditIds = new List<int>();
    /// <summary>
    /// Pending credits. This field is not serialized, so credits not yet consumed are absent from
    /// saved data. The HashSet drops a credit that is already queued.
    /// </summary>
    private HashSet<BackendCredit> _credits = new HashSet<BackendCredit>();
    public event Action onCreditsQueued;

    [SerializeField]
    [SerializedName("REQS")]
    private List<RequestID> _claimedRequests = new List<RequestID>();

    // if adding variables be sure to reset them in Initialize

    #region Public Methods

    public void Initialize()
    {
        // Resets to a fresh-game state. The lookup caches are nulled so the next lookup rebuilds
        // from the new empty lists instead of serving entries from the old ones.
        playerLocation           = new LevelReference( Level.firstLevel );
        _clientVersion           = Application.version;
        _levelStateLookupCache   = null;
        _worldStateLookupCache   = null;
        _levelStates             = new List<LevelState>();
        _worldStates             = new List<WorldState>();
        _progressEvents          = new List<ProgressEvent>();
        _lastSavedScene          = HatchedScene.None;
        _highestGemValueMade     = 1;
        hasSeenIntro             = false;
        userEmailAddress         = string.Empty;
    }

    /// <summary>
    /// Returns the existing state, or creates, stores and indexes a new one. Callers never get
    /// null, and each reference maps to a single state object.
    /// </summary>
    public LevelState GetLevelState( LevelReference levelReference )
    {
        if ( !_levelStateLookup.ContainsKey( levelReference ) )
        {
            var levelState = new LevelState( levelReference );
            _levelStates.Add( levelState );
            _levelStateLookup.Add( levelState.levelReference, levelState );
        }

        return _levelStateLookup[ levelReference ];
    }

    public WorldState GetWorldState( WorldReference worldReference )
    {
        if ( !_worldStateLookup.ContainsKey( worldReference ) )
        {
            var worldState = new WorldState( worldReference );
            _worldStates.Add( worldState );
            _worldStateLookup.Add( worldState.worldReference, worldState );
        }

        return _worldStateLookup[ worldReference ];
    }

    public bool HasProgressEvent( ProgressEvent progressEvent )
    {
        return _progressEvents.Contains( progressEvent );
    }

    /// <summary>
    /// Compares only completed-level counts, so equal counts return false.
    /// </summary>
    public bool IsFurtherAhead( PlayerProgress other )
    {
        return completedLevels > other.completedLevels;
    }

    public int completedLevels
    {
        // Counts level states whose completed difficulty is anything but None. Returns 0 before
        // any list exists.
        get { return _levelStates == null ? 0 : _levelStates.Where( x => !( x.completedDifficulty == Difficulty.None ) ).Count(); }
    }

    /// <summary>
    /// Cache for furthestLevelInCoreCampaign, keyed only by how many core levels were complete when
    /// it was computed. A count of -1 means it has never been computed.
    /// </summary>
    private Level _furthestLevelCache;
    private int   _furthestLevelCacheCompletedLevelCounts = -1;

    public Level furthestLevelInCoreCampaign
    {
        get
        {
            if ( _levelStates == null || _levelStates.Count <= 0 ) return null;
            var sortedCompletedLevels = _levelStates.Where( x => x.levelReference.level.world.campaign == Campaign.coreCampaign )
                                                    .Where( x => !( x.completedDifficulty == Difficulty.None ) )
                                                    .Select( x => x.levelReference.level ).ToList();
            
            // The completed list is rebuilt on every read; only the sort and cache update are
            // skipped when the count matches the last one.
            bool hasEmptyCache     = _furthestLevelCache == null && _furthestLevelCacheCompletedLevelCounts == -1;
            bool completedDidShift = sortedCompletedLevels.Count != _furthestLevelCacheCompletedLevelCounts;
            if ( hasEmptyCache || completedDidShift )
            {
                sortedCompletedLevels.Sort( ( x, y ) =>
                {
                    // Orders by world index in the campaign, then by level index in the world, so
                    // the last element is the furthest: world 2 level 0 sorts after world 1 level
                    // 9.
                    int wDiff = x.world.indexInCampaign - y.world.indexInCampaign, lDiff = x.indexInWorld - y.indexInWorld;
                    return wDiff == 0 ? lDiff : wDiff;
                } );
                // LastOrDefault gives null when no core level is complete, and that null is cached
                // with a count of 0.
                _furthestLevelCache                    = sortedCompletedLevels.LastOrDefault();
                _furthestLevelCacheCompletedLevelCounts = sortedCompletedLevels.Count;
            }

            return _furthestLevelCache;
        }
    }

    public IEnumerable<World> accessibleWorlds
    {
        // Takes worlds from the special, core and weekly campaigns in that order and keeps those
        // whose world state is accessible. Distinct drops a world listed by more than one
        // campaign.
        get { return Campaign.specialCampaign.worlds.Concat( Campaign.coreCampaign.worlds ).Concat( Campaign.weeklyCampaign.worlds ).Where( x => x.worldState.isAccessible ).Distinct(); }
    }

    public void IncrementSession()
    {
        _sessionCount++;
    }

    /// <summary>
    /// True for 0 or 1 recorded sessions, so it relies on IncrementSession having been called for
    /// the current session.
    /// </summary>
    public bool isFirstSession { get { return _sessionCount <= 1; } }

    /// <summary>
    /// Raises the global counter and the level's own fail count together; ClearFailCount zeroes
    /// both.
    /// </summary>
    public void LevelFailed( LevelReference levelRef )
    {
        _globalFailCount++;
        levelRef.level.levelState.Failed();
    }

    public void ClearFailCount( LevelReference levelRef )
    {
        _globalFailCount = 0;
        levelRef.level.levelState.ResetFailCount();
    }

    public void RecordStorePackPurchase( StorePack pack )
    {
        // The ID is added even if already present; HasPurchasedStorePack only tests for presence.
        _purchasedStorePackIDs.Add( pack.id );
    }

    public bool HasPurchasedStorePack( StorePack pack )
    {
        return _purchasedStorePackIDs.Contains( pack.id );
    }

    public void OnBeforeSerialize()
    {
        // Keeps the previous saved scene when the current one is None, so saving outside a tracked
        // scene does not erase it.
        var curScene = HatchedSceneExtensions.GetCurrentHatchedScene();

        if ( curScene != HatchedScene.None ) _lastSavedScene = curScene;

        var managerUID = Main.instance.backendManager.uid;
        // Overwrites the stored UID only with a non-empty backend value.
        _uid = !string.IsNullOrEmpty( managerUID ) ? managerUID : _uid;
    }

    public void OnAfterDeserialize()
    {
        // Drops the lookup caches so they are rebuilt from the lists just loaded, and stamps the
        // running app version over the loaded one.
        _levelStateLookupCache = null;
        _worldStateLookupCache = null;
        _clientVersion         = Application.version;

        var managerUID = Main.instance.backendManager.uid;
        _uid = !string.IsNullOrEmpty( managerUID ) ? managerUID : _uid;
    }

    public void ReceiveProgressEvent( ProgressEvent type )
    {
        // Each event is recorded once; a repeat returns before logging or saving.
        if ( _progressEvents.Contains( type ) ) return;

        _progressEvents.Add( type );

        Debug.Log( "Progression Event: " + type );

        // A new event is saved straight away.
        PersistentStore.instance.UpdateTrackedObject( this );
        PersistentStore.instance.WriteAll();
    }

    public void QueueCredits( IEnumerable<BackendCredit> credits )
    {
        foreach ( var credit in credits )
        {
            _credits.Add( credit );
        }

        // Fires when the input had any items, even if all of them were already queued.
        if ( credits.Any() && onCreditsQueued != null ) onCreditsQueued();
    }

    private bool _isConsumingCredits;

    public void ConsumeCredits( Action onComplete = null )
    {
        // A call made while a pass is running runs onComplete at once and returns. Credits queued
        // meanwhile are picked up because the running pass restarts itself when the queue is
        // non-empty at its end.
        if ( _isConsumingCredits )
        {
            if ( onComplete != null ) onComplete();
            return;
        }

        _isConsumingCredits = true;
        // When the coroutine ends, UpdateConsumedCredits reports the claimed IDs to the backend,
        // and onComplete runs after that succeeds.
        new Task( ConsumeCreditsCoroutine( () => UpdateConsumedCredits( onComplete ) ), true );
    }

    private IEnumerator ConsumeCreditsCoroutine( Action onComplete )
    {
        // Snapshots the queue and empties it, so credits queued during this pass wait for the
        // follow-up pass.
        var remainingCredits = new List<BackendCredit>( _credits );
        _credits.Clear();

        // Credits are given in ascending id order, e.g. 7, 3, 5 become 3, 5, 7.
        remainingCredits.Sort( ( x, y ) => x.id - y.id );

        while ( remainingCredits.Count > 0 )
        {
            var credit = remainingCredits[ 0 ];
            remainingCredits.RemoveAt( 0 );
            // Skips ids already claimed but not yet cleared by a backend update.
            if ( _claimedCreditIds.Contains( credit.id ) ) continue;

            bool creditGiven = false;
            credit.GiveCredit( () =>
            {
                // Records the id and saves before moving on, so a given credit stays recorded even
                // if the pass is cut short.
                _claimedCreditIds.Add( credit.id );

                PersistentStore.instance.UpdateTrackedObject( PlayerProgress.instance );
                PersistentStore.instance.WriteAll();

                creditGiven = true;
            } );

            // Waits until GiveCredit calls back, so credits are handed out one at a time.
            yield return new WaitUntil( () => creditGiven );
        }

        // The flag is cleared before checking the queue so the follow-up ConsumeCredits call
        // starts a new pass. That pass receives this pass's callback, which then runs only when it
        // finishes.
        _isConsumingCredits = false;
        if ( _credits.Count > 0 )
        {
            ConsumeCredits( onComplete );
            yield break;
        }

        if ( onComplete != null ) onComplete();
    }

    public void UpdateConsumedCredits( Action onComplete )
    {
        // Copies the claimed ids so that only the ids sent are removed on success; ids claimed
        // while the request is in flight remain for a later update.
        var claimingCredits = new List<int>( _claimedCreditIds );

        Main.instance.backendManager.UpdateClaimedCredits(
            claimingCredits, () =>
            {
                // On success, removes matching queued credits and the reported ids, then saves. On
                // failure nothing changes, so the ids remain for a later update.
                _credits.RemoveWhere( x => claimingCredits.Contains( x.id ) );
                _claimedCreditIds = _claimedCreditIds.Except( claimingCredits ).ToList();

                PersistentStore.instance.UpdateTrackedObject( PlayerProgress.instance );
                PersistentStore.instance.WriteAll();

                if ( onComplete != null ) onComplete();
            }, err => {} );
    }

    public void ClaimRequest( string providerName, string requestID )
    {
        RequestID id = new RequestID( providerName, requestID );

        // Adds only when no equal key exists, so each provider and ID pair appears once and
        // ClearClaimedRequest removes that single entry.
        if ( !_claimedRequests.Contains( id ) ) _claimedRequests.Add( id );
    }

    public bool HasClaimedRequest( string providerName, string requestID )
    {
        return _claimedRequests.Contains( new RequestID( providerName, requestID ) );
    }

    public void ClearClaimedRequest( string providerName, string requestID )
    {
        _claimedRequests.Remove( new RequestID( providerName, requestID ) );
    }

    #endregion

    #region Constructors

    public PlayerProgress()
    {
    }

    #endregion

    #region PlayerProgress Private Variables

    /// <summary>
    /// Starts at 1, the same floor that ResetHighestGemValue and Initialize return to.
    /// </summary>
    [SerializeField]
    [SerializedName("MXGV")]
    private int _highestGemValueMade = 1;

    #endregion
}
