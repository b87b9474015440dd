using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Level leaderboards kept by the game backend: scores are set and read through BackendManager, and
/// friends' social platform (Facebook) ids are turned into backend user ids first.
/// </summary>
public class LeaderboardManager : ILevelLeaderboardProvider
{
    private static LeaderboardManager _instance;
    public static LeaderboardManager instance { get { return _instance ?? (_instance = new LeaderboardManager()); } }

    public ILevelLeaderboardProvider leaderboardProvider { get { return this; } }

    /// <summary>
    /// The current player's own entry only.
    /// </summary>
    public void GetLeaderboardForLevel(LevelReference level, Action<LevelLeaderboard> onComplete, Action<string> onError)
    {
        GetLeaderboardForLevel(level, Enumerable.Empty<string>(), onComplete, onError);
    }

    /// <summary>
    /// The current player and the players behind the given Facebook ids.
    /// </summary>
    public void GetLeaderboardForLevel(LevelReference level, IEnumerable<string> platformIDs, Action<LevelLeaderboard> onComplete, Action<string> onError)
    {
        var backendManager = Main.instance.backendManager;

        backendManager.GetUIDsForPlatformIDs(platformIDs.Select(x => BackendUserIdentifier.FromFacebook(x)), uidLookup =>
        {
            var uidsByPlatformID = uidLookup.ToDictionary(x => x.Key.platformId, x => x.Value);
            var uids = uidsByPlatformID.Values.Concat(new[] { backendManager.uid }).Distinct();

            backendManager.GetScores(level, uids, scores =>
            {
                onComplete(new LevelLeaderboard(scores, uidsByPlatformID));
            }, onError);
        }, onError);
    }

    public void SubmitScoreForLevel(LevelReference level, int score, Action onComplete, Action<string> onError)
    {
        Main.instance.backendManager.SetScore(level, score, onComplete, onError);
    }
}
