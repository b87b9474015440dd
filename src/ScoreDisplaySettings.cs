/*
 * Asset holding the curves and timings for the score bar fill, its white-out and its completion
 * effect, all read through getter properties.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class ScoreDisplaySettings : ScriptableObject
{
	public AnimationCurve scoreFillCurve{ get{ return _scoreFillCurve; } }
	public AnimationCurve scoreWhiteOutCurve{ get{ return _scoreWhiteOutCurve; } }
	public float whiteOutSeconds{ get{ return _whiteOutSeconds; } }
	public float entireBarFillSeconds{ get{ return _entireBarFillSeconds; } }
	public float minimumFillSeconds{ get{ return _minimumFillSeconds; } }
	public float completionEffectDuration{ get{ return _completionEffectDuration; } }
	public float completionEffectParticleDelay{ get{ return _completionEffectParticleDelay; } }
	public AnimationCurve completionEffectScaleCurve{ get{ return _completionEffectScaleCurve; } }

	[Header("Score Fill Animation Settings")]
	[SerializeField] private AnimationCurve _scoreFillCurve;
	[SerializeField] private AnimationCurve _scoreWhiteOutCurve;
	[SerializeField] private AnimationCurve _completionEffectScaleCurve;
	/// <summary>
	/// These defaults apply only to newly created assets. Saved assets keep their serialized
	/// values.
	/// </summary>
	[SerializeField] private float _whiteOutSeconds = 0.5f;
	[SerializeField] private float _entireBarFillSeconds = 5.0f;
	[SerializeField] private float _minimumFillSeconds = 0.5f;
	[SerializeField] private float _completionEffectDuration = 0.2f;
	[SerializeField] private float _completionEffectParticleDelay = 0.1f;
}
