/*
 * An asset naming the save file, with progress.egg as the default, and building its full path
 * inside Unity's persistent data folder.
 */
using System.IO;
using UnityEngine;

[CreateAssetMenu]
public class SaveGameSettings : ScriptableObject
{
  [SerializeField]
  private string _saveGameFileName = "progress.egg";

  public string saveGameFileName { get { return _saveGameFileName; } }
  public string saveGameFullPath { get { return Path.Combine(Application.persistentDataPath, _saveGameFileName); } }
}
