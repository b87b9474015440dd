using UnityEngine;

namespace SoltaVex.Services.Localization {

	/// <summary>
	/// Marks a LocalizableString field that refers to an existing key rather than holding its own
	/// text; the inspector offers the keys to pick from.
	/// </summary>
	public class LocalizableStringReferenceAttribute : PropertyAttribute {

	}

}
