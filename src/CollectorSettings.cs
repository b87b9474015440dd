/*
 * Holds the tuning for collecting items as a ScriptableObject asset created from the editor menu.
 * It covers the sorting layer and particles used while items are pulled in, and durations and
 * curves for pulling, shrinking and fading a received item. It also holds scale-up curves for
 * received and completed states and a shared spin rate. Every value is read-only through
 * properties. The default curves are linear: 0 to 1 for pull easing and scaling up, 1 to 0 for
 * shrink and fade.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "CollectorSettings")]
public class CollectorSettings : ScriptableObject {
  [SortingLayer]
  [SerializeField]
  private SortingLayerSetting _itemPullLayer;
  [SerializeField]
  private GameObject _collectedParticles;

  [Header("Received Item Effects")]
  [SerializeField]
  private float _shrinkAndFadeDuration;
  [SerializeField]
  private float _scaleUpDuration;
  [SerializeField]
  private float _completedScaleUpDuration;

  [Header("General")]
  [SerializeField]
  private float _spinRate = 50;

  /// <summary>
  /// Spin rate shared by collection effects.
  /// </summary>
  public float spinRate { get { return _spinRate; } }

  [Header("Pulling in Items")]
  [SerializeField]
  private float _itemPullDuration = 0.5f;
  [SerializeField]
  private AnimationCurve _itemPullEasing = AnimationCurve.Linear(0, 0, 1, 1);
  [SerializeField]
  private AnimationCurve _shrinkCurve = AnimationCurve.Linear(0, 1, 1, 0);
  [SerializeField]
  private AnimationCurve _fadeItemCurve = AnimationCurve.Linear(0, 1, 1, 0);
  [SerializeField]
  private AnimationCurve _scaleUpCurve = AnimationCurve.Linear(0, 0, 1, 1);
  [SerializeField]
  private AnimationCurve _completedScaleUpCurve = AnimationCurve.Linear(0, 0, 1, 1);

  public float itemPullDuration { get { return _itemPullDuration; } }
  public AnimationCurve itemPullEasing { get { return _itemPullEasing; } }

  public SortingLayerSetting itemPullLayer { get { return _itemPullLayer; } }

  public GameObject collectedParticles { get { return _collectedParticles; } }

  public float shrinkAndFadeDuration { get { return _shrinkAndFadeDuration; } }
  public AnimationCurve shrinkCurve { get { return _shrinkCurve; } }
  public AnimationCurve fadeItemCurve { get { return _fadeItemCurve; } }

  public float scaleUpDuration { get { return _scaleUpDuration; } }
  public AnimationCurve scaleUpCurve { get { return _scaleUpCurve; } }

  public float completedScaleUpDuration { get { return _completedScaleUpDuration; } }
  public AnimationCurve completedScaleUpCurve { get { return _completedScaleUpCurve; } }
}
