/*
 * Asset holding the scale curve, the white-out curve and the animation length for the objectives
 * display.
 */
using UnityEngine;

[CreateAssetMenu]
public class ObjectivesDisplaySettings : ScriptableObject
{
	public float animationDuration{ get{ return _animationDuration; } }
	public AnimationCurve scaleCurve{ get{ return _scaleCurve; } }
	public AnimationCurve objectiveWhiteOutCurve{ get{ return _objectiveWhiteOutCurve; } }

	[SerializeField] private AnimationCurve _scaleCurve;
	[SerializeField] private AnimationCurve _objectiveWhiteOutCurve;

	[Header("Animation Settings")]
	[SerializeField, UnityEngine.Serialization.FormerlySerializedAs("_scaleDuration") ]
	private float _animationDuration = 0.7f;
}
