using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Platform = BackendUserIdentifier.Platform;

public class GetScoresResponse : PlayerResponse
{
    [System.Serializable]
    private class GetScoresResponsePair
    {
        public string uid = null;
        public int score;
    }
    
    /// <summary>
    /// Serialized variables.
    /// </summary>
    [SerializeField]
    private List<GetScoresResponsePair> scores;

    /// <summary>
    /// Returns a convenient edit-friendly lookup dictionary containing every returned score.
    /// </summary>
    public Dictionary<string, int> GetScoresLookup()
    {
        // A duplicate or null uid throws when building the dictionary.
        return scores.ToDictionary(x => x.uid, x => x.score);
    }
}
