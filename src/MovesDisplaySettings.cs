/*
 * Asset holding the white-out curve and timings for the moves display, exposed through read-only
 * getters. The warning transition defaults to 0.3 seconds.
 */
using UnityEngine;

[CreateAssetMenu]
public class MovesDisplaySettings : ScriptableObject
{
	public AnimationCurve whiteOutCurve{ get{ return _whiteOutCurve; } }
	public float whiteOutDuration{ get{ return _whiteOutDuration; } }
	public float transitionToWarningDuration{ get{ return _transitionToWarningDuration; } }

	[SerializeField] private AnimationCurve _whiteOutCurve;
	[SerializeField] private float _whiteOutDuration;
	[SerializeField] private float _transitionToWarningDuration = 0.3f;
}
