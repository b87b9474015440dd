/*
 * Starts the player's turn through the game controller and ends in the same frame, without waiting
 * for the turn.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class StartPlayerTurn : SequenceAction
{

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.gameController.StartPlayerTurn ();
		yield break;
	}
		
}
