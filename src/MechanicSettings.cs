/*
 * Holds display values for board mechanics: two font sizes, one for single-digit and one for
 * double-digit numbers, and a duration for catcher effects.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "MechanicSettings")]
public class MechanicSettings : ScriptableObject {
	/// <summary>
	/// Both sizes are plain floats, so callers choose between them by digit count.
	/// </summary>
	[SerializeField] private float _singleDigitFontSize = 0.23f;
	[SerializeField] private float _doubleDigitFontSize = 0.17f;
	
	[SerializeField] private float _catcherEffectsDuration = 0.5f;


	#region Field Access

	public float singleDigitFontSize { get { return _singleDigitFontSize; } }
	public float doubleDigitFontSize { get { return _doubleDigitFontSize; } }
	public float catcherEffectsDuration { get { return _catcherEffectsDuration; } }
	
	#endregion
}
