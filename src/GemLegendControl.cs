/*
 * Tells the game controller whether to open and whether to lock the gem legend, then completes in
 * the same frame.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class GemLegendControl : SequenceAction
{
	[SerializeField]
	private bool _shouldOpen;

	[SerializeField]
	private bool _shouldLock;

	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.gameController.ToggleGemLegend (_shouldOpen, _shouldLock);
		yield break;
	}
}
