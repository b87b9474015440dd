/*
 * Dialogue shows one character's line, waits for input and then hides that character's bubble.
 * DialogueSet runs an ordered list of these lines as a single group action, starting with one
 * freshly created line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{

    public class Dialogue : SequenceAction
    {
        [SerializeField, ContextCharacter]
        private string _character;

        [SerializeField]
        private string _text;

        public string character { get { return _character; } }
        public string text { get { return _text; } }

        /// <summary>
        /// The bubble is hidden only after the WaitForInput enumerator finishes, so the line stays
        /// up until that wait ends.
        /// </summary>
        public override IEnumerator Perform(ISequenceDelegate plotPoint)
        {
            plotPoint.SetDialogueText(_character, _text);
            yield return plotPoint.WaitForInput();
            plotPoint.ShowCharacterBubble(_character, false);
        }

        /// <summary>
        /// Preview leaves the line showing; CompletePreviewPerform hides the bubble, which a group
        /// preview calls just before the next line previews.
        /// </summary>
        public override void PreviewPerform(ISequenceDelegate plotPoint)
        {
            plotPoint.SetDialogueText(_character, _text);
        }

        public override void CompletePreviewPerform(ISequenceDelegate plotPoint)
        {
            plotPoint.ShowCharacterBubble(_character, false);
        }
    }

    /// <summary>
    /// A conversation is an ordered list of Dialogue.
    /// </summary>
    [SequenceListedAction(menu: null)]
    public class DialogueSet : SequenceGroupAction
    {
        [SerializeField]
        private List<Dialogue> _lines = new List<Dialogue>();

        public override IEnumerable<SequenceAction> subActions { get { return _lines.Cast<SequenceAction>(); } }

        /// <summary>
        /// Runs from the sealed group Initialize after owningData is set, so the first line shares
        /// the set's owning data.
        /// </summary>
        protected override void InitializeSubActions(SequenceData owningData)
        {
            var firstLine = Create(typeof(Dialogue), owningData) as Dialogue;
            _lines.Add(firstLine);
        }

        protected override void OnDestroy()
        {
            // Nothing to destroy here.
        }
    }
}
