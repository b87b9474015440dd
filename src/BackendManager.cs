/*
 * Wraps client calls to the backend in typed request/response pairs. Each pair serializes the
 * request to JSON, signs it with an HMAC and sends it through a UnityWebRequest run by a coroutine
 * Task, then returns a parsed response or a synthetic timeout. Public calls pass their callbacks
 * through WrapHandleSessionAndCredits, which relies on WrapHandleConnection to update the shared
 * isAlive flag, replays the call after a session refresh and queues returned credits. Most calls
 * carry the identifier and session key stored by StartSession, so a session should come first.
 * Changes to isAlive or autoConnect drive RefreshConnection, which starts or stops a coroutine
 * that retries StartSession until the manager is alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SoltaVex.Core;

using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Wraps actual requests and responses from server
/// </summary>
public class BackendManager
{
    /// <summary>
    /// Seconds a signed request may stay unfinished before SendRequestCoroutine aborts it and
    /// reports a TIMEOUT response; content downloads do not use this limit.
    /// </summary>
    private const float RequestTimeoutSeconds = 3;

    public delegate void DownloadNewContentManifestCompleteDelegate(bool didDownloadNewManifest);
    public delegate void LinkFacebookOnCompleteDelegate(bool needsRemapConfirmation, string otherGameJson);
    public delegate void LoadGameOnCompleteDelegate(string gameJson);
    
    /// <summary>
    /// Set only from a successful StartSession response that carries a non-empty uid;
    /// isUIDRetrieved tests it.
    /// </summary>
    private string _uid = null;
    /// <summary>
    /// Sent with every backend request built here; StartSession sets it to the platform identifier
    /// and replaces it with a UID-based identifier once the server returns a uid.
    /// </summary>
    private BackendUserIdentifier _currentIdentifier = null;
    /// <summary>
    /// Stored only when StartSession succeeds without needsUpgrade, then passed to each
    /// session-bound request.
    /// </summary>
    private string _sessionKey = null;
    private bool _autoConnect = false;
    /// <summary>
    /// Set by comparing the manifest from a fresh session with the stored remote manifest, both in
    /// the reconnection poll and after a session refresh.
    /// </summary>
    private bool _newContentAvailable = false;
    private bool _isAlive = false;
    /// <summary>
    /// Last game-version timestamp seen from the server; it starts at 0 and
    /// UpdateBackendGameVersionTimestamp compares against it to decide whether content must be
    /// rechecked.
    /// </summary>
    private int _backendGameVersionTimestamp;
    /// <summary>
    /// Raised when a SaveGame response reports a changed timestamp; while it is unset,
    /// DownloadNewContentManifest answers false without any request.
    /// </summary>
    private bool _shouldCheckForNewContentManifest;
    
    /// <summary>
    /// Handle of the running reconnection poll, or null when none runs; the null check in
    /// RefreshConnection keeps it to at most one poll.
    /// </summary>
    private Task _restartSessionAttemptPollTask = null;

    /// <summary>
    /// Create BackendManager
    /// </summary>
    public BackendManager()
    {
        // Subscribing here lets a loss of connectivity mark the manager dead through
        // OnConnectionStatusUpdate.
        ConnectionTester.OnConnectionStatusUpdate += OnConnectionStatusUpdate;
    }

    /// <summary>
    /// Game User ID
    /// </summary>
    public string uid { get { return _uid; } }

    /// <summary>
    /// True if UID has been retrieved from server already
    /// </summary>
    public bool isUIDRetrieved { get { return !string.IsNullOrEmpty(_uid); } }

    /// <summary>
    /// Platform specific identifier, could be an unverified device ID
    /// </summary>
    public BackendUserIdentifier currentIdentifier { get { return _currentIdentifier; } }

    /// <summary>
    /// Automatically connect and try to reconnect after failure
    /// </summary>
    public bool autoConnect
    {
        get { return _autoConnect; }
        set
        {
            // An unchanged value returns early, so RefreshConnection runs only on a real change.
            if (_autoConnect == value)
                return;

            _autoConnect = value;

            // Turning it on while dead starts the reconnection poll; turning it off stops a
            // running one.
            RefreshConnection();
        }
    }

    /// <summary>
    /// True if we have successfully connected with the server, but we have not pulled new content
    /// </summary>
    public bool newContentAvailable { get { return _newContentAvailable; } }

    /// <summary>
    /// True if alive, becomes dead if ping or any other call doesn't give a success message
    /// </summary>
    public bool isAlive
    {
        get { return _isAlive; }
        private set
        {
            // An unchanged value still refreshes the connection, so every response that
            // WrapHandleConnection handles re-evaluates polling, but the events fire only on a
            // real change.
            if (_isAlive == value)
            {
                RefreshConnection();
                return;
            }

            _isAlive = value;

            // The refresh comes before the events, so when the manager turns dead with autoConnect
            // on, the poll has already been started by the time OnBecameDead runs.
            RefreshConnection();

            if (_isAlive && OnBecameAlive != null)
                OnBecameAlive();

            if (!_isAlive && OnBecameDead != null)
                OnBecameDead();
        }
    }

    /// <summary>
    /// Called when manager becomes alive
    /// </summary>
    public event Action OnBecameAlive;

    /// <summary>
    /// Called when manager becomes dead
    /// </summary>
    public event Action OnBecameDead;

    /// <summary>
    /// Called when the UID is retrieved from the backend, only called once on first call to client->backend API
    /// </summary>
    public event Action<string> OnUIDRetrieved;

    /// <summary>
    /// Destruct BackendManager
    /// </summary>
    ~BackendManager()
    {
        ConnectionTester.OnConnectionStatusUpdate -= OnConnectionStatusUpdate;
    }

    #region Request Response Pair class

    /// <summary>
    /// Handles both Request and Response as a single unit
    /// </summary>
    private class BackendRequestResponsePair<RequestT, ResponseT>
        where RequestT : BackendRequest
        where ResponseT : BackendResponse, new()
    {
        /// <summary>
        /// Serialized as the data field, and also asked for the route, the HTTP method and the
        /// signing key.
        /// </summary>
        private RequestT _request;

        public BackendRequestResponsePair(RequestT request)
        {
            _request = request;
        }

        /// <summary>
        /// Used by StartSession so a session can be attempted while isAlive is false.
        /// </summary>
        public void ForceAttemptSend(Action<ResponseT> onComplete, Action<float> onProgress = null)
        {
            Send(onComplete, onProgress, true);
        }

        public void Send(Action<ResponseT> onComplete, Action<float> onProgress = null)
        {
            Send(onComplete, onProgress, false);
        }

        private void Send(Action<ResponseT> onComplete, Action<float> onProgress, bool force)
        {
            // Without force, a dead manager answers at once with a timeout response instead of
            // using the network; that response's code 0 keeps isAlive false once
            // WrapHandleConnection sees it.
            if (!Main.instance.backendManager.isAlive && !force)
            {
                onComplete(BackendResponse.CreateTimeoutResponse<ResponseT>());
                return;
            }

            long timestamp = TimeUtils.GetUnixTimeStampInSeconds();

            //Fix: Because of how GetData in WWWForm returns data as uppercase hex codes
            //we can't guarantee that what the signature would be on the server is the same
            //as the client unless that WWWForm is pushed through to the server
            //eg. % -> %25
            var requestJson = JsonUtility.ToJson(_request);
            UnityWebRequest webRequest = null;
            WWWForm form = new WWWForm();
            form.AddField("data", requestJson);
            form.AddField("timestamp", (int)timestamp);
            // The signature covers the data and timestamp fields exactly as they are url-encoded
            // with uppercase hex escapes; the signature field is added afterwards, so it is not
            // part of what it signs.
            var signature = GetSignature(_request.secretKey,
                Encoding.UTF8.GetString(form.GetDataWithUppercaseHexCodes()));
            
            form.AddField("signature", signature);

            // A Get sends the whole encoded form, signature included, as the query string; a Post
            // sends it as the form body.
            if (_request.httpMethod == BackendRequestHTTPMethod.Get)
            {
                webRequest = UnityWebRequest.Get(_request.serviceRoute + "?" + Encoding.UTF8.GetString(form.data));
            }
            else if(_request.httpMethod == BackendRequestHTTPMethod.Post)
            {
                webRequest = UnityWebRequest.Post(_request.serviceRoute, form);
                
            }

            Debug.Log("Request: " + typeof (RequestT) + " : " + requestJson

                + "\n" + _request.serviceRoute
                );

            // A buffer handler keeps the body in memory for the response log and for
            // BackendResponse.Create to parse.
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            // Apart from the dead-manager shortcut above, onComplete is reached only from the
            // coroutine handed to this Task, not from inside Send.
            new Task(SendRequestCoroutine(webRequest, onComplete), true);
        }

        /// <summary>
        /// HMAC-SHA1 keyed with the secret key over the data with that same key appended, returned
        /// as Base64; for example, data "a=1" with key "k" hashes the bytes of "a=1k" under key
        /// "k".
        /// </summary>
        public string GetSignature(string secretKey, string data)
        {
            var requestString = data + secretKey;
            
            var requestStringBytes = Encoding.UTF8.GetBytes(requestString);
            System.Security.Cryptography.KeyedHashAlgorithm crypto
                = new System.Security.Cryptography.HMACSHA1();
            crypto.Key = Encoding.UTF8.GetBytes(secretKey);
            var signature = System.Convert.ToBase64String(crypto.ComputeHash(requestStringBytes));
            
            return signature;
        }

        private IEnumerator SendRequestCoroutine(UnityWebRequest webRequest, Action<ResponseT> onComplete, Action<float> onProgress = null)
        {
            var request = webRequest.Send();

            var progress = 0.0f;
            float timeout = RequestTimeoutSeconds;

            while (!request.isDone)
            {
                // The request is checked once per frame and the budget shrinks by frame time, so
                // at 60 frames per second the 3-second budget runs out after about 180 frames.
                yield return new WaitForEndOfFrame();

                timeout -= Time.deltaTime;
                // Progress is reported only when it has changed since the last frame.
                if (request.progress != progress)
                {
                    progress = request.progress;
                    if (onProgress != null)
                        onProgress(progress);
                }

                // A timed-out request is aborted and disposed, and the caller gets the same
                // TIMEOUT response, with code 0, as a dead manager would give.
                if (timeout < 0)
                {
                    Debug.Log("Request timed out.");
                    webRequest.Abort();
                    webRequest.Dispose();
                    onComplete(BackendResponse.CreateTimeoutResponse<ResponseT>());
                    yield break;
                }
            }

            var json = Encoding.UTF8.GetString(webRequest.downloadHandler.data);
            Debug.Log("Response: " + typeof (ResponseT) + " : " + json);
            // Create turns a transport error into an error response; otherwise it overwrites the
            // fields from the JSON body and uses MALFORMED_RESPONSE when parsing throws.
            ResponseT response = BackendResponse.Create<ResponseT>(webRequest);
            // Disposed only after Create, because Create still reads the download handler's data.
            webRequest.Dispose();
            onComplete(response);
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Called by ConnectionUpdate event
    /// </summary>
    /// <param name="isConnected">True if we are connected</param>
    public void OnConnectionStatusUpdate(bool isConnected)
    {
        // Only a lost connection is acted on; regaining connectivity does not mark the manager
        // alive, which is left to a successful response or the poll.
        if (!isConnected && isAlive)
            isAlive = false;
    }

    /// <summary>
    /// Starts a new session with the backend
    /// </summary>
    /// <param name="platformIdentifier">Defaults to platform specific device ID</param>
    /// <param name="contentSetOverride">Override content set for A/B testing</param>
    public void StartSession(Action<ContentManifest> onComplete, Action onNeedsUpgrade, Action<string> onError, BackendUserIdentifier platformIdentifier = null, string contentSetOverride = "")
    {
        // A caller-supplied identifier wins; otherwise the platform default is used.
        _currentIdentifier = platformIdentifier ?? BackendUserIdentifier.FromPlatform();
        contentSetOverride = string.Empty;
        //below ideally uses contentSetOverride if it is set, but it's not actually compiled into the build and not sure what it does, so ignoring entirely
        var backend = new BackendRequestResponsePair<StartSessionRequest, StartSessionResponse>(new StartSessionRequest(_currentIdentifier, contentSetOverride));
        //don't check connection status when trying to start a session
        backend.ForceAttemptSend(WrapHandleConnection<StartSessionResponse>(response =>
        {
            if (response.success)
            {
                // With newSession true a changed timestamp is stored but the content-check flag is
                // cleared, because the session response already carries the manifest.
                UpdateBackendGameVersionTimestamp(response.gvTimestamp, true);

                if(!string.IsNullOrEmpty(response.uid))
                {
                    // From here on, requests identify the user by the returned uid rather than by
                    // the platform identifier.
                    _currentIdentifier = BackendUserIdentifier.FromUID(response.uid);
                    _uid = response.uid;

                    // Fires on every successful session that returns a uid, including each
                    // reconnection by the poll.
                    if(OnUIDRetrieved != null)
                        OnUIDRetrieved(_uid);
                }

                // The session key is replaced only when no upgrade is needed, so after
                // onNeedsUpgrade any earlier key stays in use.
                if (!response.needsUpgrade)
                {
                    _sessionKey = response.sessionKey;
                    // The manifest handed to onComplete is built from the baked game data and
                    // bundle info in the response.
                    onComplete(new ContentManifest(response.bakedGameDataInfo, response.bundlesInfo, null));
                }
                else
                {
                    onNeedsUpgrade();
                }
            }
            else
            {
                onError(response.error);
            }
        }));
    }

    /// <summary>
    /// Loads player game data from backend server, requires session
    /// </summary>
    /// <param name="onComplete">onComplete(userData)</param>
    public void LoadGame(LoadGameOnCompleteDelegate onComplete, Action<string> onError)
    {
        // The lambda that calls LoadGame again lets WrapHandleSessionAndCredits replay this same
        // call after a refreshed session starts; every session-bound method below follows this
        // pattern.
        var backend = new BackendRequestResponsePair<LoadGameRequest, LoadGameResponse>(new LoadGameRequest(_currentIdentifier, _sessionKey));
        backend.Send(WrapHandleSessionAndCredits<LoadGameResponse>(() => LoadGame(onComplete, onError), onError,
            response =>
            {
                if (response.success)
                    onComplete(response.userData);
                else
                    onError(response.error);
            }));
    }

    /// <summary>
    /// Save player data to backend, required session
    /// </summary>
    public void SaveGame(string gameData, Action onComplete, Action<string> onError)
    {
        var backend = new BackendRequestResponsePair<SaveGameRequest, SaveGameResponse>(new SaveGameRequest(_currentIdentifier, _sessionKey, gameData));
        backend.Send(WrapHandleSessionAndCredits<SaveGameResponse>(() => SaveGame(gameData, onComplete, onError), onError,
            response =>
            {
                if (response.success)
                {
                    // A changed timestamp here sets the content-check flag that
                    // DownloadNewContentManifest reads.
                    UpdateBackendGameVersionTimestamp(response.gvTimestamp);
                    onComplete();
                }
                else
                    onError(response.error);
            }));
    }

    /// <summary>
    /// Combines userdata for 2 platforms, requires session
    /// </summary>
    public void LinkFacebook(string fbuid, LinkFacebookOnCompleteDelegate onComplete, Action<string> onError, RemapPlatformBehaviour remap = RemapPlatformBehaviour.Confirm)
    {
        // With the default Confirm behaviour the server may answer needsRemapConfirmation together
        // with the other user's data instead of merging right away.
        var backend = new BackendRequestResponsePair<AddPlatformRequest, AddPlatformResponse>(new AddPlatformRequest(_currentIdentifier, _sessionKey, BackendUserIdentifier.FromFacebook(fbuid), remap));
        backend.Send(WrapHandleSessionAndCredits<AddPlatformResponse>(() => LinkFacebook(fbuid, onComplete, onError, remap), onError,
            response =>
            {
                if (response.success)
                    onComplete(response.needsRemapConfirmation, response.otherUserData);
                else
                    onError(response.error);
            }));
    }

    /// <summary>
    /// Retrieves list of user identifiers, required session
    /// </summary>
    /// <param name="onComplete">Called with a dictionary of identifiers</param>
    public void GetUIDsForPlatformIDs(IEnumerable<BackendUserIdentifier> userIDs, Action<IDictionary<BackendUserIdentifier, string>> onComplete, Action<string> onError)
    {
        var backend = new BackendRequestResponsePair<GetUIDsRequest, GetUIDsResponse>(new GetUIDsRequest(_currentIdentifier, _sessionKey, userIDs));
        backend.Send(WrapHandleSessionAndCredits<GetUIDsResponse>(() => GetUIDsForPlatformIDs(userIDs, onComplete, onError), onError,
            response =>
            {
                if (response.success)
                    onComplete(response.GetUIDLookup());
                else
                    onError(response.error);
            }));
    }

    /// <summary>
    /// Retrieves level scores for list of user ids
    /// </summary>
    /// <param name="onComplete">Called with dictionary of scores keyed by userID, Threading: Called on Main Thread</param>
    public void GetScores(LevelReference level, IEnumerable<string> userIDs, Action<IDictionary<string, int>> onComplete, Action<string> onError)
    {
        var backend = new BackendRequestResponsePair<GetScoresRequest, GetScoresResponse>(new GetScoresRequest(_currentIdentifier, _sessionKey, level, userIDs));
        backend.Send(WrapHandleSessionAndCredits<GetScoresResponse>(() => GetScores(level, userIDs, onComplete, onError), onError,
            response =>
            {
                if (response.success)
                    onComplete(response.GetScoresLookup());
                else
                    onError(response.error);
            }));
    }

    /// <summary>
    /// Sets the level score for the current user
    /// </summary>
    public void SetScore(LevelReference level, int score, Action onComplete, Action<string> onError)
    {
        var backend = new BackendRequestResponsePair<SetScoreRequest, SetScoreResponse>(new SetScoreRequest(_currentIdentifier, _sessionKey, level, score));
        backend.Send(WrapHandleSessionAndCredits<SetScoreResponse>(() => SetScore(level, score, onComplete, onError), onError,
            response =>
            {
                if (response.success)
                    onComplete();
                else
                    onError(response.error);
            }));
    }

    /// <summary>
    /// Claims a daily reward for the current user
    /// </summary>
    public void ClaimDailyReward(IList<StorePack> rewards, Action<StorePack, int, bool> onComplete, Action<string> onError)
    {
        // Only the number of rewards is sent; the server answers with a chain position that is
        // mapped back onto the local list.
        var backend = new BackendRequestResponsePair<ClaimDailyRewardRequest, ClaimDailyRewardResponse>(new ClaimDailyRewardRequest(_currentIdentifier, _sessionKey, rewards.Count));
        backend.Send(WrapHandleSessionAndCredits<ClaimDailyRewardResponse>(() => ClaimDailyReward(rewards, onComplete, onError), onError,
            response =>
            {
                if (response.success)
                {
                    if (response.getReward)
                    {
                        // chainIndex wraps over the list: with 7 rewards a chainIndex of 9 picks
                        // rewards[2] and reports index 2.
                        var reward = rewards[response.chainIndex%rewards.Count];
                        onComplete(reward, response.chainIndex % rewards.Count, response.wasReset);
                    }
                    else
                    {
                        // When no reward is due, the raw chainIndex is reported without wrapping,
                        // together with a null pack.
                        onComplete(null, response.chainIndex, response.wasReset);
                    }
                }
                else
                    onError(response.error);
            }));
    }

    /// <summary>
    /// Update current, unclaimed user credits as claimed, authenticated
    /// </summary>
    public void UpdateClaimedCredits(IEnumerable<int> claimedCreditIDs, Action onComplete, Action<string> onError)
    {
        // An empty set completes at once without a request; the sequence is enumerated again when
        // the request is built.
        if (!claimedCreditIDs.Any())
        {
            onComplete();
            return;
        }
        var backend = new BackendRequestResponsePair<UpdateClaimedCreditsRequest, UpdateClaimedCreditsResponse>(new UpdateClaimedCreditsRequest(_currentIdentifier, _sessionKey, claimedCreditIDs));
        backend.Send(WrapHandleSessionAndCredits<UpdateClaimedCreditsResponse>(() => UpdateClaimedCredits(claimedCreditIDs, onComplete, onError), onError,
            response =>
            {
                if (response.success)
                    onComplete();
                else
                    onError(response.error);
            }));
    }
    
    /// <summary>
    /// Check to see if we've checked content before
    /// </summary>
    public void DownloadNewContentManifest(DownloadNewContentManifestCompleteDelegate onComplete, Action onNeedsUpgrade, Action<string> onError)
    {
        // Without a timestamp change reported by SaveGame, no check request is sent.
        if (!_shouldCheckForNewContentManifest)
        {
            onComplete(false);
            return;
        }

        // This request carries no session key, only the identifier and an empty string.
        var backend = new BackendRequestResponsePair<CheckContentRequest, CheckContentResponse>(new CheckContentRequest(_currentIdentifier, string.Empty));
        backend.Send(WrapHandleSessionAndCredits<CheckContentResponse>(() => DownloadNewContentManifest(onComplete, onNeedsUpgrade, onError), onError,
            response =>
            {
                if (response.success)
                {
                    if (!response.needsUpgrade)
                    {
                        var newContentManifest = new ContentManifest(response.bakedGameDataInfo, response.bundlesInfo, null);
                        // The stored remote manifest is overwritten only when the new one differs,
                        // and onComplete reports whether that write happened.
                        var isNewContentManifest = !ContentManager.instance.GetContentManifest(ContentManifestType.Remote).Equals(newContentManifest);
                        if (isNewContentManifest)
                            ContentManager.instance.WriteContentManifest(ContentManifestType.Remote, newContentManifest);
                        onComplete(isNewContentManifest);
                    }
                    else
                    {
                        onNeedsUpgrade();
                    }
                }
                else
                {
                    onError(response.error);
                }
            }));
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// A value of -1, or one equal to the stored value, changes nothing. Example: with 100 stored,
    /// a save returning 105 sets the flag and stores 105; a new session then returning 110 stores
    /// 110 and clears the flag.
    /// </summary>
    private void UpdateBackendGameVersionTimestamp(int gvTimestamp, bool newSession = false)
    {
        if (gvTimestamp != -1
            && _backendGameVersionTimestamp != gvTimestamp)
        {
            if (!newSession)
            {
                _shouldCheckForNewContentManifest = true;
            }
            else
            {
                _shouldCheckForNewContentManifest = false;
            }

            _backendGameVersionTimestamp = gvTimestamp;
        }
    }
    /// <summary>
    /// Called after client network connectivity changes, or if app auto-connect property is changed
    /// </summary>
    private void RefreshConnection()
    {
        // With autoConnect off, a running poll is stopped and its handle dropped.
        if (!_autoConnect)
        {
            //Cancel the restart task
            if (_restartSessionAttemptPollTask != null && _restartSessionAttemptPollTask.Running)
            {
                _restartSessionAttemptPollTask.Stop();
                _restartSessionAttemptPollTask = null;
            }
        }

        // A new poll starts only while dead with autoConnect on, and only when no handle is
        // recorded.
        if (!_isAlive && _autoConnect)
        {
            if (_restartSessionAttemptPollTask == null)
            {
                _restartSessionAttemptPollTask = new Task(RestartSessionAttemptPollCoroutine(), true);
            }
        }
    }

    /// <summary>
    /// Start poll for connection attempt restart when lost
    /// </summary>
    private IEnumerator RestartSessionAttemptPollCoroutine()
    {
        while (!_isAlive)
        {
            // Each attempt waits the configured polling interval and then the end of the frame.
            yield return new WaitForSeconds(Main.instance.backendSettings.secondsBetweenConnectionPolling);
            yield return new WaitForEndOfFrame();

            var attemptComplete = false;

            // StartSession goes through ForceAttemptSend, so it reaches the server even while
            // dead; a success sets isAlive, which ends this loop at its next check.
            StartSession((contentManifest) =>
            {
                _newContentAvailable = !contentManifest.Equals(ContentManager.instance.GetContentManifest(ContentManifestType.Remote));
                attemptComplete = true;
                isAlive = true;
            }, () =>
            {
                // An upgrade prompt or an error counts as a failed attempt, so polling goes on
                // after the next interval.
                attemptComplete = true;
                isAlive = false;
            }, (error) =>
            {
                attemptComplete = true;
                isAlive = false;
            }, _currentIdentifier, string.Empty);

            // Waiting for a callback keeps at most one StartSession in flight per pass of the
            // loop.
            yield return new WaitUntil(() => attemptComplete);
        }

        // Clearing the handle lets RefreshConnection start a fresh poll after a later disconnect.
        _restartSessionAttemptPollTask = null;
    }

    private Action<T> WrapHandleConnection<T>(Action<T> onComplete) where T : BackendResponse, new()
    {
        return response =>
        {
            if (!string.IsNullOrEmpty(response.error))
            {
                Debug.Log(response.responseCode + " " + response.error);
                // An error that comes with code 200 is logged as a likely misconfigured service
                // route.
                if (response.responseCode == 200)
                {
                    Debug.LogWarning("Couldn't find the path you specified. If you added a new service route, you will need to make sure the new field is correctly combined within BackendSettings.BackendEnvironmentSettings.operator+");
                }    
            }

            // Codes of 0 or less, which include the synthetic timeout, and codes of 400 or more
            // mark the manager dead; any other code, such as 200, marks it alive. Either way
            // onComplete still runs with the response.
            if (response.responseCode <= 0 || response.responseCode >= 400)
            {
                Debug.Log("Response Code was " + response.responseCode +
                          " so the connection is considered DEAD");
                isAlive = false;
                onComplete(response);
            }
            else
            {
                isAlive = true;
                onComplete(response);
            }
        };
    }

    private Action<T> WrapHandleSessionAndCredits<T>(Action originalAction, Action<string> onError, Action<T> onComplete) where T : PlayerResponse, new()
    {
        return WrapHandleConnection<T>(response =>
        {
            // On needsRefresh this response is dropped: a new session starts and, on success,
            // originalAction repeats the whole call, whose new response passes through this
            // wrapper again. An upgrade-needed session becomes onError with the localized prompt.
            if (response.needsRefresh)
            {
                StartSession(contentManifest =>
                {
                    _newContentAvailable =
                        !contentManifest.Equals(ContentManager.instance.GetContentManifest(
                            ContentManifestType.Remote));

                    originalAction();
                },
                    () => onError(SystemLocalizationSettings.main.needsUpdatePrompt),
                    onError, _currentIdentifier);
            }
            else if (response.credits != null && response.credits.Length > 0)
            {
                // Returned credits are queued before onComplete runs, so the caller sees them
                // already queued.
                PlayerProgress.instance.QueueCredits(response.credits);
                onComplete(response);
            }
            else
            {
                onComplete(response);
            }
        });
    }

    #endregion

    #region Content Zip/Download Service

    public void DownloadContentFile(string contentServerPath, string downloadPath, Action onComplete, Action<long, string> onError, Action<float> onProgress = null)
    {
        new Task(SendContentDownloadRequestCoroutine(contentServerPath, downloadPath, onComplete, onError, onProgress), true);
    }

    private IEnumerator SendContentDownloadRequestCoroutine(string contentServerPath, string downloadPath, Action onComplete, Action<long, string> onError, Action<float> onProgress = null,
        int checksumFailRetries = 3)
    {
        // The full URL comes from the current environment's content path for the server-relative
        // path.
        string url = Main.instance.backendSettings.currentEnvironment.GetContentPath(contentServerPath);
        Debug.Log("Download Request: " + url + " to " + downloadPath);

        UnityWebRequest webRequest = null;

        webRequest = UnityWebRequest.Get(url);
        // The file writer handler streams the body straight to downloadPath, and that file is read
        // back for the checksum.
        webRequest.downloadHandler = new DownloadHandlerFileWriter(downloadPath);

        var request = webRequest.Send();

        var progress = 0.0f;
        // Unlike signed requests, this loop has no timeout; it waits as long as the download
        // takes.
        while (!request.isDone)
        {
            yield return new WaitForEndOfFrame();

            if (request.progress != progress)
            {
                progress = request.progress;
                if(onProgress != null)
                    onProgress(progress);
            }
        }

        if (Main.instance.backendSettings.currentEnvironment.useETagToVerifyChecksum)
        {
            // Validate ETag Checksum
            var s3md5Hash = webRequest.GetResponseHeader("ETag");
            // The ETag is used only after its quotes are trimmed and it proves to be even-length
            // hex; any other character, such as a dash, skips verification with a warning.
            if(!string.IsNullOrEmpty(s3md5Hash) && s3md5Hash.Trim('"').Length % 2 == 0 && s3md5Hash.Trim('"').All(Uri.IsHexDigit))
            {
                s3md5Hash = s3md5Hash.Trim('"');
                var hashBytesS3 = new byte[s3md5Hash.Length / 2];
                // Each pair of hex digits becomes one byte, so a 32-digit ETag yields 16 bytes,
                // the length of an MD5 hash.
                for(var i = 0; i < s3md5Hash.Length; i += 2)
                {
                    var hex = s3md5Hash.Substring(i, 2);
                    hashBytesS3[i / 2] = Convert.ToByte(hex, 16);
                }

                byte[] hashBytesDownloaded;

                using(var md5 = MD5.Create())
                using(var stream = File.OpenRead(downloadPath))
                    hashBytesDownloaded = md5.ComputeHash(stream);

                if(!hashBytesS3.SequenceEqual(hashBytesDownloaded))
                {
                    // checksumFailRetries starts at 3, so the file can be downloaded up to four
                    // times before onError is reported with code 0.
                    if(checksumFailRetries == 0)
                    {
                        Debug.LogWarning("Download Request Failed! " + "Checksum failed 3 times.");
                        onError(0, "Checksum failed 3 times");
                        yield break;
                    }

                    //try again
                    yield return SendContentDownloadRequestCoroutine(contentServerPath, downloadPath, onComplete, onError, onProgress, checksumFailRetries - 1);
                    // The nested run downloads again over the same path and reports its own
                    // outcome, so this run ends without calling back a second time.
                    yield break;
                }

            }
            else
            {
                Debug.Log("Warning: Could not verify download checksum.");
            }

        }
        else
        {
            Debug.Log("Warning: Download checksum verification disabled.");
        }

        // Transport errors are checked only after checksum handling, and onError receives the HTTP
        // code and error text.
        if(webRequest.isError)
        {
            Debug.LogWarning("Download Request Failed! " + webRequest.responseCode + ": " + webRequest.error);
            onError(webRequest.responseCode, webRequest.error); 
        }
        else
        {
            onComplete();
        }
    }

    #endregion
}
