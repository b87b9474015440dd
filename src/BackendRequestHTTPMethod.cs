/// <summary>
/// How a BackendRequest is sent: Get puts the signed form in the query string, Post sends it as the
/// body.
/// </summary>
public enum BackendRequestHTTPMethod
{
    Get = 0,
    Post = 1,
}
