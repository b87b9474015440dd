/*
 * Wraps the game controller's ForceTapOnUI coroutine in a Task for the chosen UI target, which
 * defaults to GameUITapTarget.Screen, and waits until the Task is no longer running.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class ForceTapOnUI : SequenceAction
{
	[SerializeField]
	private GameObject _tapCursorPrefab;
	
	[SerializeField]
	private GameUITapTarget _target = GameUITapTarget.Screen;
	
	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		var taskHandle = new Task(plotPoint.gameController.ForceTapOnUI(_target, _tapCursorPrefab), true);
		yield return new WaitUntil (() => !taskHandle.Running);
	}
		
}
