using System.Collections.Generic;
using System.Linq;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
	/// <summary>
	/// A Scene is everything in one frame of a comic-book strip and
	/// is a composition of:
	/// * SetTemplate
	/// * List<Slot, (Name, Prefabref)>
	/// </summary>
	[SequenceListedAction]
	public class SceneSetup : SequenceGroupAction {

		/// <summary>
		/// Always runs first, before any slot.
		/// </summary>
		[SerializeField]
		SetTemplate _setTemplate;

		[SerializeField] 
		List<SetUpSlot> _slotSetup = new List<SetUpSlot>();

		public override IEnumerable<SequenceAction> subActions
		{
			// The template goes first so the slots are filled into the chosen template.
			get{ return Enumerable.Concat(Enumerable.Repeat((SequenceAction)_setTemplate, 1), _slotSetup.Cast<SequenceAction>()); }
		}

		/// <summary>
		/// Only the template is created; slots are added later.
		/// </summary>
		protected override void InitializeSubActions(SequenceData owningData)
		{
			_setTemplate = Create(typeof(SetTemplate), owningData) as SetTemplate;
		}

		protected override void OnDestroy()
		{
			// Nothing to destroy here.
		}
	}
}
