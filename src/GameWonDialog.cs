#pragma warning disable 0649
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shown when a level is won: level number, score and the stars earned. Stars appear one after
/// another; those earned for the first time fill with an animation.
/// </summary>
public class GameWonDialog : MonoBehaviour
{
	public Action onNextPressed;

	[SerializeField] private TextMeshProUGUI _levelText;
	[SerializeField] private TextMeshProUGUI _scoreText;
	[SerializeField] private List<StarDisplay> _stars;
	[SerializeField] private float _starAppearInterval = 0.3f;

	/// <summary>
	/// stars is the difficulty reached this time (None for no star), previousStars the best before.
	/// </summary>
	public void Initialize(Difficulty stars, Difficulty previousStars, int score, LevelReference levelReference)
	{
		_levelText.text = GameLocalizationSettings.main.levelOnlyDisplay.FormatLocalized(levelReference.level.displayNumber);
		_scoreText.text = score.ToString();

		for (int i = 0; i < _stars.Count; i++)
		{
			_stars[i].Initialize(this);
			_stars[i].Appear(i * _starAppearInterval);
			if (i <= (int)stars)
				_stars[i].Fill(i > (int)previousStars);
		}
	}

	public void Next()
	{
		if (onNextPressed != null) onNextPressed();
	}
}
