/*
 * Tunable rules for when to offer the powerup prompt during a level.
 */
using UnityEngine;

[CreateAssetMenu()]
public class FTUESettings : ScriptableObject
{
    public int movesThreshold { get { return _movesThreshold; } }
    public int failsRequiredPerLevel { get { return _failsRequiredPerLevel; } }
    public int failsRequiredGlobally { get { return _failsRequiredGlobally; } }

    [SerializeField] private bool _showEvenWithoutFreePowerups;
    [Header("Powerup Prompt")]
    [SerializeField] private int _movesThreshold = 5;
    [SerializeField] private int _failsRequiredPerLevel = 3;
    [SerializeField] private int _failsRequiredGlobally = 10;
    [SerializeField] private bool _alwaysShowWithFreePowerups = true;

    public bool ShouldShowPowerupPrompt(int moves, int failsOnThisLevel, bool hasFreePowerups)
    {
        // The prompt shows only when moves equals the threshold exactly. With defaults of 5, 3 and
        // 10, having free powerups is enough on its own. Without them,
        // _showEvenWithoutFreePowerups must be set and there must be 10 global fails or 3 fails on
        // this level.
        return moves == _movesThreshold
                && (hasFreePowerups || _showEvenWithoutFreePowerups)
                && ((hasFreePowerups && _alwaysShowWithFreePowerups)
                    || PlayerProgress.instance.globalFailCount >= _failsRequiredGlobally
                    || failsOnThisLevel >= _failsRequiredPerLevel);
    }
}
