/*
 * Carries no data. It only tags a serialized field, such as the path curve in DynamicEffectCurve.
 */
using UnityEngine;

public class FlippableAnimationCurveAttribute : PropertyAttribute
{
	public FlippableAnimationCurveAttribute()
	{
	}
}
