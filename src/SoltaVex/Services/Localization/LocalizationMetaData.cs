using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Services.Localization {

	/// <summary>
	/// Describes the "localization" bundle: the names of the language libraries it holds, each of
	/// which loads as a LocalizationLibrary asset of that name.
	/// </summary>
	public class LocalizationMetaData : ScriptableObject {

		[SerializeField]
		List<string> _languages = new List<string> ();

	}

}
