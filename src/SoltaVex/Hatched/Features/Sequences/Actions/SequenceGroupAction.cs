/*
 * Composite action whose sub-actions run in order; its Initialize, Perform and preview methods are
 * sealed, so every group handles its children the same way.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine.Assertions;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
    public abstract class SequenceGroupAction : SequenceAction {
        private SequenceAction _endAction;

        public abstract IEnumerable<SequenceAction> subActions { get; }

        /// <summary>
        /// The owner is stored first, so InitializeSubActions can pass owningData to Create.
        /// </summary>
        protected sealed override void Initialize(SequenceData owningData)
        {
            base.Initialize(owningData);
            InitializeSubActions(owningData);
        }
         
        protected virtual void InitializeSubActions(SequenceData owningData)
        {

        }

        /// <summary>
        /// Each child's enumerator is stepped inline and its yields forwarded, so a child starts
        /// only after the previous one ends.
        /// </summary>
        public sealed override IEnumerator Perform(ISequenceDelegate plotPoint)
        {
            foreach (var action in subActions)
            {
                var actionIt = action.Perform(plotPoint);
                while (actionIt.MoveNext())
                {
                    yield return actionIt.Current;
                }		
            }

        }

        /// <summary>
        /// For A, B, C this runs A preview, A complete, B preview, B complete, C preview, and C is
        /// completed later by CompletePreviewPerform. An empty group leaves _endAction null.
        /// </summary>
        public sealed override void PreviewPerform(ISequenceDelegate plotPoint)
        {
            SequenceAction prev = null;
            foreach (var action in subActions)
            {
                if (prev != null)
                {
                    prev.CompletePreviewPerform(plotPoint);
                }
                action.PreviewPerform(plotPoint);
                prev = action;
            }
            _endAction = prev;
        }

        public sealed override void CompletePreviewPerform(ISequenceDelegate plotPoint)
        {
            if (_endAction != null)
            {
                _endAction.CompletePreviewPerform(plotPoint);
            }
        }
    }
}
