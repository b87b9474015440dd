/*
 * Jump action whose condition is the game controller's win-conditions check, keeping the base
 * target bookkeeping.
 */
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class GoToIfAllObjectivesComplete : GoToAction
{

	public override bool AreConditionsMet(ISequenceDelegate plotPoint)
	{
		return plotPoint.gameController.AreWinConditionsMet();
	}
		
}
