using UnityEngine;

namespace SoltaVex.Services.Localization {

	/// <summary>
	/// Shows a LocalizableString field's text in an editable area of the given number of lines.
	/// </summary>
	public class LocalizableStringTextAreaAttribute : PropertyAttribute {

		public readonly int lines;

		public LocalizableStringTextAreaAttribute (int lines) {
			this.lines = lines;
		}

	}

}
