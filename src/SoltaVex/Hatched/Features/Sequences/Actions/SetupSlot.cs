/*
 * Fills a named slot with a character name, prefab and flip flag through the delegate's SetUpSlot;
 * only the preview is overridden, so the base Perform also applies this during playback.
 */
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
	[SequenceListedAction]
	public class SetUpSlot : SequenceAction 
	{
		[SerializeField, ContextSlot]
		private string _slotName;

		[SerializeField]
		private string _characterName;

		[SerializeField]
		private GameObject _characterPrefab;

		[SerializeField]
		private bool _flip;

		public override void PreviewPerform(ISequenceDelegate plotPoint)
		{
			plotPoint.SetUpSlot (_slotName, _characterName, _characterPrefab, _flip);
		}
	}
}
