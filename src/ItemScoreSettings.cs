/*
 * Central scoring table for items, board mechanics, big-match combos and the level-end bonus
 * sequence, stored as an asset. Item values are 1-based keys into parallel arrays. Combo levels
 * and extra-move counts are 0-based and clamp to the last entry when they run past the end.
 * Mechanic scores come from a list of per-type entries, and the objective score is the fallback
 * when a type has no entry. On enable, the asset turns its delay floats into reusable
 * WaitForSeconds objects, which coroutines yield.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu]
public class ItemScoreSettings : ScriptableObject {
	[Header("Scoring for Items")]
	[SerializeField] private int[] _scoreForValue;
	[SerializeField] private int[] _scorePerExtraItem;
	[SerializeField] private Color[] _colorForValue;
	[SerializeField] private int _maxItemBonus;

	[Header("Scoring for Mechanics")]
	[SerializeField] private int _scoreForObjective;
	[SerializeField] private List<MechanicScoreSetting> _scoreForMechanic = new List<MechanicScoreSetting>();

	[Header("Big Match Score Combos")]
	[SerializeField] private int[] _bigMatchThresholds;
	[SerializeField] private ComboLevelSetting[] _comboLevels;
	
	[Space, SerializeField] private bool _isComboStartMoveFree = true;
	[SerializeField] private bool _isComboChainMoveFree = true;
	[SerializeField] private bool _isComboBreakerMoveFree = true;
	
	[SerializeField, Space] private bool _isMaxComboMoveFree = true;
	[SerializeField] private int _maxComboBonusScore = 1000;
	[SerializeField] private CurrencyType _maxComboCurrencyBonusType;
	[SerializeField] private int _maxComboCurrencyBonusAmount = 1;
	[SerializeField] private bool _isMaxComboPowerupTemporary = true;

	[Space, SerializeField] private float _bigMatchBGDarkenDuration = 0.33f;
	[SerializeField] private float _bigMatchBGDarkenAlpha = 0.5f;

	[Header("Level End Bonus Sequence")]
	[SerializeField] private int _maxUpgrades = 5;
	[SerializeField] private int[] _scorePerExtraMove;
	[SerializeField] private int[] _endMultiplierPerExtraMove;
	[SerializeField] private float _speedOfTrailToUpgradeTarget = 1f;
	[SerializeField] private float _delayBetweenUpgrades = 1f;
	[SerializeField] private float _delayBetweenFlatScoreGains = 1f;
	[SerializeField] private float _delayBeforeCombining = 0.5f;
	[SerializeField] private float _delayBetweenCombines = 0.5f;
	[SerializeField] private float _delayBeforeWinScreen = 1f;

	/// <summary>
	/// These public waits are built in OnEnable from the private floats. Changing a float
	/// afterwards has no effect until OnEnable runs again.
	/// </summary>
	public WaitForSeconds delayBetweenUpgrades;
	public WaitForSeconds delayBetweenFlatScoreGains;
	
	[SerializeField] private GameObject _moveCounterParticleBurstPrefab;
	[SerializeField] private GameObject _particleTrailToUpgradeTargetPrefab;
	[SerializeField] private GameObject _upgradeParticleBurstPrefab;
	
	public WaitForSeconds delayBeforeCombining;
	public WaitForSeconds delayBetweenCombines;
	public WaitForSeconds delayBeforeWinScreen;


	#region Methods

	public int GetScoreForValue(int value) {
		return _scoreForValue[value - 1];
	}
	
	public int GetScorePerExtraItem(int value) {
		return _scorePerExtraItem[value - 1];
	}
	
	public Color GetColorForValue(int value) {
		// High values clamp to the last color. With 3 colors, value 5 reads element 2. Values of 0
		// or below still throw.
		return value <= _colorForValue.Length ? _colorForValue[value - 1] : _colorForValue[_colorForValue.Length-1];
	}

	public int maxItemBonus {
		get { return _maxItemBonus; }
	}

	public int scoreForObjective {
		get { return _scoreForObjective; }
	}

	/// <summary>
	/// Durability levels are 1-based here and shifted to 0-based for the entry. The first entry
	/// matching the type wins, and a type with no entry scores the objective amount.
	/// </summary>
	public int GetPointsForMechanic(MechanicType type, int durabilityLevel = 1) {
		MechanicScoreSetting result = _scoreForMechanic.FirstOrDefault(x => x.type == type);
		if (result == null) return _scoreForObjective;
		
		return result.GetPoints(durabilityLevel - 1);
	}
	
	/// <summary>
	/// Level 1 gives the same result as GetPointsForMechanic. For higher levels, types without
	/// durability score the objective amount, and others sum every level from the given one down to
	/// 1.
	/// </summary>
	public int GetTotalPointsRemainingForMechanic(MechanicType type, int durabilityLevel = 1) {
		if (durabilityLevel == 1) return GetPointsForMechanic(type, durabilityLevel);
		if (!type.HasDurability()) return _scoreForObjective;
		
		MechanicScoreSetting result = _scoreForMechanic.FirstOrDefault(x => x.type == type);
		if (result == null) return _scoreForObjective;
		
		return result.GetTotalPointsRemaining(durabilityLevel - 1);
	}
	
	public Color GetTintForMechanic(MechanicType type) {
		MechanicScoreSetting result = _scoreForMechanic.FirstOrDefault(x => x.type == type);
		// Grey is the fallback tint for types with no entry, matching the entry's own default.
		if (result == null) return Color.grey;
		
		return result.scoreCalloutTint;
	}
	
	public int GetBigMatchThresholdForValue(int value) {
		return _bigMatchThresholds[value - 1];
	}
	
	/// <summary>
	/// Valid combo indices run from 0 to this count minus one. Higher indices read the last level.
	/// </summary>
	public int maxComboLevel {
		get { return _comboLevels.Length; }
	}
	
	/// <summary>
	/// Clamps like the other combo getters. With 4 levels, comboLevel 6 reads entry 3. Negative
	/// levels or an empty array throw.
	/// </summary>
	public float GetComboMultiplier(int comboLevel) {
		return comboLevel < _comboLevels.Length ? _comboLevels[comboLevel].multiplier : _comboLevels[_comboLevels.Length-1].multiplier;
	}
	
	public Sprite GetRainbowForComboLevel(int comboLevel) {
		return comboLevel < _comboLevels.Length ? _comboLevels[comboLevel].rainbow : _comboLevels[_comboLevels.Length-1].rainbow;
	}
	
	public Sprite GetSpriteForComboChain(int comboLevel) {
		return comboLevel < _comboLevels.Length ? _comboLevels[comboLevel].chainCallout : _comboLevels[_comboLevels.Length - 1].chainCallout;
	}
	
	public Sprite GetSpriteForComboCompletion(int comboLevel) {
		return comboLevel < _comboLevels.Length ? _comboLevels[comboLevel].finishCallout : _comboLevels[_comboLevels.Length - 1].finishCallout;
	}
	
	public Color GetComboTint(int comboLevel) {
		return comboLevel < _comboLevels.Length ? _comboLevels[comboLevel].tint : _comboLevels[_comboLevels.Length - 1].tint;
	}

	public bool isComboStartMoveFree {
		get { return _isComboStartMoveFree; }
	}
	
	public bool isComboChainMoveFree {
		get { return _isComboChainMoveFree; }
	}
	
	public bool isComboBreakerMoveFree {
		get { return _isComboBreakerMoveFree; }
	}


	public bool isMaxComboMoveFree {
		get { return _isMaxComboMoveFree; }
	}
	
	public int maxComboBonusScore {
		get { return _maxComboBonusScore; }
	}
	
	public CurrencyType maxComboCurrencyBonusType {
		get { return _maxComboCurrencyBonusType; }
	}
	
	public int maxComboCurrencyBonusAmount {
		get { return _maxComboCurrencyBonusAmount; }
	}
	
	public bool isMaxComboPowerupTemporary {
		get { return _isMaxComboPowerupTemporary; }
	}


	public float bigMatchBGDarkenDuration {
		get { return _bigMatchBGDarkenDuration; }
	}
	
	public float bigMatchBGDarkenAlpha {
		get { return _bigMatchBGDarkenAlpha; }
	}


	/// <summary>
	/// Zero-based by move count, and high counts reuse the last score. Unlike the end multiplier,
	/// negative counts are not clamped here.
	/// </summary>
	public int GetScoreForExtraMove(int moveCount) {
		if (moveCount >= _scorePerExtraMove.Length) return _scorePerExtraMove[_scorePerExtraMove.Length-1];
		return _scorePerExtraMove[moveCount];
	}
	
	public int GetEndMultiplierForMovesRemaining(int moveCount) {
		// Negative counts are treated as 0 before the same clamp-to-last lookup.
		if (moveCount < 0) moveCount = 0;
		return moveCount < _endMultiplierPerExtraMove.Length ? _endMultiplierPerExtraMove[moveCount] : _endMultiplierPerExtraMove[_endMultiplierPerExtraMove.Length-1];
	}
	
	public int maxUpgrades {
		get { return _maxUpgrades; }
	}
	
	public float speedOfTrailToUpgradeTarget {
		get { return _speedOfTrailToUpgradeTarget; }
	}

	public GameObject moveCounterParticleBurstPrefab {
		get { return _moveCounterParticleBurstPrefab; }
	}

	public GameObject particleTrailToUpgradeTargetPrefab {
		get { return _particleTrailToUpgradeTargetPrefab; }
	}

	public GameObject upgradeParticleBurstPrefab {
		get { return _upgradeParticleBurstPrefab; }
	}

	/// <summary>
	/// Builds the cached waits whenever the asset is enabled, so coroutines can yield the same
	/// objects repeatedly without allocating new ones.
	/// </summary>
	private void OnEnable() {
		delayBetweenUpgrades = new WaitForSeconds(_delayBetweenUpgrades);
		delayBetweenFlatScoreGains = new WaitForSeconds(_delayBetweenFlatScoreGains);
		delayBeforeCombining = new WaitForSeconds(_delayBeforeCombining);
		delayBetweenCombines = new WaitForSeconds(_delayBetweenCombines);
		delayBeforeWinScreen = new WaitForSeconds(_delayBeforeWinScreen);
	}
	
	#endregion

	#region Nested Data

	/// <summary>
	/// One scoring entry per mechanic type. If the list holds duplicates, only the first is ever
	/// found.
	/// </summary>
	[Serializable]
	class MechanicScoreSetting {
		[SerializeField] private MechanicType _type;
		/// <summary>
		/// Indexed by 0-based durability level. Each element is the score for breaking the mechanic
		/// at that level.
		/// </summary>
		[SerializeField] private int[] _pointsForDurabilityLevel;
		[SerializeField] private Color _scoreCalloutTint = Color.grey;
		
		#region Field Access
		
		public MechanicType type { get { return _type; } }
		public Color scoreCalloutTint { get { return _scoreCalloutTint; }}
		
		#region Methods
		
		public int GetPoints(int durabilityLevel) {
			return _pointsForDurabilityLevel[durabilityLevel];
		}
		
		/// <summary>
		/// Sums elements from the given index down to 0. With points [10, 20, 30] and index 2, the
		/// result is 30 + 20 + 10 = 60.
		/// </summary>
		public int GetTotalPointsRemaining(int durabilityLevel) {
			int sum = 0;
			for (int ii = durabilityLevel; ii >= 0; ii--) {
				sum += _pointsForDurabilityLevel[ii];
			}
			return sum;
		}
		
		#endregion

		#endregion
	}
	
	#endregion
}
