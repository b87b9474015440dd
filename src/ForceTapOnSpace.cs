/*
 * Wraps the game controller's ForceTapOnSpace coroutine, given a mask region index and cursor
 * prefab, in a Task and holds the sequence until that Task stops running.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class ForceTapOnSpace : SequenceAction
{
	[SerializeField]
	private int _maskRegionIndex = 0;

	[SerializeField]
	private GameObject _tapCursorPrefab;

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		var taskHandle = new Task (plotPoint.gameController.ForceTapOnSpace(_maskRegionIndex, _tapCursorPrefab), true);
		yield return new WaitUntil (() => !taskHandle.Running);
	}
		
}
