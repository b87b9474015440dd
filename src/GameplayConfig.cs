/*
 * Holds the game's tuning data and prefabs as Inspector fields and exposes them read-only through
 * a static instance. OnEnable points that instance at this component and builds a lookup from each
 * board mechanic type to its prefab. GetPrefab reads that lookup and warns when a type has no
 * usable prefab. Other code reaches settings through GameplayConfig.instance, so a component must
 * be enabled before those reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameplayConfig : MonoBehaviour
{

    /// <summary>
    /// Set only in OnEnable and not cleared when the component is disabled.
    /// </summary>
    private static GameplayConfig _instance;

    /// <summary>
    /// Header attributes only group these fields in the Inspector and have no effect at runtime.
    /// </summary>
    [SerializeField][Header("Board Items")]
    private ItemDropWeightTable _itemDropWeightTable;

    [SerializeField]
    private ItemScoreSettings _itemScoring;

    [SerializeField]
    private ItemGravitySettings _gravitySettings;

    [SerializeField]
    private ItemSelectionSettings _selectionsSettings;

    [SerializeField][Header("General Mechanic Settings")]
    private MechanicSettings _mechanicSettings;

    [SerializeField][Header("Board Mechanics")]
    private GameObject _breakablePrefab;

    [SerializeField]
    private GameObject _blockerPrefab;

    [SerializeField]
    private GameObject _catcherPrefab;

    [SerializeField]
    private GameObject _clearablePrefab;

    [SerializeField]
    private GameObject _collectorPrefab;

    [SerializeField]
    private CollectorSettings _collectorSettings;

    [SerializeField]
    private GameObject _hoarderPrefab;

    [SerializeField]
    private GameObject _spacerPrefab;

    [SerializeField][Header("UI Settings")]
    private ScoreDisplaySettings _scoreDisplaySettings;

    [SerializeField]
    private ObjectivesDisplaySettings _objectiveDisplaySettings;

    [SerializeField]
    private MovesDisplaySettings _movesDisplaySettings;

    [SerializeField]
    private GameObject _objectiveCompletePrefab;

    [SerializeField]
    private GameObject _newGemTrailPrefab;

    [SerializeField]
    private GameObject _bigMatchTrailPrefab;

    [SerializeField]
    private IntroGoalSettings _introGoalSettings;

    [SerializeField]
    private FailHintSettings _failHintSettings;

    [SerializeField][Header("Misc")]
    private PowerupSettings _powerupSettings;

    [SerializeField]
    private HintSettings _hintSettings;

    /// <summary>
    /// Filled in OnEnable with seven entries, one per mechanic prefab field above; mechanic types
    /// not added there have no prefab.
    /// </summary>
    private Dictionary<MechanicType, GameObject> _mechanicPrefabs = new Dictionary<MechanicType, GameObject>();

    /// <summary>
    /// Returns the most recently enabled GameplayConfig, or null until one has been enabled.
    /// </summary>
    public static GameplayConfig instance
    {
        get { return _instance; }
    }

    public ItemDropWeightTable itemDropWeightTable
    {
        get { return _itemDropWeightTable; }
    }

    public ItemScoreSettings itemScoring
    {
        get { return _itemScoring; }
    }

    public ItemGravitySettings gravitySettings
    {
        get { return _gravitySettings; }
    }

    public ItemSelectionSettings selectionSettings
    {
        get { return _selectionsSettings; }
    }

    public MechanicSettings mechanicSettings
    {
        get { return _mechanicSettings; }
    }

    public CollectorSettings collectorSettings
    {
        get { return _collectorSettings; }
    }

    public ScoreDisplaySettings scoreDisplaySettings
    {
        get { return _scoreDisplaySettings; }
    }

    public ObjectivesDisplaySettings objectiveDisplaySettings
    {
        get { return _objectiveDisplaySettings; }
    }

    public MovesDisplaySettings movesDisplaySettings
    {
        get { return _movesDisplaySettings; }
    }

    public GameObject objectiveCompletePrefab
    {
        get { return _objectiveCompletePrefab; }
    }

    public GameObject newGemTrailPrefab
    {
        get { return _newGemTrailPrefab; }
    }

    public GameObject bigMatchTrailPrefab
    {
        get { return _bigMatchTrailPrefab; }
    }

    public IntroGoalSettings introGoalSettings
    {
        get { return _introGoalSettings; }
    }

    public FailHintSettings failHintSettings
    {
        get { return _failHintSettings; }
    }

    public PowerupSettings powerupSettings
    {
        get { return _powerupSettings; }
    }

    public HintSettings hintSettings
    {
        get { return _hintSettings; }
    }

    void OnEnable()
    {
        _instance = this;
        // A prefab field left unassigned in the Inspector still gets an entry holding null, which
        // GetPrefab treats the same as a type with no entry.
        _mechanicPrefabs.Add( MechanicType.Breakable, _breakablePrefab );
        _mechanicPrefabs.Add( MechanicType.Blocker, _blockerPrefab );
        _mechanicPrefabs.Add( MechanicType.Catcher, _catcherPrefab );
        _mechanicPrefabs.Add( MechanicType.Clearable, _clearablePrefab );
        _mechanicPrefabs.Add( MechanicType.Collector, _collectorPrefab );
        _mechanicPrefabs.Add( MechanicType.Hoarder, _hoarderPrefab );    
        _mechanicPrefabs.Add( MechanicType.Spacer, _spacerPrefab );         
    }

    public GameObject GetPrefab( MechanicType mechanicType )
    {
        GameObject prefab = null;

        // TryGetValue leaves prefab null when the key is absent, so a missing type and a
        // null-valued entry both reach the warning below and both return null.
        _mechanicPrefabs.TryGetValue( mechanicType, out prefab );

        if( prefab == null )
        {
            Debug.LogWarning( "Could not find prefab for SpaceMechanicType: " + mechanicType );
        }

        return prefab;
    }
}
