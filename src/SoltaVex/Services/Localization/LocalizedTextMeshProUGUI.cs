/*
 * Keeps a sibling TextMeshProUGUI showing the referenced localizable string. In play mode,
 * enabling starts a coroutine that waits for LocalizationManager to initialize, sets the text,
 * then subscribes to localization changes. Disabling stops that wait and unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using SoltaVex.Services.Localization;

namespace SoltaVex.Services.Localization {

	[ExecuteInEditMode]
	[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
	public class LocalizedTextMeshProUGUI : MonoBehaviour {

		[LocalizableStringReference]
		[SerializeField]
		LocalizableString _stringReference;

		TMPro.TextMeshProUGUI _tmpUGUI;

		Coroutine _attachCoroutine;

		void OnEnable () {
			_tmpUGUI = _tmpUGUI ?? GetComponent<TMPro.TextMeshProUGUI> ();
			if (Application.isPlaying) {
				_attachCoroutine = StartCoroutine (HookUpLocalization ());
				if (LocalizationManager.isInitialized) {
					UpdateText ();
				}
			}
		}

		void OnDisable () {
			if (_attachCoroutine != null ) {
				StopCoroutine (_attachCoroutine);
			}

			// Removing a handler that was never added is a no-op, so this is harmless if the
			// coroutine never reached its subscription.
			if (LocalizationManager.isInitialized) {
				LocalizationManager.Instance.onLocalizationChanged -= HandleLocalizationChanged;
			}
		}

		IEnumerator HookUpLocalization () {
			yield return new WaitUntil (delegate {
				return LocalizationManager.isInitialized;
			});
			UpdateText ();
			LocalizationManager.Instance.onLocalizationChanged += HandleLocalizationChanged;
		}
		
		void HandleLocalizationChanged (LocalizationLibrary library) {
			UpdateText ();
		}

		void UpdateText () {
			_tmpUGUI.text = _stringReference;
		}

	}

}
