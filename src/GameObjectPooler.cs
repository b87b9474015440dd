/*
 * Keeps named pools of inactive prefab copies that can be reused instead of instantiated each
 * time. A single instance, set in Awake, maps pool ids to Pool objects; each Pool parents its
 * copies under a container GameObject named after the id. Get hands out the first inactive copy
 * and grows the pool when all are active, so callers return an object by deactivating it.
 * Destroying a pool removes it from the map and destroys its copies and container.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectPooler : MonoBehaviour 
{
	#region class declaration

	private static GameObjectPooler _instance;

	/// <summary>
	/// Keys match each pool's container name, which DestroyPool(Pool) relies on to find the entry.
	/// </summary>
	private Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();
	
	#endregion


	#region accessors

	public static GameObjectPooler instance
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

    public Pool CreatePool(
        string poolId,
        GameObject objPrefab,
        int initialQuantity,
        Transform parent = null )
	{
        // Ids must be unique; a duplicate throws before any GameObject is created.
        if( _pools.ContainsKey( poolId ) )
			throw new System.Exception( "SetupPool() called with an already existing poolId: " + poolId );

        var newPool = new Pool( poolId, objPrefab, initialQuantity, parent );
		
		_pools.Add( poolId, newPool );
        return newPool;
	}

	public void DestroyPool( string poolId )
	{
		if( !_pools.ContainsKey( poolId ) )
			throw new System.Exception( "DestroyPool() could not find a pool with poolId: " + poolId );

        DestroyPool( _pools[ poolId ] );
	}

	public void DestroyPool( Pool pool )
	{
		var poolName = pool.name;
		// A pool whose container is already destroyed reports a null name, so a second destroy
		// only warns.
		if( string.IsNullOrEmpty( poolName ) || !_pools.ContainsKey( poolName ) )
		{
			Debug.LogWarning( "DestroyPool() was called on a pool that appears to already be destroyed." );
			return;
		}
		
		_pools.Remove( poolName );
        pool.Destroy();
	}

	public GameObject GetObject( string poolId )
	{
		if( !_pools.ContainsKey( poolId ) )
			throw new System.Exception( "GetObject() could not find a pool with poolId: " + poolId );

		return _pools[ poolId ].Get();
	}

	public Pool GetPool( string poolId )
	{
		if( !_pools.ContainsKey( poolId ) )
			throw new System.Exception( "GetPool() could not find a pool with poolId: " + poolId );

		return _pools[ poolId ];
	}

	#endregion


	[System.Serializable]
	public class Pool
	{
		#region instance variables
		
		[SerializeField] private GameObject _objPrefab;
		[SerializeField] private GameObject _container;
		[SerializeField] private List<GameObject> _objs = new List<GameObject>();

		#endregion


		#region instantiation

		public Pool( string poolId, GameObject objPrefab, int initialQuantity, Transform parent )
		{
			_objPrefab = objPrefab;

			// The container's name doubles as the pool's id, so renaming it breaks lookup by
			// DestroyPool(Pool).
			_container = new GameObject( poolId );
			_container.transform.SetParent( parent, false );

            for( int i = 0; i < initialQuantity; i++ )
				Create();
		}

		#endregion


		#region accessors

		public string name
		{
			get{ return ( _container != null ) ? _container.name : null; }
		}

		public Transform container
		{
		    get { return _container.transform; }
		}

		#endregion


		#region private lifecycle methods

		private GameObject Create()
		{
			var go = Instantiate<GameObject>( _objPrefab );
			go.transform.SetParent( _container.transform, false );

			_objs.Add( go );
			// Copies start inactive, which is what marks them as free for Get.
			go.SetActive( false );
			return go;
		}

		internal void Destroy()
		{
			for( int i = 0; i < _objs.Count; i++ )
				UnityEngine.Object.Destroy( _objs[ i ] );

			if( _container != null )
				UnityEngine.Object.Destroy( _container );
		}

		internal GameObject Get()
		{
		    // A linear scan over the pool; the first copy inactive in itself wins, whatever its
		    // parent's state.
		    for( int i = 0; i < _objs.Count; i++ )
			{
				if( !_objs[ i ].activeSelf )
				{
					_objs[ i ].SetActive( true );
				    return _objs[ i ];
				}
			}

			// Every copy is in use, so the pool grows by one and keeps the new copy.
			GameObject go = Create();
			go.SetActive( true );
			return go;
		}

		#endregion


		#region public lifecycle methods

		/// <summary>
		/// Returns every copy, including ones still in use, to the container and deactivates it,
		/// making all of them free again.
		/// </summary>
		public void ReclaimObjects()
		{
		    for( int i = 0; i < _objs.Count; i++ )
			{
				_objs[ i ].transform.SetParent( container, false );
				_objs[ i ].SetActive( false );
			}
		}

		#endregion
	}
}
