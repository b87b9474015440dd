/*
 * Passes itself, with its lock flag readable through lockPowerups, to the game controller's
 * powerup display call and completes immediately.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class PowerupDisplayControl : SequenceAction
{
	[SerializeField]
	private bool _lockPowerups;

	public bool lockPowerups { get{ return _lockPowerups; } }

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.gameController.ControlPowerupDisplays (this);
		yield break;
	}
		
}
