/*
 * Holds tunable economy values as a ScriptableObject asset that can be created from the editor's
 * Create menu, with read-only properties over the inspector fields. Its only logic adds up
 * star-tier premium rewards.
 */
using UnityEngine;

[CreateAssetMenu]
public class EconomySettings : ScriptableObject {
    [Header("Premium Currency")]
    [SerializeField]
    private int _startingPremiumAmount = 5000000;
    public int startingPremiumAmount { get { return _startingPremiumAmount; } }

    [Header("Extra Moves/Time")]
    [SerializeField]
    private int _movesGainedFromUsage = 5;
    public int movesGainedFromUsage { get { return _movesGainedFromUsage; } }

    [SerializeField]
    private int _secondsGainedFromUsage = 15;
    public int secondsGainedFromUsage { get { return _secondsGainedFromUsage; } }

    [Header("Lives")]
    [SerializeField]
    private int _livesCap = 3000;
    public int livesCap { get { return _livesCap; } }

    [SerializeField]
    [Tooltip("In Seconds")]
    private double _livesRegenRate = 10000;
    public double livesRegenRate { get { return _livesRegenRate; } }

    [Header("No Moves Spinner")]
    [SerializeField]
    private int _durationBetweenFreeSpins = 1;
    public int durationBetweenFreeSpins { get { return _durationBetweenFreeSpins; } }

    [Header("Star Coin-Rewards")]
    [SerializeField]
    private int _premiumRewardEasyStar = 50000;
    public int premiumRewardEasyStar { get { return _premiumRewardEasyStar; } }
    [SerializeField]
    private int _premiumRewardMediumStar = 10000;
    public int premiumRewardMediumStar { get { return _premiumRewardMediumStar; } }
    [SerializeField]
    private int _premiumRewardHardStar = 150000;
    public int premiumRewardHardStar { get { return _premiumRewardHardStar; } }

    /// <summary>
    /// Adds the reward of every tier newly reached, meaning one above fromDifficulty but at or
    /// below toDifficulty; this relies on Easy &lt; Medium &lt; Hard in Difficulty's order.
    /// Example: Easy to Hard adds Medium and Hard, 10000 + 150000 = 160000 with the defaults. Equal
    /// or falling difficulties give 0.
    /// </summary>
    public int GetPremiumRewardCountForCompletingDifficulty(Difficulty fromDifficulty, Difficulty toDifficulty) {
        int result = 0;
        if (toDifficulty >= Difficulty.Easy && fromDifficulty < Difficulty.Easy) {
            result += premiumRewardEasyStar;
        }
        if (toDifficulty >= Difficulty.Medium && fromDifficulty < Difficulty.Medium) {
            result += premiumRewardMediumStar;
        }
        if (toDifficulty >= Difficulty.Hard && fromDifficulty < Difficulty.Hard) {
            result += premiumRewardHardStar;
        }
        return result;
    }
}
