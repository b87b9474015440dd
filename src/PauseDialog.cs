/*
 * In-level pause menu: buttons raise events for the level flow, and most destroy the dialog first,
 * relying on Destroy being deferred so the handler still runs. Replay raises its event without
 * destroying. Sound and music switches map volume to exactly 1 or 0, and onDestroy fires whenever
 * the dialog is destroyed by any path. The debug panel and premium buttons change state directly.
 */
#pragma warning disable 0649
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PauseDialog : MonoBehaviour, IBackButtonReceiver
{
	public event Action onBackToMapPressed;
	public event Action onReplayPressed;
	public event Action onResumePressed;
	public event Action onDestroy;

	public event Action onDebugLoseMatchesPressed;
	public event Action onDebugLoseMovesPressed;
	public event Action onDebugWinPressed;

	[SerializeField]
	private TextMeshProUGUI _levelText;

	[SerializeField]
	private GameObject _debugPanel;

	[SerializeField]
	private SwitchButton _soundButton;
	[SerializeField]
	private SwitchButton _musicButton;

	private void Start()
	{
		_debugPanel.SetActive(false);

		// A switch is on only when its volume is exactly 1, matching the 1 or 0 written by the
		// toggles.
		_soundButton.isOn = (AudioManager.instance.soundVolume == 1f);
		_musicButton.isOn = (AudioManager.instance.musicVolume == 1f);
	}

	private void OnDestroy()
	{
		// Because Destroy is deferred, this fires after the pressed button's own event.
		if (onDestroy != null)
			onDestroy();
	}

	public void Initialize(LevelReference levelRef)
	{
		_levelText.text = GameLocalizationSettings.main.levelDisplay.FormatLocalized(
			levelRef.worldReference.world.displayNumber,
			levelRef.level.displayNumber);
	}

	public void BackToMap()
	{
		GameObject.Destroy(gameObject);

		if (onBackToMapPressed != null)
			onBackToMapPressed();
	}

	public void Help()
	{
		ZenDesk.instance.OpenZenDeskUrl();
	}

	public void Replay()
	{
		if (onReplayPressed != null)
			onReplayPressed();
	}

	public void Resume()
	{
		GameObject.Destroy(gameObject);

		if (onResumePressed != null)
			onResumePressed();
	}

	public void DebugLoseMatches()
	{
		GameObject.Destroy(gameObject);

		if (onDebugLoseMatchesPressed != null)
			onDebugLoseMatchesPressed();
	}

	public void DebugLoseMoves()
	{
		GameObject.Destroy(gameObject);

		if (onDebugLoseMovesPressed != null)
			onDebugLoseMovesPressed();
	}

	public void DebugWin()
	{
		GameObject.Destroy(gameObject);

		if (onDebugWinPressed != null)
			onDebugWinPressed();
	}

	public void HandlePremiumAddPressed()
	{
		Currency currency = Inventory.instance.GetCurrency(CurrencyType.Premium);
		currency.Adjust(50);
	}

	public void HandlePremiumSubPressed()
	{
		Currency currency = Inventory.instance.GetCurrency(CurrencyType.Premium);
		// Subtracts at most the current total, e.g. a total of 30 becomes 0 rather than -20.
		currency.Adjust(-Mathf.Min(50, currency.total));
	}

	public void HandleSoundToggle(bool value)
	{
		AudioManager.instance.soundVolume = (value ? 1 : 0);
	}

	public void HandleMusicToggle(bool value)
	{
		AudioManager.instance.musicVolume = (value ? 1 : 0);
	}

	public void OnBackButtonPressed()
	{
		// The device back button behaves as Resume.
		Resume();
	}
}
