/*
 * Pauses the sequence for a set number of seconds, optionally blocking board input during the
 * wait.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class DelayBetweenActions : SequenceAction
{
	[SerializeField]
	private float _seconds;

	[SerializeField]
	private bool _blockBoardInput = true;

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		// Runs even when blocking is off, so a false setting explicitly unblocks board input
		// before the wait.
		plotPoint.gameController.BlockBoardInput (_blockBoardInput);
		yield return new WaitForSeconds (_seconds);

		// Input is only unblocked at the end if this action blocked it.
		if (_blockBoardInput) {
			plotPoint.gameController.BlockBoardInput (false);			
		}
	}
		
}
