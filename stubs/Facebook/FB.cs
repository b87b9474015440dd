// Stand-in for the Facebook SDK for Unity (Facebook.Unity): no Facebook here. Nobody is logged in and there is no deep link
// unless a test's own call sets them (FB.logInUserId, FB.appLinkUrl, AccessToken.CurrentAccessToken). Callbacks run at once.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        DELETE,
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public class AccessToken
    {
        public AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions;
        }

        /// <summary>The logged-in user's token; null while nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken { get; set; }

        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        /// <summary>Set by a test: the user id that a login logs in as. Null: a login fails.</summary>
        public static string logInUserId;

        /// <summary>Set by a test: the deep link the app was opened with. Null: none.</summary>
        public static string appLinkUrl;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        /// <summary>Logs in as FB.logInUserId, granting the permissions asked for (added to those the same user has).</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var result = new Result();
            if (!IsInitialized) result.Error = "Facebook is not initialized.";
            else if (logInUserId == null) result.Error = "Facebook login is not available.";
            else
            {
                var current = AccessToken.CurrentAccessToken;
                var granted = (permissions ?? new string[0]).Concat(current != null && current.UserId == logInUserId ? current.Permissions : new string[0]);
                AccessToken.CurrentAccessToken = new AccessToken(logInUserId, granted.Distinct().ToArray());
            }
            if (callback != null) callback(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            callback(new Result { Url = appLinkUrl });
        }

        /// <summary>There is no Graph API here: every call answers with an error.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            if (callback != null) callback(new Result { Error = IsLoggedIn ? "The Graph API is not available." : "Not logged in." });
        }

        /// <summary>There is no request dialog here: every request answers with an error.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null) callback(new Result { Error = IsLoggedIn ? "App requests are not available." : "Not logged in." });
        }

        private class Result : ILoginResult, IAppLinkResult, IGraphResult, IAppRequestResult
        {
            public string Error { get; set; }
            public bool Cancelled { get { return false; } }
            public IDictionary<string, object> ResultDictionary { get { return new Dictionary<string, object>(); } }
            public string Url { get; set; }
        }
    }
}
