/*
 * Per-level combo data, serialized inline where it is used: a multiplier, callout and rainbow
 * sprites, and a tint, all exposed read-only.
 */
using UnityEngine;

[System.Serializable]
public class ComboLevelSetting {
  [SerializeField]
  private float _multiplier;
  [SerializeField]
  private Sprite _chainCallout;
  [SerializeField]
  private Sprite _finishCallout;
  [SerializeField]
  private Sprite _rainbow;
  [SerializeField]
  private Color _tint;

  public float multiplier { get { return _multiplier; } }
  public Sprite chainCallout { get { return _chainCallout; } }
  public Sprite finishCallout { get { return _finishCallout; } }
  public Sprite rainbow { get { return _rainbow; } }

  public Color tint { get { return _tint; } }
}
