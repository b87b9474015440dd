/*
 * Holds the sequence on the delegate's WaitForInput; the empty preview overrides mean previews
 * pass straight over this step.
 */
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
    [SequenceListedAction]
	public class WaitForTap : SequenceAction 
	{
		public override IEnumerator Perform(ISequenceDelegate plotPoint)
		{
			yield return plotPoint.WaitForInput();
		}
		
		public override void PreviewPerform(ISequenceDelegate plotPoint)
		{
			
		}
		
		public override void CompletePreviewPerform(ISequenceDelegate plotPoint)
		{
			
		}
	}
}
