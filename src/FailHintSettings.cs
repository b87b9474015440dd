/*
 * Maps each mechanic type to a list of hint strings and returns the entry for a type, falling back
 * to the entry stored under Error; the result is null if neither exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu]
public class FailHintSettings : ScriptableObject {
  [System.Serializable]
  public class HintData {
    [SerializeField]
    private MechanicType _type;
    [SerializeField]
    private List<string> _hints;

    public MechanicType type { get { return _type; } }
    /// <summary>
    /// Random.Range with int bounds excludes the maximum, so any index from 0 to Count - 1 can be
    /// chosen; the list must not be empty.
    /// </summary>
    public string GetRandomHint() {
      return _hints[Random.Range(0, _hints.Count)];
    }
  }

  [SerializeField]
  private List<HintData> _settings;

  public HintData GetSetting(MechanicType type) {
    HintData data = _settings.FirstOrDefault(d => d.type == type);

    if (data == null) {
      data = _settings.FirstOrDefault(d => d.type == MechanicType.Error);
    }
    return data;
  }
}
