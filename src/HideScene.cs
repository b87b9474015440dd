/*
 * Asks the sequence delegate to hide its current template and finishes in the same frame.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class HideScene : SequenceAction
{
	public override IEnumerator Perform (ISequenceDelegate plotPoint)
	{
		plotPoint.HideTemplate();
		yield break;
	}
}
