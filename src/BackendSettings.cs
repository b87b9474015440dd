/*
 * Holds backend connection settings as a Unity asset: a default set of URLs, routes and a key,
 * plus named per-environment sets that override it. Reading currentEnvironment picks an
 * environment name, merges the default with that environment's set field by field through the +
 * operator, and caches the result until OnEnable clears it. The merged set then builds full
 * request URLs by joining the server URL, a service group route and an endpoint route. Polling and
 * write-delay timings are exposed as plain values.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SoltaVex.Core;
using System.IO;

/// <summary>
/// CreateAssetMenu adds this type to the Create asset menu, so the settings live in a project asset
/// edited in the inspector.
/// </summary>
[CreateAssetMenu]
public class BackendSettings : ScriptableObject
{
    /// <summary>
    /// Inspector-editable pair of a name and its settings; the name becomes the lookup key, so
    /// names must be unique and non-null or building the lookup throws.
    /// </summary>
    [Serializable]
    private class BackendEnvironmentSettingsEntry
    {
        public string name;
        public BackendEnvironmentSettings settings;
    }

    /// <summary>
    /// One environment's values; a null or empty string field means the value is inherited from the
    /// default when merged with +.
    /// </summary>
    [Serializable]
    public class BackendEnvironmentSettings
    {
        [Header("Configuration")]
        [SerializeField] private string _serverURL;

        [Header("Content Server")]
        [SerializeField] private string _contentServerBaseURL;
        [SerializeField] private bool _useETagToVerifyChecksum;

        [Header("Gameplay Service Routes")]
        [SerializeField] private string _gameplayServicesRoute;
        [SerializeField] private string _startSessionRoute;
        [SerializeField] private string _saveGameRoute;
        [SerializeField] private string _loadGameRoute;
        [SerializeField] private string _claimDailyRewardRoute;
        [SerializeField] private string _updateClaimedCreditsRoute;
        [SerializeField] private string _addPlatformRoute;
        [SerializeField] private string _checkContentRoute;

        [Header("Social Service Routes")]
        [SerializeField] private string _socialServicesRoute;
        [SerializeField] private string _getUIDsRoute;
        [SerializeField] private string _setScoreRoute;
        [SerializeField] private string _getScoresRoute;

        [Header("Gameplay Service Encryption")]
        [SerializeField] private string _secretKey;


#region Public Methods

        /// <summary>
        /// Returns a new set where each string field comes from settings2 unless it is null or
        /// empty, in which case settings1's value is kept; for example a default _serverURL "A"
        /// plus an environment with an empty _serverURL gives "A". The ETag flag has no fallback
        /// and always takes settings2's value. Neither operand may be null, since both are
        /// dereferenced.
        /// </summary>
        public static BackendEnvironmentSettings operator +(BackendEnvironmentSettings settings1, BackendEnvironmentSettings settings2)
        {
            return new BackendEnvironmentSettings
            {
                _contentServerBaseURL = string.IsNullOrEmpty(settings2._contentServerBaseURL) ? settings1._contentServerBaseURL : settings2._contentServerBaseURL,
                _serverURL            = string.IsNullOrEmpty(settings2._serverURL)            ? settings1._serverURL            : settings2._serverURL,

                _gameplayServicesRoute    = string.IsNullOrEmpty(settings2._gameplayServicesRoute)    ? settings1._gameplayServicesRoute    : settings2._gameplayServicesRoute,
                _startSessionRoute        = string.IsNullOrEmpty(settings2._startSessionRoute)        ? settings1._startSessionRoute        : settings2._startSessionRoute,
                _saveGameRoute            = string.IsNullOrEmpty(settings2._saveGameRoute)            ? settings1._saveGameRoute            : settings2._saveGameRoute,
                _loadGameRoute            = string.IsNullOrEmpty(settings2._loadGameRoute)            ? settings1._loadGameRoute            : settings2._loadGameRoute,
                _addPlatformRoute         = string.IsNullOrEmpty(settings2._addPlatformRoute)         ? settings1._addPlatformRoute         : settings2._addPlatformRoute,
                _claimDailyRewardRoute    = string.IsNullOrEmpty(settings2._claimDailyRewardRoute)    ? settings1._claimDailyRewardRoute    : settings2._claimDailyRewardRoute,
                _updateClaimedCreditsRoute= string.IsNullOrEmpty(settings2._updateClaimedCreditsRoute)? settings1._updateClaimedCreditsRoute: settings2._updateClaimedCreditsRoute,

                _socialServicesRoute  = string.IsNullOrEmpty(settings2._socialServicesRoute)  ? settings1._socialServicesRoute  : settings2._socialServicesRoute,
                _getUIDsRoute         = string.IsNullOrEmpty(settings2._getUIDsRoute)         ? settings1._getUIDsRoute         : settings2._getUIDsRoute,
                _getScoresRoute       = string.IsNullOrEmpty(settings2._getScoresRoute)       ? settings1._getScoresRoute       : settings2._getScoresRoute,
                _setScoreRoute        = string.IsNullOrEmpty(settings2._setScoreRoute)        ? settings1._setScoreRoute        : settings2._setScoreRoute,
                _checkContentRoute    = string.IsNullOrEmpty(settings2._checkContentRoute)    ? settings1._checkContentRoute    : settings2._checkContentRoute,

                _useETagToVerifyChecksum = settings2._useETagToVerifyChecksum,

                _secretKey = string.IsNullOrEmpty(settings2._secretKey)  ? settings1._secretKey : settings2._secretKey
            };
        }

        public string serverURL { get { return _serverURL; } }
        /// <summary>
        /// Built with Path.Combine rather than the literal slash joining used for the service
        /// routes below.
        /// </summary>
        public string GetContentPath(string relativePath) { return Path.Combine(_contentServerBaseURL, relativePath); }
        public bool   useETagToVerifyChecksum { get { return _useETagToVerifyChecksum; } }

        /// <summary>
        /// Each endpoint property rebuilds its URL on every read from the stored route fields.
        /// </summary>
        public string startSessionRoute    { get { return GetCombinedGameplayServiceURL(_startSessionRoute);     } }
        public string saveGameRoute        { get { return GetCombinedGameplayServiceURL(_saveGameRoute);         } }
        public string loadGameRoute        { get { return GetCombinedGameplayServiceURL(_loadGameRoute);         } }
        public string claimDailyRewardRoute{ get { return GetCombinedGameplayServiceURL(_claimDailyRewardRoute); } }
        public string updateClaimedCreditsRoute { get { return GetCombinedGameplayServiceURL(_updateClaimedCreditsRoute); } }
        public string addPlatformRoute     { get { return GetCombinedGameplayServiceURL(_addPlatformRoute);      } }
        public string checkContentRoute    { get { return GetCombinedGameplayServiceURL(_checkContentRoute);     } }

        /// <summary>
        /// Concatenates with literal slashes and no trimming, so server "S", group "G" and route
        /// "R" give "S/G/R"; a trailing slash on any part would produce a double slash.
        /// </summary>
        private string GetCombinedGameplayServiceURL(string serviceRoute) { return serverURL + "/" + _gameplayServicesRoute + "/" + serviceRoute; }

        public string getUIDsRoute  { get { return GetCombinedSocialServiceURL(_getUIDsRoute);   } }
        public string setScoreRoute { get { return GetCombinedSocialServiceURL(_setScoreRoute);  } }
        public string getScoresRoute{ get { return GetCombinedSocialServiceURL(_getScoresRoute); } }

        /// <summary>
        /// Same joining as the gameplay helper, but under the social services group route.
        /// </summary>
        private string GetCombinedSocialServiceURL(string serviceRoute) { return serverURL + "/" + _socialServicesRoute + "/" + serviceRoute; }

        public string secretKey { get { return _secretKey; } }

#endregion
    }

#region Private Members

    //Configuration
    [SerializeField] private float _secondsBetweenConnectionPolling = 5f;
    /// <summary>
    /// The polling and write-delay seconds are only exposed as values here; these initializers are
    /// the defaults on a newly created asset.
    /// </summary>
    [SerializeField] private float _secondsToDelayWrite = 0.25f;

    //Environment Settings
    [SerializeField] private BackendEnvironmentSettings _defaultEnvironmentSettings;
    [SerializeField] private List<BackendEnvironmentSettingsEntry> _environmentSettingsEntries;
    /// <summary>
    /// Name-to-settings map built on first use from the serialized list; OnEnable does not reset
    /// it.
    /// </summary>
    private Dictionary<string, BackendEnvironmentSettings> _environmentSettingsLookupCache;

    /// <summary>
    /// Inspector-chosen environment name; currentEnvironment may overwrite it at runtime with the
    /// build's environment string.
    /// </summary>
    [SerializeField]  private string _currentEnvironment;
    private BackendEnvironmentSettings _currentEnvironmentCache;

#endregion

#region Public Properties

    public float secondsBetweenConnectionPolling { get { return _secondsBetweenConnectionPolling; } }
    public float secondsToDelayWrite { get { return _secondsToDelayWrite; } }

#endregion

#region Private Methods

    /// <summary>
    /// Builds the dictionary once via ToDictionary; duplicate entry names throw ArgumentException
    /// and a null name throws ArgumentNullException at that point.
    /// </summary>
    private Dictionary<string, BackendEnvironmentSettings> _environmentSettingsLookup { get { return _environmentSettingsLookupCache ?? (_environmentSettingsLookupCache = _environmentSettingsEntries.ToDictionary(x => x.name, x => x.settings)); } }

#endregion

#region Public Properties

    public BackendEnvironmentSettings currentEnvironment
    {
        get
        {
            // Only the first read after OnEnable resolves and merges; later reads return the same
            // object.
            if(_currentEnvironmentCache == null)
            {
                BuildEnvironment buildEnvironment = BuildInfo.currentEnvironment;
                string buildEnvironmentString = BuildInfo.ToEnvironmentString(buildEnvironment);

                // Non-Dev builds switch to the entry named after their environment when one
                // exists; Dev builds, or builds with no matching entry, keep the inspector's
                // _currentEnvironment.
                if(buildEnvironment != BuildEnvironment.Dev && _environmentSettingsLookup.ContainsKey(buildEnvironmentString))
                {
                    _currentEnvironment = buildEnvironmentString;
                }

                // Default values fill any blanks in the chosen environment; if _currentEnvironment
                // names no entry, the indexer throws KeyNotFoundException.
                _currentEnvironmentCache = _defaultEnvironmentSettings + _environmentSettingsLookup[_currentEnvironment];
            }
            return _currentEnvironmentCache;
        }
    }

#endregion

    private void OnEnable()
    {
        // Clearing the cache makes the next currentEnvironment read re-resolve the environment and
        // merge again.
        _currentEnvironmentCache = null;
    }
}
