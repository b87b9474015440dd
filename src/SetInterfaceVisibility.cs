/*
 * Applies a set of interface element flags through the game controller once one exists.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class SetInterfaceVisibility : SequenceAction
{
	[SerializeField, EnumFlags]
	private GameInterfaceElements _elements;

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		// Blocks until a game controller exists, so this action can run before the controller is
		// available.
		yield return new WaitUntil(()=> plotPoint.gameController != null );
		plotPoint.gameController.SetInterfaceElementsVisibility (_elements);
		yield break;
	}
		
}
