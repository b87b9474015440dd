/*
 * Builds settings objects from JSON text files and caches them by path. A new instance is filled
 * from the file text on first request, and later requests return that instance until
 * ClearLoadedSettings empties the cache.
 */
using UnityEngine;
using System.Collections.Generic;

public class JSONSettingsProxy
{
  private static Dictionary<string, ScriptableObject> _settingsCache = new Dictionary<string, ScriptableObject>();

  public static T GetSettings<T>(string path) where T : ScriptableObject
  {
    // Once a path is cached, changes to its text are not seen until the cache is cleared.
    if(!_settingsCache.ContainsKey(path)) {
      T settings = ScriptableObject.CreateInstance<T>();
      JsonUtility.FromJsonOverwrite(ContentManager.instance.GetTextForFile(path), settings);
      _settingsCache.Add(path, settings);
    }

    // Asking for a cached path with a different T than the first request throws
    // InvalidCastException.
    return (T)_settingsCache[path];
  }

  //
  // This allows settings to be reloaded
  //
  public static void ClearLoadedSettings()
  {
    _settingsCache.Clear();
  }
}
