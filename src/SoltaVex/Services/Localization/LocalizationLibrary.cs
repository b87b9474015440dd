using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Services.Localization {

	/// <summary>
	/// One language's texts, loaded from the "localization" bundle under the language's name (e.g.
	/// "english"). Keys and values are parallel lists so the asset serializes as plain data; the
	/// lookup table is built on first use.
	/// </summary>
	public class LocalizationLibrary : ScriptableObject {

		[SerializeField]
		List<string> _keys = new List<string> ();
		[SerializeField]
		List<string> _values = new List<string> ();

		Dictionary<string, string> _lookup;

		public bool TryGetString (string key, out string value) {
			if (_lookup == null) {
				_lookup = new Dictionary<string, string> ();
				// A repeated key keeps its last value.
				for (int i = 0; i < _keys.Count && i < _values.Count; i++) {
					_lookup[_keys[i]] = _values[i];
				}
			}
			value = null;
			return key != null && _lookup.TryGetValue (key, out value);
		}

	}

}
