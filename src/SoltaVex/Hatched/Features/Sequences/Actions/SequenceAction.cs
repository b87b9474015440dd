/*
 * Base for sequence steps: ScriptableObjects that record their owning SequenceData, run as
 * coroutines through Perform, and preview in two phases. An extension method flattens nested
 * groups.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Attributes;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
	public abstract class SequenceAction : ScriptableObject, ISerializationCallbackReceiver
	{
		[SerializeField, HideInInspector]
		private SequenceData _owningData;

		/// <summary>
		/// Initialize runs before return, so the owner is set; a type that is not a SequenceAction
		/// makes the cast null and Initialize throw.
		/// </summary>
		public static SequenceAction Create(Type type, SequenceData owningData)
		{
			var plotPointAction = ScriptableObject.CreateInstance(type) as SequenceAction;
			plotPointAction.Initialize(owningData);
			return plotPointAction;
		}

		public SequenceData owningData { get { return _owningData; } }

		protected virtual void Initialize(SequenceData owningData)
		{
			this._owningData = owningData;
		}

		protected virtual void OnDestroy()
		{

		}

		/// <summary>
		/// Actions that override only the preview methods, such as SetTemplate and SetUpSlot, thus
		/// also take effect during playback.
		/// </summary>
		public virtual IEnumerator Perform(ISequenceDelegate plotPoint)
		{
			// Simply do the 2 preview actions if Perform is ignored by a child.
			PreviewPerform(plotPoint);
			CompletePreviewPerform(plotPoint);
			yield break;
		}

		public virtual void PreviewPerform(ISequenceDelegate plotPoint)
		{

		}

		public virtual void CompletePreviewPerform(ISequenceDelegate plotPoint)
		{

		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
	}

	public static class PlotPointActionExtensions
	{
		/// <summary>
		/// Lazy and depth-first; groups are replaced by their sub-actions in order and are never
		/// yielded themselves.
		/// </summary>
		public static IEnumerable<SequenceAction> GetFlatActionList(this IEnumerable<SequenceAction> self)
		{
			// Recusrsively flatten any SequenceGroupAction in the list.
			foreach (var action in self)
			{
				var grp = action as SequenceGroupAction;

				if (grp != null)
				{
					foreach (var grpAction in GetFlatActionList(grp.subActions))
					{
						yield return grpAction;
					}
				}
				else
				{
					yield return action;
				}
			}
		}
	}
}
