using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Platform = BackendUserIdentifier.Platform;

public class GetUIDsResponse : PlayerResponse
{
    [System.Serializable]
    private class UIDsResponsePair
    {
        public BackendUserIdentifier platformID;
        public string userID;
    }
    
    /// <summary>
    /// Serialized variables.
    /// </summary>
    [SerializeField]
    private List<UIDsResponsePair> uids;

    /// <summary>
    /// Returns a convenient edit-friendly lookup dictionary containing every returned user ID.
    /// </summary>
    public Dictionary<BackendUserIdentifier, string> GetUIDLookup()
    {
        // Builds a new dictionary on each call. A duplicate platformID or a null uids list throws.
        return uids.ToDictionary(x => x.platformID, x => x.userID);
    }
}
