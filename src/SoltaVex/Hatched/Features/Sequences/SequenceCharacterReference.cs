/*
 * Object reference identified by a character name and resolved through the delegate's
 * LookupCharacterRoot; cloning and equality both go by that name alone.
 */
using UnityEngine;
using SoltaVex.Hatched.Features.Sequences.Attributes;

namespace SoltaVex.Hatched.Features.Sequences {
	public class SequenceCharacterReference : SequenceObjectReference {
		[SerializeField, ContextCharacter]
		private string _character;

		/// <summary>
		/// Helper function to create one inline.
		/// </summary>
		public static SequenceCharacterReference Create(string character) {
			// Created through ScriptableObject.CreateInstance, as the generic call requires, and
			// then the name is set directly.
			var res = ScriptableObject.CreateInstance<SequenceCharacterReference>();
			res._character = character;
			return res; 
		}

		public string character {
			get {
				return _character;
			}
		}

		public override GameObject Resolve (ISequenceDelegate del)
		{
			return del.LookupCharacterRoot (_character);
		}

		public override string ToString ()
		{
			return _character;
		}

		public override SequenceObjectReference Clone ()
		{
			return Create (_character);
		}

		public override bool Equals (object o)
		{
			// Two references are equal when both are SequenceCharacterReference with the same name
			// string; null or any other type gives false.
			var obj = o as SequenceCharacterReference;
			return obj != null && obj._character == _character;
		}
			
	}
}
