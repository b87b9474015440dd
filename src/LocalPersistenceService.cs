/*
 * A save store backed by a single file. Reads return the file text, or null when the file is
 * missing, which ReadStore treats as nothing to load. Writes replace the whole file, clearing
 * deletes it, and each finishes synchronously.
 */
using System;
using System.IO;
using UnityEngine;

public class LocalPersistenceService : JSONStoreService
{
	private string _path;

	//
	// Lifecycle
	//

	public LocalPersistenceService(string path)
	{
		_path = path;
	}

	//
	// Save Game Methods
	//

	protected override void ReadFromSource(Action<string> onComplete, Action<LoadError, string> onError)
	{
		if(File.Exists(_path))
			onComplete(File.ReadAllText(_path));
		else
			onComplete(null);
    }

	protected override void WriteToSource(string json, Action onComplete, Action<string> onError)
	{
		// Overwrites the whole file with the compressed snapshot.
		File.WriteAllText(_path, json);
    onComplete();
	}

  protected override void ClearSource(Action onComplete, Action<string> onError)
  {
    File.Delete(_path);
    onComplete();
  }
}
