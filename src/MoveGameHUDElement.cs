/*
 * Requests a HUD layer change by passing itself to the game controller, after rejecting invalid
 * setups with a warning.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class MoveGameHUDElement : SequenceAction
{
	[SerializeField]
	private GameHUDElement _elementToMove;

	[SerializeField]
	private GameHUDElement _moveBefore;

	[SerializeField]
	private GameHUDElement _moveAfter;
	
	public GameHUDElement elementToMove { get { return _elementToMove; } } 
	public GameHUDElement moveBefore { get { return _moveBefore; } } 
	public GameHUDElement moveAfter { get { return _moveAfter; } } 

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		// A None target, or both a before and an after element, ends the action without changes;
		// setting neither before nor after still reaches ChangeGameHUDLayer.
		if (_elementToMove == GameHUDElement.None) {
			Debug.LogWarning("A MoveGameHUDElement SequenceAction has its target element set to 'None'");
			yield break;
		} else if (_moveBefore != GameHUDElement.None && _moveAfter != GameHUDElement.None) {
			Debug.LogWarning("A MoveGameHUDElement SequenceAction tried to move the target element '" + _elementToMove + "' both before and after other elements.");
			yield break;
		} 

		plotPoint.gameController.ChangeGameHUDLayer (this);
	}
		
}
