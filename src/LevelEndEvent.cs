/*
 * Analytics event fired as "levelEnd" that snapshots one level attempt: outcome, score, goal
 * state, timing, remaining moves and time, star counts, combos, best gem and powerups. Every value
 * is captured at construction. AddEventData then appends these fields after the campaign, world
 * and level fields written by the base classes.
 */
using Hashtable = System.Collections.Hashtable;

public class LevelEndEvent : BaseLevelEvent
{
    protected bool _won;
    protected string _reason;
    protected int _score;
    protected string _goalStatus;
    protected int _duration;
    protected int _movesRemaining;
    protected int _timeRemaining;
    protected int _extraMovesUsed;
    /// <summary>
    /// Only _starsWorld is computed rather than passed in; it is read from the inventory at
    /// construction.
    /// </summary>
    protected int _stars, _starsPrev, _starsWorld;
    protected int _comboMax, _comboNum;
    protected int _bestGemMade, _numOfBestGemMade;
    protected string _powerupsUsed;

    public LevelEndEvent(LevelReference levelRef, bool won, string reason, int score, string goalStatus, int duration, int movesRemaining,
        int timeRemaining, int extraMovesUsed, int stars, int starsPrev, int comboMax, int comboNum,
        int bestGemMade, int numOfBestGemMade, string powerupsUsed) : base("levelEnd", levelRef)
    {
        _won = won;
        _reason = reason;
        _score = score;
        _goalStatus = goalStatus;
        _duration = duration;
        _movesRemaining = movesRemaining;
        _timeRemaining = timeRemaining;
        _extraMovesUsed = extraMovesUsed;
        _stars = stars;
        _starsPrev = starsPrev;
        // World stars are the sum of the easy, medium and hard completion currencies recorded for
        // this level's world; for example 10 + 6 + 2 gives 18. Each of those currencies must be a
        // MultiSourcedCurrency. levelRef must be non-null here, even though the base class accepts
        // null.
        _starsWorld = (Inventory.instance.GetCurrency(CurrencyType.EasyCompletion) as MultiSourcedCurrency).GetTotalForSource(levelRef.worldReference, true) +
                      (Inventory.instance.GetCurrency(CurrencyType.MediumCompletion) as MultiSourcedCurrency).GetTotalForSource(levelRef.worldReference, true) +
                      (Inventory.instance.GetCurrency(CurrencyType.HardCompletion) as MultiSourcedCurrency).GetTotalForSource(levelRef.worldReference, true);
        _comboMax = comboMax;
        _comboNum = comboNum;
        _bestGemMade = bestGemMade;
        _numOfBestGemMade = numOfBestGemMade;
        _powerupsUsed = powerupsUsed;
    }

    public override void AddEventData(Hashtable data)
    {
        // Base fields are written first, and the level-specific keys below go into the same table.
        base.AddEventData(data);
        data["is_won"] = _won;
        data["reason"] = _reason;
        data["score"] = _score;
        data["goal_status"] = _goalStatus;
        data["duration"] = _duration;
        data["moves_remaining"] = _movesRemaining;
        data["time_remaining"] = _timeRemaining;
        data["extra_moves"] = _extraMovesUsed;
        data["stars"] = _stars;
        data["stars_previous"] = _starsPrev;
        data["stars_world"] = _starsWorld;
        data["combo_max"] = _comboMax;
        data["combo_num"] = _comboNum;
        data["gem_max"] = _bestGemMade;
        data["gem_num"] = _numOfBestGemMade;
        data["powerups_used"] = _powerupsUsed;
    }
}
