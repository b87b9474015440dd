/*
 * Base class for save stores that keep keyed JSON strings in an in-memory Store, while subclasses
 * supply the raw source through ReadFromSource, WriteToSource and ClearSource. ReadStore loads the
 * source once, decompresses it and fills the Store. ReadObject and UpdateObject then move single
 * objects in and out, converting between the format that was read and the latest format.
 * UpdateObject marks the store dirty and raises onDirtied. WriteStore takes a JSON snapshot on the
 * caller's thread, then compresses and writes it on a thread-pool thread under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

public abstract class JSONStoreService : IPersistenceService
{
	private Store _store;
  /// <summary>
  /// Set once the source has been read; only Reset clears it, so ReadStore reads at most once per
  /// reset.
  /// </summary>
  private bool _hasRead;

	/// <summary>
	/// Format detected when reading; ReadObject uses it to restore entries that were saved in an
	/// older format.
	/// </summary>
	private SaveFormat _readFormat;

	private bool _isDirty;
  protected bool isDirty { get { return _isDirty; } }

  private readonly object _writeLock = new object();
  /// <summary>
  /// _writeSequence numbers each snapshot, and _writtenSequence holds the highest number written so
  /// far.
  /// </summary>
  private long _writeSequence;
  private long _writtenSequence;

  public event Action onDirtied;

  private void SetDirty()
  {
    _isDirty = true;

    if(onDirtied != null) onDirtied();
  }

	[Serializable]
	private class Store : ISerializationCallbackReceiver
	{
    [SerializeField]
    private List<Entry> _entries;
    /// <summary>
    /// The dictionary holds the live data; _entries is only rebuilt for serialization and read back
    /// after it.
    /// </summary>
    private Dictionary<string, Entry> _entriesLookup = new Dictionary<string,Entry>();

    [Serializable]
    private class Entry
    {
      [SerializeField]
      private long _ticks;
      /// <summary>
      /// Kept as ticks, because JsonUtility does not serialize DateTime.
      /// </summary>
      public DateTime writeDate { get { return new DateTime(_ticks); } set { _ticks = value.Ticks; } }

      [SerializeField]
      private string _key;
      public string key { get { return _key; } set { _key = value; } }

      [SerializeField]
      private string _data;
      /// <summary>
      /// Each assignment stamps writeDate with the current UTC time, so the timestamp shows the
      /// last update.
      /// </summary>
      public string data { get { return _data; } set { writeDate = DateTime.UtcNow; _data = value; } }
    }

    //
    // Public Methods
    //

    #region Public Methods

    public void WriteObject(string key, string serialized)
    {
      if(!_entriesLookup.ContainsKey(key)) {
        // create a new entry
        var entry = new Entry();
        entry.key = key;

        // add the entry to our dictonary

        _entriesLookup.Add(key, entry);
      }

      // write to this entry
			_entriesLookup[key].data = serialized;
    }

		public string ReadObject(string key)
		{
      // A missing key yields an empty string, not null.
      if(!_entriesLookup.ContainsKey(key)) return string.Empty;

      var entry = _entriesLookup[key];
			return entry.data;
    }

    public DateTime GetObjectTimestamp(string key)
    {
      // A missing key yields DateTime's default (year 1), which is older than any written entry.
      if(!_entriesLookup.ContainsKey(key)) return new DateTime();

      var entry = _entriesLookup[key];
      return entry.writeDate;
    }

    #endregion
    ///  Public Methods


    #region ISerializationCallbackReceiver Implementation

    public void OnBeforeSerialize()
    {
      _entries = new List<Entry>(_entriesLookup.Values);
    }

    public void OnAfterDeserialize()
    {
      // If the saved list has two entries with the same key, ToDictionary throws
      // ArgumentException.
      _entriesLookup = _entries.ToDictionary(x => x.key, x => x);
    }
    #endregion
    /// ISerializationCallbackReceiver v
	}

	//
	// Lifecycle
	//

  public JSONStoreService()
  {
    _store = new Store();
  }

	//
	// Save Game Methods
	//

  public void ReadStore(Action onComplete = null, Action<LoadError, string> onError = null)
  {
    // We can only read the store once.
    if(!_hasRead) {
      ReadFromSource((data) => {      
        // Null or empty source data leaves the store as it is, but it still counts as read.
        if(!string.IsNullOrEmpty(data)) {
          // If Decompress returns false, the store is left unchanged, yet _hasRead is still set
          // and onComplete still runs.
          if(JSONCompressor.Decompress(out _readFormat, ref data, onError)) {
            JsonUtility.FromJsonOverwrite(data, _store);
          }
        }

        _hasRead = true;

        if(onComplete != null) onComplete();
      }, onError ?? ((errorType, errorMessage) => { }));
    } else {
      if(onComplete != null) onComplete();
    }
  }

	public void Write()
	{
		WriteStore(null, null);
	}

  public void WriteStore(Action onComplete = null, Action<string> onError = null)
  {
    // The snapshot is taken before queueing, so UpdateObject calls made afterwards are not part of
    // this write.
    string json = JsonUtility.ToJson(_store);
    long sequence = Interlocked.Increment(ref _writeSequence);
    // Dirty is cleared when the snapshot is taken, not when the write succeeds; a failed write
    // does not set it again.
    _isDirty = false;

    ThreadPool.QueueUserWorkItem((object state) =>
    {
      // Example: if snapshots 1 and 2 are queued and 2 takes the lock first, _writtenSequence
      // becomes 2, and snapshot 1 then only calls onComplete.
      lock(_writeLock) {
        // A newer snapshot has already been written; it supersedes this one.
        if(sequence < _writtenSequence) {
          if(onComplete != null) onComplete();
          return;
        }
        _writtenSequence = sequence;

        string tmp = json;
        JSONCompressor.Compress(JSONCompressor.latestFormat, ref tmp);

        // The source write runs on the pool thread while the lock is held, so overridden writers
        // are called off the main thread.
        WriteToSource(tmp, 
          onComplete ?? (() => { }),
          onError ?? ((result) => { }));
      }
    });
  }

  //
  // We will createNew new store on delete
  // We will write to source to propogate delete
  //
	public void DeleteStore(Action onComplete = null, Action<string> onError = null)
	{
    // The emptied store is written out instead of calling ClearSource.
    _store = new Store();
    WriteStore(onComplete, onError);
	}

  //
  // This store that is seperate from source so that we do not accidently read above
  // as the source store has been marked as read
  //
  public void Reset()
  {
    // Touches only memory; the source is unchanged until the next write.
    _store = new Store();
    _hasRead = false;
    _isDirty = false;
  }

	//
	// Settings Serialization Methods
	//

	public void ReadObject<T>(string key, T target)
	{
    // This static field is shared by every store and set only for the duration of the parse.
    SerializableTypedReference._saveFormat = _readFormat;

		// A missing key gives an empty string, which is then restored and parsed into target.
		StringBuilder serialized = new StringBuilder(_store.ReadObject(key));
		JSONCompressor.RestoreJSON(_readFormat, typeof(T), serialized, false);
		JsonUtility.FromJsonOverwrite(serialized.ToString(), target);

    SerializableTypedReference._saveFormat = null;
	}

	public void UpdateObject<T>(string key, T obj)
	{
    // Objects are always stored in the latest format, even when the store was read in an older
    // one.
    SerializableTypedReference._saveFormat = JSONCompressor.latestFormat;

    StringBuilder serialized = new StringBuilder(JsonUtility.ToJson(obj));
		JSONCompressor.OptimizeJSON(JSONCompressor.latestFormat, typeof(T), serialized, false);
		_store.WriteObject(key, serialized.ToString());

    SerializableTypedReference._saveFormat = null;

		SetDirty();
	}

	public DateTime GetObjectTimestamp(string key)
	{
		return _store.GetObjectTimestamp(key);
	}

  //
	// Service
	//

	protected abstract void ReadFromSource(Action<string> onComplete, Action<LoadError, string> onError);
	protected abstract void WriteToSource(string json, Action onComplete, Action<string> onError);
  protected abstract void ClearSource(Action onComplete, Action<string> onError);
}
