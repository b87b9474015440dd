/*
 * Every SDK call here goes through a single instance whose constructor starts FB.Init. Work that
 * needs the SDK waits in a queue through WhenInitialized until HandleInitialized runs it. LogIn
 * passes through the Facebook dialog and then the backend link, and _isBusy is held for that whole
 * span. Each request-changing call raises onSocialRequestsNeedRefresh once it has succeeded, which
 * tells listeners to fetch the list again. The player's approval is the only serialized state;
 * login state is read from the SDK's current access token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The Facebook side of the game: log in (linking the Facebook account to the backend user), deep
/// links and app requests, over the Facebook SDK. Kept in PersistentStore under "facebook", which
/// saves whether the player approved using Facebook.
/// </summary>
[Serializable]
public class FacebookService : ISocialService, ISocialRequestProvider
{
    private const string RequestsQuery = "/me/apprequests";
    private static readonly string[] ReadPermissions = { "public_profile", "user_friends" };
    /// <summary>
    /// This is also one of the ReadPermissions, so a normal login asks for it.
    /// AddExtendedSocialFeature asks again only when the token lacks it.
    /// </summary>
    private const string LeaderboardsPermission = "user_friends";

    private static FacebookService _instance;
    public static FacebookService instance { get { return _instance ?? (_instance = new FacebookService()); } }

    /// <summary>
    /// Only this field carries [SerializeField]; the busy flag and the pending queue live only
    /// while the game runs.
    /// </summary>
    [SerializeField] private bool _isUserApproved;

    private bool _isBusy;
    /// <summary>
    /// Actions wait here, in the order they were added, until the SDK reports that it is
    /// initialized.
    /// </summary>
    private List<Action> _onInitialized = new List<Action>();

    private FacebookService()
    {
        // Init starts the first time the instance is touched, so the first caller never finds the
        // SDK ready.
        FB.Init(HandleInitialized);
    }

    #region ISocialService

    /// <summary>
    /// True once the SDK is up and the player approved using Facebook.
    /// </summary>
    public bool isAvailable { get { return isLoaded && _isUserApproved; } }
    public bool isUserApproved { get { return _isUserApproved; } set { _isUserApproved = value; } }
    public bool isLoggedIn { get { return FB.IsLoggedIn; } }
    public bool isLoaded { get { return FB.IsInitialized; } }
    public bool isBusy { get { return _isBusy; } }
    public SocialUser player { get { return isLoggedIn ? new SocialUser(AccessToken.CurrentAccessToken.UserId, null) : null; } }

    /// <summary>
    /// Logs in to Facebook and links the Facebook account to the backend user of the open session.
    /// When that account already belongs to another backend user, the link is left as it is: the
    /// session started with the Facebook identity then plays as that user.
    /// </summary>
    public void LogIn(Action onSuccess, Action<string> onError, Action onCancel = null)
    {
        // Without approval the login counts as cancelled, not as an error, and the SDK is never
        // called.
        if (!_isUserApproved)
        {
            if (onCancel != null) onCancel();
            return;
        }

        WhenInitialized(() =>
        {
            // This stays true across the Facebook dialog and the backend link. Each outcome below
            // clears it before calling back.
            _isBusy = true;
            FB.LogInWithReadPermissions(ReadPermissions, result =>
            {
                if (result.Cancelled)
                {
                    _isBusy = false;
                    if (onCancel != null) onCancel();
                }
                else if (!string.IsNullOrEmpty(result.Error))
                {
                    _isBusy = false;
                    onError(result.Error);
                }
                else
                {
                    // Success is reported only after the backend answers the link for the token's
                    // user id. A backend error arrives as onError even though the Facebook login
                    // itself succeeded.
                    Main.instance.backendManager.LinkFacebook(AccessToken.CurrentAccessToken.UserId, (needsRemapConfirmation, otherGameJson) =>
                    {
                        _isBusy = false;
                        if (needsRemapConfirmation)
                            Debug.Log("Facebook account already belongs to another player; continuing as that player.");
                        onSuccess();
                    }, error =>
                    {
                        _isBusy = false;
                        onError(error);
                    });
                }
            });
        });
    }

    public void LogOut(Action onSuccess, Action<string> onError, Action onCancel = null)
    {
        // Logging out only touches the SDK's local session and is reported as a success straight
        // away.
        FB.LogOut();
        onSuccess();
    }

    public void AddExtendedSocialFeature(ExtendedSocialFeature feature, Action onSuccess, Action<string> onError)
    {
        // Only Leaderboards needs an extra permission. Any other feature, or a token that already
        // holds the permission, succeeds without a dialog.
        if (feature != ExtendedSocialFeature.Leaderboards || IsExtendedSocialFeatureActive(feature))
        {
            onSuccess();
            return;
        }

        FB.LogInWithReadPermissions(new[] { LeaderboardsPermission }, result =>
        {
            // The outcome is judged from the token's permissions after the dialog, not from the
            // result. So a cancel or a decline ends in onError, with a generic message when the
            // SDK gave no error text.
            if (IsExtendedSocialFeatureActive(feature))
                onSuccess();
            else
                onError(string.IsNullOrEmpty(result.Error) ? "Permission not granted: " + LeaderboardsPermission : result.Error);
        });
    }

    public bool IsExtendedSocialFeatureAvailable(ExtendedSocialFeature feature)
    {
        return isLoggedIn;
    }

    public bool IsExtendedSocialFeatureActive(ExtendedSocialFeature feature)
    {
        // None always counts as active. For Leaderboards the player must be logged in and the
        // token must list user_friends; a token granting only public_profile gives false.
        return feature == ExtendedSocialFeature.None
            || (isLoggedIn && AccessToken.CurrentAccessToken.Permissions.Contains(LeaderboardsPermission));
    }

    #endregion

    #region Deep Links

    /// <summary>
    /// Calls onLink with the link the app was opened with, or onNoLink.
    /// </summary>
    public void FetchDeepLink(Action<string> onLink, Action onNoLink)
    {
        WhenInitialized(() =>
        {
            FB.GetAppLink(result =>
            {
                if (string.IsNullOrEmpty(result.Url))
                    onNoLink();
                else
                    onLink(result.Url);
            });
        });
    }

    #endregion

    #region ISocialRequestProvider

    public string requestProviderName { get { return BackendUserIdentifier.FacebookPlatform; } }

    public event Action<ISocialRequestProvider> onSocialRequestsNeedRefresh;

    public void GetAllRequests(Action<IEnumerable<ISocialRequest>> onComplete, Action<string> onError)
    {
        FB.API(RequestsQuery, HttpMethod.GET, result =>
        {
            List<object> data;
            // A reply with no "data" key counts as no requests: an empty sequence, not an error.
            if (!string.IsNullOrEmpty(result.Error))
                onError(result.Error);
            else if (!result.ResultDictionary.TryGetValue(out data, "data"))
                onComplete(Enumerable.Empty<ISocialRequest>());
            else
                onComplete(data.OfType<IDictionary<string, object>>().Select(x => (ISocialRequest)ToRequest(x)).ToList());
        });
    }

    public void GetRequest(string requestProviderID, Action<ISocialRequest> onComplete, Action<string> onError)
    {
        FB.API("/" + requestProviderID, HttpMethod.GET, result =>
        {
            if (!string.IsNullOrEmpty(result.Error))
                onError(result.Error);
            else
                onComplete(ToRequest(result.ResultDictionary));
        });
    }

    /// <summary>
    /// Deletes each request; completes (or reports the first error) after the last one answered.
    /// </summary>
    public void DeleteRequests(IEnumerable<ISocialRequest> socialRequest, Action onComplete, Action<string> onError)
    {
        var requests = socialRequest.ToList();
        int remaining = requests.Count;
        string firstError = null;

        // With nothing to delete, no callback would ever count down to zero, so this completes at
        // once.
        if (remaining == 0)
        {
            onComplete();
            return;
        }

        foreach (var request in requests)
        {
            FB.API("/" + request.providerID, HttpMethod.DELETE, result =>
            {
                if (!string.IsNullOrEmpty(result.Error) && firstError == null)
                    firstError = result.Error;

                // Each answer counts down, and only the last one raises the refresh and the final
                // callback. Later errors are dropped: with three deletes where two fail, onError
                // gets the failure that answered first.
                if (--remaining > 0)
                    return;

                RaiseSocialRequestsNeedRefresh();
                if (firstError != null)
                    onError(firstError);
                else
                    onComplete();
            });
        }
    }

    public void CreateRequest(string message, string requestPayload, Action onComplete, Action<string> onError, Action onCancelled = null, IEnumerable<string> toProviderUserIDs = null)
    {
        // The refresh is raised only for a request that was actually sent. A cancel calls
        // onCancelled when one is given and nothing otherwise.
        FB.AppRequest(message, toProviderUserIDs, null, null, null, requestPayload, string.Empty, result =>
        {
            if (result.Cancelled)
            {
                if (onCancelled != null) onCancelled();
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                onError(result.Error);
            }
            else
            {
                RaiseSocialRequestsNeedRefresh();
                onComplete();
            }
        });
    }

    #endregion

    #region Private Methods

    private void HandleInitialized()
    {
        // The list is swapped out before it runs, so nothing added while it runs changes the list
        // being enumerated. Such additions run directly anyway, since the SDK is initialized by
        // then.
        var pending = _onInitialized;
        _onInitialized = new List<Action>();
        foreach (var action in pending)
            action();
    }

    private void WhenInitialized(Action action)
    {
        // Once the SDK is initialized the action runs synchronously, inside the caller's call.
        if (FB.IsInitialized)
            action();
        else
            _onInitialized.Add(action);
    }

    private void RaiseSocialRequestsNeedRefresh()
    {
        if (onSocialRequestsNeedRefresh != null)
            onSocialRequestsNeedRefresh(this);
    }

    /// <summary>
    /// An app request as the Graph API returns it: {id, message, data, from:{id,name}, to:{id,name}}.
    /// </summary>
    private static FacebookRequest ToRequest(IDictionary<string, object> entry)
    {
        // The from and to ids and names come from nested objects. The built request has a single
        // recipient, taken from "to".
        string id, message, data, fromID, fromName, toID, toName;
        entry.TryGetValue(out id, "id");
        entry.TryGetValue(out message, "message");
        entry.TryGetValue(out data, "data");
        entry.TryGetValue(out fromID, "from", "id");
        entry.TryGetValue(out fromName, "from", "name");
        entry.TryGetValue(out toID, "to", "id");
        entry.TryGetValue(out toName, "to", "name");

        return new FacebookRequest(id, message, data, new SocialUser(fromID, fromName), new[] { new SocialUser(toID, toName) });
    }

    #endregion
}
