/*
 * Moves to a named shot using the chosen transition style, duration and curve, all handed to the
 * sequence delegate.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
    [SequenceListedAction]
	public class TransitionShot : SequenceAction 
	{
		[SerializeField, ContextShot]
		private string _shot;

		[SerializeField]
		ShotTransition _transition;

		/// <summary>
		/// Used by the Custom transition.
		/// </summary>
		[SerializeField]
		AnimationCurve _customCurve;

        [SerializeField]
        private float _transitionTime = 0.5f;

			
		/// <summary>
		/// The delegate's enumerator is returned directly, so that coroutine is this action's whole
		/// run.
		/// </summary>
		public override IEnumerator Perform(ISequenceDelegate plotPoint)
		{
			return plotPoint.TransitionShot (_shot, _transition, _transitionTime, _customCurve);
		}
	}
}
