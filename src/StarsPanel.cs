using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The row of stars on a level dialog, one star per difficulty: star 0 is Easy, 1 Medium, 2 Hard.
/// Each star is an Image with an Animator that has a "Fill" state.
/// </summary>
public class StarsPanel : MonoBehaviour {
	[SerializeField] private List<Image> _stars;
	[SerializeField] private Sprite _empty;
	[SerializeField] private Sprite _filled;

	/// <summary>
	/// Shows at once the stars earned up to completedDifficulty (None shows all empty).
	/// </summary>
	public void Initialize(Difficulty completedDifficulty) {
		for (int i = 0; i < _stars.Count; i++) {
			_stars[i].sprite = i <= (int)completedDifficulty ? _filled : _empty;
		}
	}

	/// <summary>
	/// Plays the fill of each star up to completedDifficulty in turn. Stars above
	/// previousDifficulty are the new ones: they turn filled as their fill ends and are reported to
	/// onStarFilled with their index. onComplete runs after the last one.
	/// </summary>
	public void FillStars(Difficulty previousDifficulty, Difficulty completedDifficulty, Action<int> onStarFilled, Action onComplete) {
		StartCoroutine(FillStarsRoutine(previousDifficulty, completedDifficulty, onStarFilled, onComplete));
	}

	IEnumerator FillStarsRoutine(Difficulty previousDifficulty, Difficulty completedDifficulty, Action<int> onStarFilled, Action onComplete) {
		for (int i = 0; i <= (int)completedDifficulty && i < _stars.Count; i++) {
			yield return _stars[i].GetComponent<Animator>().PlayToCompletion("Fill");
			_stars[i].sprite = _filled;

			if (i > (int)previousDifficulty && onStarFilled != null) {
				onStarFilled(i);
			}
		}

		if (onComplete != null) {
			onComplete();
		}
	}
}
