#pragma warning disable 0649
using System.Collections;
using SoltaVex.Services.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows the level's first goal before play starts. It closes on a tap or after
/// IntroGoalSettings.secondsBeforeAutoClose; the caller waits on the returned routine.
/// </summary>
public class IntroGoalDisplay : MonoBehaviour, IPointerClickHandler
{
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private Image _icon;
	[SerializeField]
	private TextMeshProUGUI _goalText;
	[SerializeField]
	private LocalizableString _scoreGoalText;

	private bool _tapped;

	/// <summary>
	/// Make-item goal: shows the gem of value detail; the text gets amount as {0} and detail as {1}.
	/// </summary>
	public IEnumerator Show(IntroGoalSettings.IntroGoalData setting, int amount, int detail)
	{
		return ShowRoutine(Main.instance.GetItemSpriteSet(detail).normal, string.Format(setting.text, amount, detail));
	}

	/// <summary>
	/// Mechanic goal: the text gets the amount as {0}.
	/// </summary>
	public IEnumerator Show(IntroGoalSettings.IntroGoalData setting, int amount)
	{
		return ShowRoutine(setting.sprite, string.Format(setting.text, amount));
	}

	/// <summary>
	/// For levels with no objectives, whose goal is the score.
	/// </summary>
	public IEnumerator ShowScoreGoal()
	{
		return ShowRoutine(UISettings.instance.scoreObjectiveIcon, _scoreGoalText);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		_tapped = true;
	}

	private IEnumerator ShowRoutine(Sprite icon, string text)
	{
		_icon.sprite = icon;
		_goalText.text = text;
		_tapped = false;
		gameObject.SetActive(true);

		yield return _animator.PlayToCompletion("Open");

		float closeTime = Time.time + GameplayConfig.instance.introGoalSettings.secondsBeforeAutoClose;
		yield return new WaitUntil(() => _tapped || Time.time >= closeTime);

		yield return _animator.PlayToCompletion("Close");
		gameObject.SetActive(false);
	}
}
