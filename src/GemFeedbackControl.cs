/*
 * Passes the enable and reset flags for gem feedback to the game controller in one call and
 * completes in the same frame.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class GemFeedbackControl : SequenceAction
{
	
    [SerializeField]
	private bool _enableGemFeedback;

    [SerializeField]
    private bool _resetGemFeedback;

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.gameController.ControlGemFeedback (_enableGemFeedback, _resetGemFeedback);
		yield break;
	}
		
}
