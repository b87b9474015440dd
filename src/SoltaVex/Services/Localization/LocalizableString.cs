using System;
using UnityEngine;

namespace SoltaVex.Services.Localization {

	/// <summary>
	/// A key into the current localization library. Converting it to string looks the key up in the
	/// library set on LocalizationManager.Instance; before the manager is initialized, or for a key
	/// the library lacks, the key itself comes back.
	/// </summary>
	[Serializable]
	public class LocalizableString {

		[SerializeField]
		string _key;

		public static implicit operator string (LocalizableString localizableString) {
			// Null stays null, so "customText == null" checks work through the conversion.
			if ((object)localizableString == null) {
				return null;
			}
			return LocalizationManager.isInitialized ? LocalizationManager.Instance.GetString (localizableString._key) : localizableString._key;
		}

		/// <summary>
		/// The localized text used as a string.Format pattern, e.g. "Level {0}-{1}".
		/// </summary>
		public string FormatLocalized (params object[] args) {
			return string.Format ((string)this, args);
		}

		public override string ToString () {
			return (string)this;
		}

	}

}
