/*
 * Carries a mask region index and two blackout flags, exposed as read-only properties, and passes
 * the whole action to the game controller's BlackoutBoard call; Perform ends in the same frame it
 * starts, without waiting.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class BlackoutBoard : SequenceAction
{
	[SerializeField]
	private int _maskRegionIndex = 0;

	[SerializeField]
	private bool _blackoutAroundBoard = false;

	[SerializeField]
	private bool _removeBlackout = false;

	public int maskRegionIndex { get { return _maskRegionIndex; } }
	public bool blackoutAroundBoard { get{ return _blackoutAroundBoard; } }
	public bool removeBlackout { get{ return _removeBlackout; } }

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.gameController.BlackoutBoard (this);
		yield break;
	}
		
}
