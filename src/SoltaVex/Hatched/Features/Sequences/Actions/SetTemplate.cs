/*
 * Hands a template GameObject to the delegate's SetTemplate in preview; with no Perform override,
 * the base Perform applies it during playback too.
 */
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
	public class SetTemplate : SequenceAction {
		[SerializeField, SequenceTemplateSelection]
		private GameObject _template;

		public override void PreviewPerform(ISequenceDelegate plotPoint)
		{
			plotPoint.SetTemplate (_template);
		}
	}
}
