/*
 * Base asset for references that clone themselves and resolve to a GameObject through a sequence
 * delegate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoltaVex.Hatched.Features.Sequences
{
    public abstract class SequenceObjectReference : ScriptableObject
    {
        public abstract SequenceObjectReference Clone();
        public abstract GameObject Resolve(ISequenceDelegate del);
    }
}
