/*
 * POST request that sends a list of platform identifiers so the backend can return the matching
 * user IDs.
 */
using System.Collections.Generic;
using UnityEngine;

using Platform = BackendUserIdentifier.Platform;

public class GetUIDsRequest : PlayerRequest
{
    [SerializeField]
    private List<BackendUserIdentifier> platformIDs;

    public GetUIDsRequest(BackendUserIdentifier playerID, string sessionKey, IEnumerable<BackendUserIdentifier> platformIDs) : base(playerID, sessionKey)
    {
        // Copies the identifiers into a list the serializer can write; a null sequence throws
        // here.
        this.platformIDs = new List<BackendUserIdentifier>(platformIDs);
    }

    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.getUIDsRoute; } }
    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
}
