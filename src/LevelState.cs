/*
 * Save data for one level: its high score, failure count and best completed difficulty. Each
 * setter keeps the value it replaces so callers can compare before and after. Locking is computed
 * from the previous level rather than stored.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelState
{
	[SerializeField]
	[SerializedName("LREF")]
	LevelReference _levelReference;

	[SerializeField]
	[SerializedName("HS")]
	float _highScore;

	[SerializeField]
	[SerializedName("LFAIL")]
	int _failCount;

	[SerializeField]
	[SerializedName("DIF")]
	Difficulty _completedDifficulty = Difficulty.None;

	[SerializeField]
	[SerializedName("PDIF")]
	Difficulty _previousCompletedDifficulty = Difficulty.None;

	public LevelState(LevelReference levelReference)
	{
		_levelReference = levelReference;
		_completedDifficulty = Difficulty.None;
	}

	public LevelReference levelReference => _levelReference;

	public bool locked
	{
		get
		{
            var previousLevelRef = _levelReference.level.previousLevel;
            // Locked while the previous level has no completed difficulty, or when this is an egg
            // level whose world has not unlocked eggs. A first level with no predecessor is locked
            // only by the egg rule.
            return (previousLevelRef != null &&
                    previousLevelRef.levelState.completedDifficulty == Difficulty.None)
                   || (_levelReference.level.isEggLevel && !_levelReference.worldReference.world.worldState.isEggLevelUnlocked);
		}
	}

	/// <summary>
	/// Used for followers, since locked is subject to change from the completedDifficulty for unlocking the next previous level.
	/// </summary>
	public bool wasPreviouslyLocked
	{
		get
		{
			var previousLevelRef = _levelReference.level.previousLevel;
			// Reads the previous level's prior completion, so this still reports locked after that
			// level is completed until its UpdatePreviousState runs.
			return (previousLevelRef != null &&
					previousLevelRef.levelState.previousCompletedDifficulty == Difficulty.None);
		}
	}

	public Difficulty completedDifficulty
	{
		get { return _completedDifficulty; }
		set
		{
			// The old value shifts into previousCompletedDifficulty on every assignment, even when
			// the value is unchanged.
			_previousCompletedDifficulty = _completedDifficulty;
			_completedDifficulty = value;
		}
	}

	public Difficulty previousCompletedDifficulty => _previousCompletedDifficulty;

	public void UpdatePreviousState()
	{
		_previousCompletedDifficulty = _completedDifficulty;
	}

	public Difficulty currentDifficulty
	{
		get { return _completedDifficulty.Next(); }
	}

	public float highScore
	{
		get { return _highScore; }
		set
		{
			// previousHighScore is an unserialized auto-property, so after loading it is 0 until
			// the next assignment.
			previousHighScore = _highScore;
			_highScore = value;
		}
	}

	public float previousHighScore
	{
		get;
		private set;
	}

	public int failCount => _failCount;

	public void Failed()
	{
		_failCount += 1;
	}

	public void ResetFailCount()
	{
		_failCount = 0;
	}
}
