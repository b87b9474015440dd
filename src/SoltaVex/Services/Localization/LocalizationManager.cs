using System;

namespace SoltaVex.Services.Localization {

	/// <summary>
	/// Holds the current library. Init creates the instance once; calling it again keeps it, so
	/// listeners of onLocalizationChanged stay subscribed across reloads. The meta data lists the
	/// bundle's languages, but the game picks its library by name, so nothing of it is kept.
	/// </summary>
	public class LocalizationManager {

		static LocalizationManager _instance;

		public static LocalizationManager Instance {
			get { return _instance; }
		}

		public static bool isInitialized {
			get { return _instance != null; }
		}

		public event Action<LocalizationLibrary> onLocalizationChanged;

		LocalizationLibrary _library;

		LocalizationManager () {
		}

		public static void Init (LocalizationMetaData metaData) {
			if (_instance == null) {
				_instance = new LocalizationManager ();
			}
		}

		public void SetLibrary (LocalizationLibrary library) {
			_library = library;
			if (onLocalizationChanged != null) {
				onLocalizationChanged (library);
			}
		}

		/// <summary>
		/// The current library's text for the key, or the key itself when there is no library or the
		/// library lacks it.
		/// </summary>
		public string GetString (string key) {
			string value;
			if (_library != null && _library.TryGetString (key, out value)) {
				return value;
			}
			return key;
		}

	}

}
