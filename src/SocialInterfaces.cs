/*
 * Declares the social-platform contracts: login and logout on a social service, requests sent
 * between users through a provider, level leaderboards, and a login flow that prompts for an
 * account and starts the game. The login flow returns promises. The other asynchronous calls
 * report through a success or complete callback and an error callback that takes a string.
 */
using System;
using System.Collections.Generic;

public enum ExtendedSocialFeature
{
    None = 0,
    Leaderboards = 1,
}

public enum RemapPlatformBehaviour
{
    Confirm = 0,
    RemapToLocalUser = 1,
    RemapToAssociatedUser = 2,
}

public enum SplashScreenSelectedAccount
{
    Default = 0,
    Facebook = 1,
}

public interface IDeepLinkLoginFlowDelegate
{
    RSG.IPromise<SplashScreenSelectedAccount> PromptForAccount();
    /// <summary>
    /// overrideScene defaults to None and firstTimeFlowHandler to null, so a plain
    /// StartGame(account) call passes neither.
    /// </summary>
    RSG.IPromise StartGame(SplashScreenSelectedAccount account, HatchedScene overrideScene = HatchedScene.None, Func<RSG.IPromise> firstTimeFlowHandler = null);
}

public interface ILevelLeaderboardProvider
{
    void GetLeaderboardForLevel(LevelReference level, Action<LevelLeaderboard> onComplete, Action<string> onError);
    /// <summary>
    /// This overload adds a list of platform IDs to the leaderboard query.
    /// </summary>
    void GetLeaderboardForLevel(LevelReference level, IEnumerable<string> platformIDs, Action<LevelLeaderboard> onComplete, Action<string> onError);
    void SubmitScoreForLevel(LevelReference level, int score, Action onComplete, Action<string> onError);
}

public interface ISocialRequest
{
    ISocialRequestProvider provider { get; }
    string providerID { get; }
    string payload { get; }
    string message { get; }
    SocialUser fromUser { get; }
    IEnumerable<SocialUser> toUsers { get; }
    void Accept(Action onComplete, Action<string> onError);
    void Ignore(Action onComplete, Action<string> onError);
}

public interface ISocialRequestProvider
{
    string requestProviderName { get; }
    /// <summary>
    /// The event passes the provider itself as its argument, so one handler can serve several
    /// providers.
    /// </summary>
    event Action<ISocialRequestProvider> onSocialRequestsNeedRefresh;
    void GetAllRequests(Action<IEnumerable<ISocialRequest>> onComplete, Action<string> onError);
    void GetRequest(string requestProviderID, Action<ISocialRequest> onComplete, Action<string> onError);
    void DeleteRequests(IEnumerable<ISocialRequest> socialRequest, Action onComplete, Action<string> onError);
    /// <summary>
    /// onCancelled and toProviderUserIDs are optional and default to null.
    /// </summary>
    void CreateRequest(string message, string requestPayload, Action onComplete, Action<string> onError, Action onCancelled = null, IEnumerable<string> toProviderUserIDs = null);
}

public interface ISocialService
{
    bool isAvailable { get; }
    bool isUserApproved { get; set; }
    bool isLoggedIn { get; }
    bool isLoaded { get; }
    bool isBusy { get; }
    SocialUser player { get; }
    void LogIn(Action onSuccess, Action<string> onError, Action onCancel = null);
    void LogOut(Action onSuccess, Action<string> onError, Action onCancel = null);
    void AddExtendedSocialFeature(ExtendedSocialFeature feature, Action onSuccess, Action<string> onError);
    bool IsExtendedSocialFeatureAvailable(ExtendedSocialFeature feature);
    bool IsExtendedSocialFeatureActive(ExtendedSocialFeature feature);
}
