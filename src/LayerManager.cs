/*
 * Assigns contiguous blocks of sorting orders to GameObjects, grouped by an integer layer id. Each
 * managed object gets a Range whose block size comes from the LayerSortingHelper it must carry,
 * and each layer id maps to a Layer that lists its ranges in draw order. Adds and inserts only
 * change list positions; orders are written to the objects only when a Layer updates, either
 * through updateLayerImmediately or UpdateLayer. The object-to-range map and the layer lists must
 * stay in step, so every mutator removes an object from both before placing it again.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Hatched;

public class LayerManager : MonoBehaviour, ISerializationCallbackReceiver
{
	#region local variables

	/// <summary>
	/// Set in Awake; the last manager to wake becomes the instance.
	/// </summary>
	private static LayerManager _instance;

	private const bool LOG_APPLIED_ORDERS = false;

	[SerializeField, ReadOnly] private List<Layer> _layersList;
	[SerializeField, ReadOnly] private List<Range> _rangesList;

	/// <summary>
	/// Layers are created lazily by GetOrCreateLayer the first time an id is used.
	/// </summary>
	private Dictionary<int, Layer> _layers = new Dictionary<int, Layer>();
	/// <summary>
	/// The one place that decides whether an object is managed; GetRange returns null for objects
	/// missing from it.
	/// </summary>
	private Dictionary<GameObject, Range> _ranges = new Dictionary<GameObject, Range>();

	#endregion


	#region accessors

	public static LayerManager instance
	{
		get{ return _instance; }
	}

	#endregion


	#region instantiation

	void Awake()
	{
	    _instance = this;
	}

	#endregion


	#region public lifecycle methods

    public void AddObject( GameObject obj, int layerId, bool updateLayerImmediately = false )
    {
        // An existing range is reused so its helper lookup is not repeated.
        Range range = GetRange( obj );
        if( range == null )
        {
            range = new Range( obj, layerId );
        } 
        else
        {
            // Removal must run while range.layerId still names the old layer, since RemoveObject
            // looks the layer up by that id; switching first would remove from the wrong list.
            RemoveObject( obj );
             if( range.layerId != layerId )
                range.SwitchLayers( layerId );
        }

        _ranges.Add( obj, range );

        Layer layer = GetOrCreateLayer( layerId );
        // Appending places the object after everything already in the layer, so re-adding an
        // object moves it to the end.
        layer.Add( range );

        if( updateLayerImmediately )
        {
            layer.Update();
        }
    }

    /// <summary>
    /// Unregisters every object in a layer and empties it; the objects keep the sorting orders last
    /// applied to them.
    /// </summary>
    public void ClearLayer( int layerId ) 
    {
    	Layer layer = GetOrCreateLayer( layerId );
        // Entries are removed from the map while the list is still filled, because Clear empties
        // it afterwards.
        var ranges = layer.ranges;
        for( int i = 0; i < ranges.Count; i++ )
            _ranges.Remove( ranges[ i ].obj );
        layer.Clear();
    }

    public bool GetIsManaged( GameObject obj )
    {
        Range range = GetRange( obj );
        return ( range != null );
    }

    public int GetLayerId( GameObject obj )
    {
        var range = GetRange( obj );
        if( range == null )
            throw new System.Exception( "LayerManager could not retrieve the layerId of GameObject '" + obj.name + "' as it does not appear to be managed." );
        return range.layerId;
    }

    /// <summary>
    /// Returns the neighbour in list order, or null when obj is first in its layer.
    /// </summary>
    public GameObject GetObjectBefore( GameObject obj )
    {
        var range = GetRange( obj );
        if( range == null )
            throw new System.Exception( "LayerManager could not get the object before GameObject '" + obj.name + "' as it does not appear to be managed." );
        var layer = _layers[ range.layerId ];
        int i = layer.ranges.IndexOf ( range );
        return ( i > 0 ) ? layer.ranges[ i - 1 ].obj : null;
    }

    public bool IsBefore( GameObject objBefore, GameObject objAfter )
    {
        Range rangeBefore = GetRange( objBefore );
        Range rangeAfter = GetRange( objAfter );
        // Compares target ranges from the last Add or Update, so inserts that have not been
        // updated yet are not reflected.
        return ( rangeBefore.targetMax <= rangeAfter.targetMin );
    }

    /// <summary>
    /// Puts objAfter into objBefore's layer directly after it; objBefore must already be managed.
    /// </summary>
    public void InsertAfter( GameObject objBefore, GameObject objAfter, bool updateLayerImmediately = false )
    {
        Range rangeBefore = GetRange( objBefore );
        if( rangeBefore == null )
        {
            throw new Exception( "LayerManager could not insert after '" + objBefore.name + "' as it does not appear to be managed." );
        }

        Range rangeAfter = GetRange( objAfter );
        if( rangeAfter == null )
        {
            rangeAfter = new Range( objAfter, rangeBefore.layerId );
        }
        else
        {
            // An already managed objAfter is taken out first so it is never listed twice, then
            // moved to objBefore's layer.
            RemoveObject( objAfter );
            rangeAfter.SwitchLayers( rangeBefore.layerId );
        }

        _ranges.Add( objAfter, rangeAfter );

        Layer layer = GetOrCreateLayer( rangeBefore.layerId );
        // Insertion sets no target range; the new neighbour gets real orders only on the next
        // layer Update.
        layer.InsertAfter( rangeBefore, rangeAfter );

        if( updateLayerImmediately )
        {
            layer.Update();
        }
    }

    /// <summary>
    /// Puts objBefore into objAfter's layer directly ahead of it; objAfter must already be managed.
    /// </summary>
    public void InsertBefore( GameObject objBefore, GameObject objAfter, bool updateLayerImmediately = false )
    {
        Range rangeAfter = GetRange( objAfter );
        if( rangeAfter == null )
        {
            throw new Exception( "LayerManager could not insert before '" + objAfter.name + "' as it does not appear to be managed." );
        }

        Range rangeBefore = GetRange( objBefore);
        if( rangeBefore == null )
        {
            rangeBefore = new Range( objBefore, rangeAfter.layerId );
        }
        else
        {
            // As in InsertAfter, removal comes before the layer switch so the old layer is found
            // by the old id.
            RemoveObject( objBefore );
            rangeBefore.SwitchLayers( rangeAfter.layerId );
        }

        _ranges.Add( objBefore, rangeBefore );

        Layer layer = GetOrCreateLayer( rangeAfter.layerId );
        layer.InsertBefore( rangeBefore, rangeAfter );

        if( updateLayerImmediately )
        {
            layer.Update();
        }
    }

    /// <summary>
    /// Removes the object if the manager is currently managing the provided object.
    /// </summary>
    /// <param name="obj">Object.</param>
    public void RemoveIfManaged( GameObject obj )
    {
        if( GetRange( obj ) != null )
            RemoveObject( obj );
    }

    /// <summary>
    /// Removes the object from the manager.
    /// </summary>
    /// <param name="obj">Object.</param>
    public void RemoveObject( GameObject obj )
    {
        Range range = GetRange( obj );
        if( range == null )
            throw new Exception( "LayerManager could not remove '" + obj.name + "' as it does not appear to be managed." );
        // Remaining ranges keep their old orders, leaving a gap until the layer is updated.
        _ranges.Remove( obj );

        Layer layer =  _layers[ range.layerId ];
        layer.Remove( range );
    }

    /// <summary>
    /// Using the specified obj, get the obj's current layer and update it for any adds or removals
    /// </summary>
    /// <param name="obj">Object.</param>
    public void UpdateLayer( GameObject obj ) 
    {
        // Unmanaged objects, or layers with no entry, are ignored without error.
        Range range = GetRange( obj );
        Layer layer = null;
        if( range != null && _layers.TryGetValue( range.layerId, out layer ) )
        {
            layer.Update();
        }
    }

    /// <summary>
    /// Updates the objects in specified layer.
    /// </summary>
    /// <param name="layerId">Layer identifier.</param>
    public void UpdateLayer( int layerId )
    {
        Layer layer = null;
        if( _layers.TryGetValue( layerId, out layer ) )
        {
            layer.Update();
        }
    }

    #endregion


    #region private methods

    private Layer GetOrCreateLayer( int layerId )
    {
        Layer layer = null;
        if( !_layers.TryGetValue( layerId, out layer ) )
        {
            layer = new Layer();
            _layers.Add( layerId, layer );
        }

        return layer;
    }

    /// <summary>
    /// TryGetValue leaves range null when obj is absent, which callers treat as unmanaged.
    /// </summary>
    private Range GetRange( GameObject obj )
    {
        Range range = null;
        _ranges.TryGetValue( obj, out range );
        return range;
    }
    
    #endregion


    #region ISerializationCallbackReceiver

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
    }
    #endregion



    /// <summary>
    /// Range of orders managed by LayerManager.
    /// </summary>
    [Serializable] 
    private class Range
    {
        #region local variables

        [SerializeField] private GameObject _obj;
        [SerializeField] private int _layerId;
        [SerializeField] private int _targetMin;
        [SerializeField] private int _targetMax;

        /// <summary>
        /// Supplies the block size and receives the sorting layer and orders; it is not serialized.
        /// </summary>
        private LayerSortingHelper _sortingHelper;

        #endregion


        #region instantiation

        /// <summary>
        /// Applies the sorting layer straight away, but the sorting orders wait for ApplyOrders.
        /// </summary>
        public Range( GameObject obj, int layerId )
        {
            _obj = obj;
            _layerId = layerId;

            // Every managed object needs a LayerSortingHelper; without one, construction throws
            // and the object is never registered.
            if( ! obj.TryGetComponent<LayerSortingHelper>( out _sortingHelper ) )
                throw new Exception( "LayerManager could not find a LayerSortingHelper component on GameObject: " + obj.name );
            _sortingHelper.SetSortingLayer( _layerId );
        }

        #endregion


        #region accessors

        public int size
        {
            get{ return _sortingHelper.rangeSize; }
        }

        public GameObject obj
        {
            get{ return _obj; }
        }

        public int layerId
        {
            get{ return _layerId; }
        }

        public int targetMin
        {
            get{ return _targetMin; }
        }

        public int targetMax
        {
            get{ return _targetMax; }
        }

        #endregion


        #region internal lifecycle methods

        /// <summary>
        /// The block spans size orders starting at minOrder; with size 4 and minOrder 10 it covers
        /// 10 to 13.
        /// </summary>
        internal void SetTargetRange( int minOrder )
        {
            _targetMin = minOrder;
            _targetMax = minOrder + size - 1;
        }
            
        internal void SwitchLayers( int newLayerId )
        {
            _layerId = newLayerId;
            _sortingHelper.SetSortingLayer( _layerId );
        }

        #endregion


        /// <summary>
        /// Writes the target block to the object through its helper; this is the only step that
        /// changes what is drawn.
        /// </summary>
        internal void ApplyOrders()
        {
            _sortingHelper.SetSortingOrders( _targetMin );
        }
    }

    /// <summary>
    /// Layer that keeps track of a sorted list of ranges.
    /// </summary>
    [Serializable] 
    private class Layer
    {
        #region local variables

        [SerializeField, ReadOnly] private List<Range> _ranges = new List<Range>();

        #endregion


        #region accessors

        /// <summary>
        /// -1 for an empty layer, so the first Add starts at order 0.
        /// </summary>
        public int topOrder
        {
            get { 
                var range = _ranges.LastOrDefault();
                return ( range == null ) ? -1 : range.targetMax;
            }
        }

        public ReadOnlyCollection<Range> ranges
        {
            get{ return _ranges.AsReadOnly(); }
        }

        #endregion


        #region internal lifecycle methods

        /// <summary>
        /// Gives the new range a provisional block just above the current top; with an empty layer
        /// and size 3 that is 0 to 2, and a following size 2 gets 3 to 4.
        /// </summary>
        internal void Add( Range range )
        {
            range.SetTargetRange( topOrder + 1 );
            _ranges.Add( range );
        }

        internal void Clear()
        {
            _ranges.Clear();
        }

        internal void InsertAfter( Range rangeBefore, Range rangeAfter )
        {
            int index = _ranges.IndexOf( rangeBefore );
            // Inserted ranges shift later entries in the list, but nobody's target changes until
            // Update renumbers them.
            _ranges.Insert( index + 1, rangeAfter );
        }

        internal void InsertBefore( Range rangeBefore, Range rangeAfter )
        {
            int index = _ranges.IndexOf( rangeAfter );
            _ranges.Insert( index, rangeBefore );
        }

        internal void Remove( Range range )
        {
            _ranges.Remove( range );
        }

        /// <summary>
        /// Renumbers every range in list order from 0 with no gaps and applies the orders; sizes 3
        /// and 2 become 0 to 2 and 3 to 4.
        /// </summary>
        internal void Update()
        {
            int minOrder = 0;
            for( int i = 0; i < _ranges.Count; i++ )
            {
                Range range = _ranges[ i ];

                // Unity reports destroyed objects as null here; such a range keeps its old target
                // and takes up no orders, so later ranges close the gap.
                if( _ranges[ i ].obj == null )
                {
                    Debug.LogError( "LayerManager.Range GameObject is null, skipping it..." );
                    continue;
                }

                range.SetTargetRange( minOrder );
                range.ApplyOrders();

                minOrder += range.size;
            }
        }

        #endregion
    }
}
