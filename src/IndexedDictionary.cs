/*
 * Pairs a dictionary, for lookups by key, with two parallel lists that hold keys and values in
 * insertion order, so entries can be read by index. Every mutator updates all three together to
 * keep them aligned.
 */
using UnityEngine;
using System.Collections.Generic;

public class IndexedDictionary<T1, T2>
{
	#region private variables

	private Dictionary<T1, T2> _dict;
	private List<T1> _keys;
	private List<T2> _values;

	#endregion


	#region instantiation

	public IndexedDictionary()
	{
	    _dict = new Dictionary<T1, T2>();
		_keys = new List<T1>();
		_values = new List<T2>();
	}

	#endregion

	#region accessors

	public T2 this[T1 t]
	{
	    get { return _dict[t]; }
	}

	/// <summary>
	/// These come from the dictionary, so their order need not match the index order used by
	/// GetKeyAt.
	/// </summary>
	public Dictionary<T1, T2>.KeyCollection Keys
	{
	    get { return _dict.Keys; }
	}

	public Dictionary<T1, T2>.ValueCollection Values
	{
	    get { return _dict.Values; }
	}

	#endregion


	#region public lifecycle methods

	public void Add( T1 key, T2 value )
	{
		// The dictionary add goes first, so a duplicate key throws before the lists change.
		_dict.Add( key, value );
		_keys.Add( key );
		_values.Add( value );
	}

	public void Clear()
	{
	    _dict.Clear();
		_keys.Clear();
		_values.Clear();
	}

	public T1 GetKeyAt( int index )
	{
	    return _keys[ index ];
	}

	public T2 GetValueAt( int index )
	{
	    return _values[ index ];
	}

	#endregion


	#region public methods

	public bool ContainsKey( T1 key )
	{
		return _dict.ContainsKey( key );
	}

	public bool ContainsValue( T2 value )
	{
	    return _dict.ContainsValue( value );
	}

	public int Count
	{
		get{ return _keys.Count; }
	}

	public void Remove( T1 key )
	{
		// A linear search; the index found here removes the matching value from the parallel list.
		int i = _keys.IndexOf( key );
		_keys.RemoveAt(i);
		_values.RemoveAt(i);
		_dict.Remove(key);
	}

	public void RemoveAt( int index )
	{
	    Remove( _keys[ index ] );
	}

	#endregion
}
