/*
 * Asks the game controller to clear all FTUE text and completes in the same frame, without
 * waiting.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class ClearAllFTUEText : SequenceAction
{

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.gameController.ClearAllFTUEText ();
		yield break;
	}
		
}
