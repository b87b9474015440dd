/*
 * Drives a world-map level node's look from its Level's state. Initialize shows the level number,
 * the peak icon and an idle pose for the previously seen state. The intro routines reveal the node
 * and unlock it. ShowUpdateStateFeedbackCoroutine then animates one step at a time from the
 * remembered _previousState up to the current state, and afterwards hands the result back to the
 * level through UpdatePreviousState.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class LevelNode : LevelNodeBase {
	[Header("Prefab References")]
	[SerializeField] private TextMeshPro _levelNumberText;
	[SerializeField] private SpriteRenderer _effectsOverlay;
	[SerializeField] private ParticleSystem _unlockBurst;
	[SerializeField] private GameObject _peakIcon;

	Level _level;

	LevelNodeState _previousState;
	public override Level level => _level;

	/// <summary>
	/// Maps the lock flag and the completed difficulty to a node state. The +2 cast relies on each
	/// star state sitting two places after the matching Difficulty value in LevelNodeState.
	/// </summary>
	LevelNodeState GetNodeState(bool previousState = false) {
		if (previousState) {
			if (_level.levelState.wasPreviouslyLocked) {
				return LevelNodeState.Locked;
			}

			return  (LevelNodeState)((int)_level.levelState.previousCompletedDifficulty + 2);
		}
		else {
			if (_level.levelState.locked) {
				return LevelNodeState.Locked;
			}

			return (LevelNodeState)((int)_level.levelState.completedDifficulty + 2);
		}
	}

	/// <summary>
	/// The previous state is captured before PlayIdle, so a later update feedback has a starting
	/// point. The shown number is one-based, so index 0 displays as 1.
	/// </summary>
	public void Initialize(Level level){
		_level = level;

		_levelNumberText.text = (_level.indexInWorld + 1).ZeroPad(2);

		_peakIcon.SetActive(level.isPeak);

		_previousState = GetNodeState(true);
		Initialize();

		PlayIdle();
	}

	public override void IntroSequenceSetup() {
		gameObject.SetActive(false);
		for (int i = 0; i <= (int)Difficulty.Hard; i++) {
			_stars[i].gameObject.SetActive(false);
		}
	}

	public override void IntroSequenceActivate(System.Action onComplete = null) {
		gameObject.SetActive(true);
		StartCoroutine(IntroSequenceRoutine(onComplete));
	}

	IEnumerator IntroSequenceRoutine(System.Action onComplete) {
		AudioManager.instance.PlaySound("world_levelnode_reveal");
		yield return StartCoroutine(_anim.PlayToCompletion("Appear"));

		// Locked levels stop after appearing and keep their stars hidden.
		if (!_level.levelState.locked) {
			AudioManager.instance.PlaySound("world_levelnode_unlock");
			yield return StartCoroutine(_anim.PlayToCompletion("Unlock"));
			StartCoroutine(AnimateStarsAppearing(0f));
		}

		onComplete?.Invoke();
	}

	void PlayIdle() {
		if (_level.levelState.wasPreviouslyLocked) {
			_anim.Play("Locked");
			for (int i = 0; i <= (int)Difficulty.Hard; i++) {
				_stars[i].gameObject.SetActive(false);
			}
			return;
		}

		if (_level.levelState.previousCompletedDifficulty == Difficulty.None) {
			_anim.Play("Unlocked");
		}
		else if (_level.levelState.previousCompletedDifficulty < Difficulty.Hard) {
			_anim.Play("PartiallyCompleted");
		}
		else {
			_anim.Play("Completed");
		}

		// Stars are filled instantly because the idle pose shows the old state without animation.
		for (int i = 0; i <= (int)_level.levelState.previousCompletedDifficulty; i++) {
			_stars[i].Fill(false);
		}
	}

	protected override IEnumerator ShowUpdateStateFeedbackCoroutine(System.Action onComplete) {
		var newNodeState = GetNodeState();

		// Walks the enum one state per pass and plays the feedback for leaving each state. For
		// example, going from Star0 up two states fills star 0, then star 1. A fill started right
		// after Unlock waits inside StarDisplay until the star's appear animation ends.
		while (newNodeState > _previousState) {
			if (_previousState ==  LevelNodeState.Locked) {
				AudioManager.instance.PlaySound("world_levelnode_unlock");

				yield return StartCoroutine(_anim.PlayToCompletion("Unlock"));
				StartCoroutine(AnimateStarsAppearing(0f));
			}
			else if (_previousState == LevelNodeState.Star0) {
				_anim.Play("PartiallyCompleted");
				_stars[0].Fill(animate: true);
			}
			else if (_previousState == LevelNodeState.Star1) {
				_stars[1].Fill(animate: true);
			}
			else if (_previousState == LevelNodeState.Star2) {
				_stars[2].Fill(animate: true);

				AudioManager.instance.PlaySound("world_levelnode_complete");
				yield return StartCoroutine(_anim.PlayToCompletion("Complete"));
			}

			_previousState++;
		}

		// Runs only after every step, so the level's stored previous state matches what is now
		// shown.
		_level.levelState.UpdatePreviousState();
		onComplete?.Invoke();
	}

	protected override IEnumerator ShowGainStarFeedbackCoroutine(System.Action onComplete) {
		yield break;
	}
}
