/*
 * Marks action classes for listing, with an optional menu string that defaults to null.
 */
using System;

namespace SoltaVex.Hatched.Features.Sequences.Attributes
{
	public class SequenceListedActionAttribute : Attribute
	{
		public SequenceListedActionAttribute(string menu = null) {
			this.menu = menu;
		}

		public string menu { get; private set; }
	}
}
