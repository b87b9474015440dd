/*
 * Field marker with no data, applied to the shot name in TransitionShot.
 */
using UnityEngine;
using SoltaVex.Hatched.Features.Sequences;
using SoltaVex.Hatched.Features.Sequences.Graph;

namespace SoltaVex.Hatched.Features.Sequences.Attributes
{
	public class ContextShotAttribute : PropertyAttribute
	{
	}
}
