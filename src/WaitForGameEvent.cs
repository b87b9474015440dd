/*
 * Waits for one chosen game event raised through the sequence delegate. It subscribes a one-shot
 * handler to the matching delegate event, then polls a shared done flag at the end of each frame
 * until the handler has run.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class WaitForGameEvent : SequenceAction
{
	[SerializeField]
	private GameDelegationEvent _event;

	[SerializeField]
	private bool _shouldInterruptNormalFlow;

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		var done = false;
		// Declared before assignment so each lambda can refer to itself and unsubscribe on its
		// first call.
		System.Func<bool> handler = null;
		switch (_event) {
			case GameDelegationEvent.GameStart:
			// Every case follows this pattern: set done, remove the handler from its own event so
			// it fires once, and return false when _shouldInterruptNormalFlow is set, true
			// otherwise.
			handler = () => {
				done = true;
				plotPoint.onGameStart -= handler;
				return !_shouldInterruptNormalFlow;
			};

			plotPoint.onGameStart += handler;
			break;
			case GameDelegationEvent.GameWin:
			handler = () => {
				done = true;
				plotPoint.onWin -= handler;
				return !_shouldInterruptNormalFlow;
			};

			plotPoint.onWin += handler;
			break;
			case GameDelegationEvent.GamePreLose:
			handler = () => {
				done = true;
				plotPoint.onPreLoss -= handler;
				return !_shouldInterruptNormalFlow;
			};

			plotPoint.onPreLoss += handler;
			break;
			case GameDelegationEvent.EggHatchSequenceStart:
			handler = () => {
				done = true;
				plotPoint.onDragonHatchSequenceStart -= handler;
				return !_shouldInterruptNormalFlow;
			};
			plotPoint.onDragonHatchSequenceStart += handler;
			break;
		case GameDelegationEvent.EggHatchSequenceEnd:
			handler = () => {
				done = true;
				plotPoint.onDragonHatchSequenceEnd -= handler;
				return !_shouldInterruptNormalFlow;
			};
			plotPoint.onDragonHatchSequenceEnd += handler;
			break;
			case GameDelegationEvent.TakeoffSequenceStart:
			handler = () => {
				done = true;
				plotPoint.onDragonTakeoffSequenceStart -= handler;
				return !_shouldInterruptNormalFlow;
			};
			plotPoint.onDragonTakeoffSequenceStart += handler;
			break;
			case GameDelegationEvent.TakeoffSequenceEnd:
			handler = () => {
				done = true;
				plotPoint.onDragonTakeoffSequenceEnd -= handler;
				return !_shouldInterruptNormalFlow;
			};
			plotPoint.onDragonTakeoffSequenceEnd += handler;
			break;
			case GameDelegationEvent.PlayerTurnStart:
			handler = () => {
				done = true;
				plotPoint.onPlayerTurnStart -= handler;

				return !_shouldInterruptNormalFlow;
			};
			plotPoint.onPlayerTurnStart += handler;
			break;
			case GameDelegationEvent.ObjectiveComplete:
			handler = () => {
				done = true;
				plotPoint.onObjectiveComplete -= handler;

				return !_shouldInterruptNormalFlow;
			};
			plotPoint.onObjectiveComplete += handler;
			break;
			case GameDelegationEvent.NoMatches:
			handler = () => {
				done = true;
				plotPoint.onNoMatches -= handler;
				return !_shouldInterruptNormalFlow;
			};
			plotPoint.onNoMatches += handler;
			break;

		// An event value with no case logs an error and ends the action immediately, without
		// subscribing anything.
		default:
			Debug.LogError("WaitForGameEvent is not set up to handle GameDelegationEvent: " + _event);
			yield break;
		}

		// The handler writes done and this loop reads it; an event raised any time after
		// subscription, even in the same frame, ends the loop at the next check.
		while (!done) {
			yield return new WaitForEndOfFrame ();
		}
	}
		
}
