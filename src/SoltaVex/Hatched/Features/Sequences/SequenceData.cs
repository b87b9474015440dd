/*
 * Stores an Inspector-edited list of sequence actions as an asset and hands callers a read-only
 * view of it.
 */
using SoltaVex.Hatched.Features.Sequences.Actions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences
{
    [CreateAssetMenu]
    public class SequenceData : ScriptableObject
    {
        [SerializeField] List<SequenceAction> _actions;
        public ReadOnlyCollection<SequenceAction> actions { get { return _actions.AsReadOnly(); } }
    }
}
