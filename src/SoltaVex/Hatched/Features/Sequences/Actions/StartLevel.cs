/*
 * Switches to the game screen for the referenced level, handing over the sequence delegate, and
 * waits until the delegate exposes a game controller for later actions.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
	[SequenceListedAction]
	public class StartLevel : SequenceAction
	{
		[SerializeField]
		private LevelReference _level;

		public override IEnumerator Perform (ISequenceDelegate plotPoint)
		{
			Main.instance.GoToGameScreenWithDelegate (_level.level.levelState, plotPoint);
			yield return new WaitUntil (() => plotPoint.gameController != null);
		}
	}
}
