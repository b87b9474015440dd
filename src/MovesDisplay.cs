#pragma warning disable 0649
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD counter of the moves left. An animated change flashes it white; at few moves left it turns
/// to the warning colour unless overrideLowWarning is set (intro, end of level).
/// </summary>
public class MovesDisplay : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _movesText;
	[SerializeField]
	private Image _flashImage;
	[SerializeField]
	private GameObject _freeMovesIndicator;
	[SerializeField]
	private int _lowMovesThreshold = 5;
	[SerializeField]
	private Color _normalColor = Color.white;
	[SerializeField]
	private Color _warningColor = Color.red;
	[SerializeField]
	private Color _clearColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	[SerializeField]
	private Color _flashColor = Color.white;

	private int _value;
	private bool _overrideLowWarning;
	private bool _isShowingWarning;
	private Coroutine _flashCoroutine;
	private Coroutine _warningCoroutine;
	private Action _onFlashComplete;

	public bool overrideLowWarning
	{
		set
		{
			_overrideLowWarning = value;
			UpdateWarningState();
		}
	}

	public void SetValue(int value)
	{
		_value = value;
		_movesText.text = value.ToString();
		UpdateWarningState();
	}

	/// <summary>
	/// speed divides the flash duration. onComplete always runs: at once while the counter is
	/// hidden, and before the next flash when one is cut short.
	/// </summary>
	public void SetValueWithAnimation(int value, float speed, Action onComplete)
	{
		FinishFlash();
		SetValue(value);
		_onFlashComplete = onComplete;

		if (gameObject.activeInHierarchy)
			_flashCoroutine = StartCoroutine(FlashRoutine(GameplayConfig.instance.movesDisplaySettings.whiteOutDuration / speed));
		else
			FinishFlash();
	}

	public void SetFreeMovesState(bool free)
	{
		_freeMovesIndicator.SetActive(free);
	}

	private void OnDisable()
	{
		// Coroutines stop with the object, so a waiting caller is released here.
		FinishFlash();
	}

	private IEnumerator FlashRoutine(float duration)
	{
		float t = 0f;

		while (t < 1f)
		{
			_flashImage.color = Color.LerpUnclamped(_clearColor, _flashColor, GameplayConfig.instance.movesDisplaySettings.whiteOutCurve.Evaluate(t));
			yield return null;
			t += Time.deltaTime / duration;
		}

		_flashCoroutine = null;
		FinishFlash();
	}

	private void FinishFlash()
	{
		if (_flashCoroutine != null)
		{
			StopCoroutine(_flashCoroutine);
			_flashCoroutine = null;
		}

		_flashImage.color = _clearColor;

		Action onComplete = _onFlashComplete;
		_onFlashComplete = null;
		if (onComplete != null)
			onComplete();
	}

	private void UpdateWarningState()
	{
		bool showWarning = !_overrideLowWarning && _value <= _lowMovesThreshold;
		if (showWarning == _isShowingWarning)
			return;

		_isShowingWarning = showWarning;

		if (_warningCoroutine != null)
		{
			StopCoroutine(_warningCoroutine);
			_warningCoroutine = null;
		}

		if (showWarning && gameObject.activeInHierarchy)
			_warningCoroutine = StartCoroutine(Tweens.ColorOverTime(_movesText, _warningColor, GameplayConfig.instance.movesDisplaySettings.transitionToWarningDuration));
		else
			_movesText.color = showWarning ? _warningColor : _normalColor;
	}
}
