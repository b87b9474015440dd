/*
 * A store whose reads always return the string given to the constructor. Writes and clears do
 * nothing.
 */
using System;

public class ConstantPersistenceService : JSONStoreService
{
	private string _data;

	// 
	// Lifecycle
	//

	public ConstantPersistenceService(string data)
	{
    _data = data;
	}

	//
	// Service
	//

	protected override void ReadFromSource(Action<string> onComplete, Action<LoadError, string> onError)
	{
		onComplete(_data);
	}

	/// <summary>
	/// onComplete is never invoked, so a caller waiting on it gets no callback.
	/// </summary>
	protected override void WriteToSource(string json, Action onComplete, Action<string> onError)
	{
		// No-op
	}

  protected override void ClearSource(Action onComplete, Action<string> onError)
  {
    // No-op
  }
}
