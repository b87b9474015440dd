using System.Collections.Generic;

/// <summary>
/// The scores of one level for a set of players: scores by backend user id, and the backend user
/// id of each social platform id the board was asked for.
/// </summary>
public class LevelLeaderboard
{
    public LevelLeaderboard(IDictionary<string, int> scores, IDictionary<string, string> uidsByPlatformID)
    {
        this.scores = scores;
        this.uidsByPlatformID = uidsByPlatformID;
    }

    /// <summary>
    /// Keyed by backend user id; players without a score for the level are left out.
    /// </summary>
    public IDictionary<string, int> scores { get; private set; }

    public IDictionary<string, string> uidsByPlatformID { get; private set; }
}
