/*
 * Tells the game controller to show the egg sequence and finishes in the same frame, without
 * waiting for it.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

[SequenceListedAction]
public class StartEggHatchSequence : SequenceAction
{
    public override IEnumerator Perform(ISequenceDelegate plotPoint)
    {
		plotPoint.gameController.ShowEggSequence ();
        yield break;
    }
}
