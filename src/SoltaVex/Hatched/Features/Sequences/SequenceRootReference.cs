/*
 * Resolves to the template root GameObject that the delegate reports. It carries no fields, so
 * cloning just creates a new instance.
 */
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences
{
    public class SequenceRootReference : SequenceObjectReference
    {
        public static SequenceRootReference Create()
        {
            return ScriptableObject.CreateInstance<SequenceRootReference>();
        }

        public override GameObject Resolve(ISequenceDelegate del)
        {
            return del.LookupTemplateRoot();
        }

        public override SequenceObjectReference Clone()
        {
            return Create();
        }

        public override bool Equals(object o)
        {
            // With nothing to compare, any two instances of this type count as equal, and anything
            // else as unequal.
            return (o as SequenceRootReference) != null;
        }

        public override string ToString()
        {
            return string.Format("Template");
        }
    }
}
