/*
 * Holds tuning values for how items fall and settle on the board, stored as an asset made from the
 * Create menu. It covers a timing and motion mode, which are read-only in the inspector, a fall
 * duration, and a bounce set by duration, magnitude and curve. Older physics values (starting
 * velocity and acceleration) and an easing curve are also kept. Every field is private and is read
 * only through the matching getter.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ItemGravitySettings")]
public class ItemGravitySettings : ScriptableObject {
	[Header("Main Settings")]
	[ReadOnly]
	[SerializeField] private GravityTiming _timing;
	[SerializeField, ReadOnly] private GravityMotion _motion;
	[SerializeField] private float _fallDuration = 0.25f;
	
	[Header("Settle Animation")]
	[SerializeField] private float _bounceDuration = 1f;
	[SerializeField] private float _bounceMagnitude = 0.25f;
	/// <summary>
	/// The default curve runs from 0 at time 0 to 0 at time 1, so it evaluates to zero everywhere
	/// until someone edits it in the asset.
	/// </summary>
	[SerializeField] private AnimationCurve _bounceCurve = AnimationCurve.Linear(0, 0, 1, 0);
	
	[Header("Deprecated Physics-Motion Settings")]
	[SerializeField] private float _initialVelocity = -1f;
	[SerializeField] private float _fallAccel = 1f;
	
	[Header("Deprecated Easing-Motion Settings")]
	[SerializeField] private AnimationCurve _easing = AnimationCurve.Linear(0, 0, 1, 1);


	#region Field Access

	public GravityTiming timing { get { return _timing; } }
	public GravityMotion motion { get { return _motion; } }
	public float fallDuration { get { return _fallDuration; } }
	
	public float bounceDuration { get { return _bounceDuration; } }
	public float bounceMagnitude { get { return _bounceMagnitude; } }
	public AnimationCurve bounceCurve { get { return _bounceCurve; } }
	
	public float initialVelocity { get { return _initialVelocity; } }
	public float fallAccel { get { return _fallAccel; } }
	
	public AnimationCurve easing { get { return _easing; } }
	
	#endregion
}
