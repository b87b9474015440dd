/*
 * Reminder prompt about powerups: it opens, waits for a tap, then closes and destroys itself. Taps
 * during the open animation are ignored, and Close runs its close sequence and onClosing only once
 * however often it is called.
 */
#pragma warning disable 0649
using System.Collections;
using System;
using UnityEngine;
using TMPro;

public class PowerupPromptDialog : MonoBehaviour
{
	public Action onClosing;

	[SerializeField]
	private Animator _anim;
	[SerializeField]
	private TextMeshProUGUI _text;

	private Coroutine _openRoutine;
	private Coroutine _closeRoutine;
	private bool _isOpening;
	private bool _isTapped;

	public void Initialize(bool hasFreePowerups)
	{
		if (hasFreePowerups)
			_text.text = Main.instance.localizationSettings.gameLocalizationSettings.powerupDragonFreeReminder;
		else
			_text.text = Main.instance.localizationSettings.gameLocalizationSettings.powerupDragonReminder;

		_openRoutine = StartCoroutine(OpenRoutine());
	}

	private IEnumerator OpenRoutine()
	{
		_isOpening = true;
		yield return _anim.PlayToCompletion("Open");
		_isOpening = false;

		yield return new WaitUntil(() => _isTapped);

		// Cleared before Close so Close does not stop this running routine.
		_openRoutine = null;
		Close();
	}

	public void OnPress()
	{
		if (!_isOpening)
			_isTapped = true;
	}

	public void Close()
	{
		if (_openRoutine != null)
		{
			StopCoroutine(_openRoutine);
			_openRoutine = null;
		}

		// _closeRoutine is never reset, so later calls do nothing.
		if (_closeRoutine == null)
		{
			if (onClosing != null)
				onClosing();

			_closeRoutine = StartCoroutine(_anim.PlayToCompletion("Close", 0, () => Destroy(gameObject)));
		}
	}
}
