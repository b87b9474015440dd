/*
 * Runs the app's startup and screen changes. On start it sets up ads and English localization,
 * then follows a Facebook deep link or asks the player to pick an account on the splash screen. It
 * then opens a backend session, stores the remote content manifest, downloads baked data,
 * localization and world bundles, and reads saved progress before launching to the intro, world or
 * home screen. Each screen change is a LoadingFlow of callbacks run by one loading-screen
 * coroutine, which unloads the old additive scenes, saves tracked objects and fades out after a
 * minimum time. Async steps are chained with RSG promises, and several failures lead back to the
 * account prompt or to offline start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SoltaVex.Hatched.Features.Sequences;
using RSG;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.Localization;
using Facebook.Unity;
using UnityEngine.Purchasing;

/// <summary>
/// OnEnable assigns the static instance, so Main.instance is null until this component has been
/// enabled, and a later enabled copy would replace it.
/// </summary>
public class Main : MonoBehaviour, IDeepLinkLoginFlowDelegate
{
	/// <summary>
	/// Resources path of the prefab that TrackInstallation instantiates once the backend user ID is
	/// available.
	/// </summary>
	private const string PATH_KOCHAVA = "Kochava/_Kochava Analytics";

	private static Main _instance;
	public static Main instance { get { return _instance; } }

	[SerializeField] private StoreSettings			 _storeSettings;
	[SerializeField] private DailyRewardSettings     _dailyRewardSettings;
	[SerializeField] private BackendSettings         _backendSettings;
	[SerializeField] private ContentSettings         _contentSettings;
	[SerializeField] private SaveGameSettings        _saveGameSettings;
	[SerializeField] private LocalizationSettings    _localizationSettings;
	[SerializeField] private TooltipSettings         _tooltipSettings;
	[SerializeField] private DeckRewardSettings      _deckRewardSettings;
	[SerializeField] private ItemSpriteSet[]         _itemSpriteSets;
	[SerializeField] private AssetLookup             _assetLookup;
	[SerializeField] private AudioManager			 _audioManager;
	[SerializeField] private LoadingDisplay			 _loadingDisplay;
	[SerializeField] private BackendManager          _backendManager;

	/// <summary>
	/// These two come from GameSettings.main rather than from serialized fields on this component.
	/// </summary>
	public EconomySettings economySettings { get { return GameSettings.main.economySettings; } }
	public FTUESettings ftueSettings { get { return GameSettings.main.ftueSettings; } }
	public StoreSettings storeSettings { get { return _storeSettings; } }
	public DailyRewardSettings dailyRewardSettings { get { return _dailyRewardSettings; } }
	public BackendSettings backendSettings { get { return _backendSettings; } }
	public ContentSettings contentSettings { get { return _contentSettings; } }
	public SaveGameSettings saveGameSettings { get { return _saveGameSettings; } }
	public LocalizationSettings localizationSettings { get { return _localizationSettings; } }
	public TooltipSettings tooltipSettings { get { return _tooltipSettings; } }
	public DeckRewardSettings deckRewardSettings { get { return _deckRewardSettings; } }
	/// <summary>
	/// value is one-based: value 1 returns element 0. A value of 0, or one past the array length,
	/// throws IndexOutOfRangeException.
	/// </summary>
	public ItemSpriteSet GetItemSpriteSet(int value) { return _itemSpriteSets[value - 1]; }
	public AssetLookup assetLookup { get { return _assetLookup; } }
	public AudioManager audioManager { get { return _audioManager; } }
	/// <summary>
	/// Builds a BackendManager when the serialized field is null and keeps it for later calls.
	/// ReloadGame reads _backendManager directly instead of going through this property.
	/// </summary>
	public BackendManager backendManager { get { return _backendManager ?? (_backendManager = new BackendManager()); } }

	/// <summary>
	/// Groups the per-area localization settings, serialized in the inspector and exposed
	/// read-only.
	/// </summary>
	[Serializable] public class LocalizationSettings
	{
		[SerializeField] private SystemLocalizationSettings _systemLocalizationSettings;
		[SerializeField] private AdLocalizationSettings     _adLocalizationSettings;
		[SerializeField] private DailyRewardLocalizationSettings _dailyRewardLocalizationSettings;
		[SerializeField] private GameLocalizationSettings  _gameLocalizationSettings;
		[SerializeField] private SocialLocalizationSettings _socialLocalizationSettings;

		public SystemLocalizationSettings systemLocalizationSettings { get { return _systemLocalizationSettings; } }
		public AdLocalizationSettings     adLocalizationSettings { get { return _adLocalizationSettings; } }
		public DailyRewardLocalizationSettings dailyRewardLocalizationSettings { get { return _dailyRewardLocalizationSettings; } }
		public GameLocalizationSettings   gameLocalizationSettings { get { return _gameLocalizationSettings; } }
		public SocialLocalizationSettings socialLocalizationSettings { get { return _socialLocalizationSettings; } }
	}

	/// <summary>
	/// Holds the spinner reward configurations for the no-matches and no-moves cases; this class
	/// only stores them.
	/// </summary>
	[Serializable] public class DeckRewardSettings
	{
		[SerializeField] private SpinnerRewardSettings _noMatches;
		[SerializeField] private SpinnerRewardSettings _noMoves;
		
		public SpinnerRewardSettings noMatches { get { return _noMatches; } }
		public SpinnerRewardSettings noMoves { get { return _noMoves; } }
	}

	/// <summary>
	/// All three are raised with a null EventArgs, so handlers must not dereference the args.
	/// </summary>
	public static event EventHandler<Main, EventArgs> onApplicatePause;
	public static event EventHandler<Main, EventArgs> onApplicateResume;
	public static event EventHandler<Main, EventArgs> onApplicateQuit;

	/// <summary>
	/// Set true when a LoadingFlow starts and cleared by that flow's scene-load or error callback;
	/// each flow's waitUntil polls it to know when the loading screen may move on.
	/// </summary>
	public bool isLoading { get; private set; }
	/// <summary>
	/// Guards against repeated pause or resume notifications, so each event fires once per real
	/// transition.
	/// </summary>
	private bool _isAppPaused = false;
	private bool _isLoadScreenVisible = false;
	public bool isLoadScreenVisible { get { return _isLoadScreenVisible; } }
	private bool _isSRDebuggerVisible = false;
	public bool isSRDebuggerVisible { get { return _isSRDebuggerVisible; } }
	/// <summary>
	/// Changed only by ScreenChanged. GoToWorldScreen reads prevScreen to choose between showing
	/// the dragon button at once and playing the landing.
	/// </summary>
	private HatchedScene _currentScreen;
	public HatchedScene currentScreen { get { return _currentScreen; } }
	private HatchedScene _prevScreen;
	public HatchedScene prevScreen { get { return _prevScreen; } }
	/// <summary>
	/// Names of additively loaded scenes that UnloadScenes removes. The boot scene is never added,
	/// so it survives every screen change.
	/// </summary>
	private HashSet<string> _scenesLoaded = new HashSet<string>();

	private LocalPersistenceService _localService;
	private BackendPersistenceService _backendService;

	[SerializeField] private SplashScreen _splashScreen;
	/// <summary>
	/// Set by the first InitializeCoreServices call. A second call only logs an error and still
	/// runs the setup again.
	/// </summary>
	private bool _coreServicesInitialized = false;
	private bool _loadComplete = false;

	/// <summary>
	/// Minimum seconds the loading screen stays up, counted from the start of
	/// LoadingScreenCoroutine.
	/// </summary>
	[SerializeField] private float _minLoadTime = 1.25f;
	private float _loadProgress;

	private void OnEnable()
	{
		// Assigned here because OnEnable runs before any Start in the scene, so other components
		// can use the singleton from their Start.
		_instance = this;

		_splashScreen.Initialize();

		Application.targetFrameRate = 60;
	}

	void OnApplicationPause(bool paused)
	{
		// Two pause notifications in a row raise onApplicatePause once, and the following unpause
		// raises onApplicateResume once.
		if (paused && !_isAppPaused)
		{
			_isAppPaused = true;
			if (onApplicatePause != null) { onApplicatePause(this, null); }
		}
		else if (!paused && _isAppPaused)
		{
			_isAppPaused = false;
			if (onApplicateResume != null) { onApplicateResume(this, null); }
		}
	}

	void OnApplicationQuit()
	{
		if (onApplicateQuit != null) { onApplicateQuit(this, null); }
	}

	void Start()
	{
		// Runs before the deep-link check, so ads and English localization are ready before any
		// login path begins.
		InitializeCoreServices();

		// When a link is found, DeepLinkManager drives login through the
		// IDeepLinkLoginFlowDelegate methods at the end of this class. Only a false result starts
		// the normal account prompt.
		HandleDeepLinking().Then((bool didDeepLink) =>
		{
			if (!didDeepLink)
			{
				PromptForAccountAndStartOnline();
			}
		});

		// Runs in the same frame, while the deep-link promise may still be pending.
		InitializePools();
	}

	private void InitializePools()
	{
		// These pool names must match those used in ReclaimPools. Each pool is created with a
		// count of 12.
		GameObjectPooler.instance.CreatePool("POOL_ItemFusionFX", ItemMergeSettings.instance.fusionEffectsPrefab, 12);
		GameObjectPooler.instance.CreatePool("POOL_ItemFusionFlares", ItemMergeSettings.instance.postFusionFlare, 12);
	}
	private void ReclaimPools()
	{
		// Called when the loading screen has faded in, so fusion effects still out in the old
		// scene return to their pools before scenes are unloaded.
		GameObjectPooler.instance.GetPool("POOL_ItemFusionFX").ReclaimObjects();
		GameObjectPooler.instance.GetPool("POOL_ItemFusionFlares").ReclaimObjects();
	}

	/// <summary>
	/// Repeats until a login works: a failed LogInToAccount calls this method again and shows the
	/// account panel afresh. After login, a Facebook choice builds the identifier from the current
	/// access token's user ID; any other choice uses the platform identity.
	/// </summary>
	private void PromptForAccountAndStartOnline()
	{
		SelectAccount().Then((account) =>
		{
			return LogInToAccount(account).Catch((exception) =>
			{
				PromptForAccountAndStartOnline();
			});
		}).Then((selectedAccount) =>
		{
            BackendUserIdentifier identifer = (selectedAccount == SplashScreenSelectedAccount.Facebook)
                                                              ? BackendUserIdentifier.FromFacebook(AccessToken.CurrentAccessToken.UserId)
                                                              : BackendUserIdentifier.FromPlatform();

            return StartGameOnline(identifer);
		});
	}

	/// <summary>
	/// Resolves with the same account value that was passed in, so callers can branch on it after
	/// login.
	/// </summary>
	private IPromise<SplashScreenSelectedAccount> LogInToAccount(SplashScreenSelectedAccount account)
	{
		Promise<SplashScreenSelectedAccount> promise = new Promise<SplashScreenSelectedAccount>();
		// This path runs for a Facebook choice, or for any choice when already logged in to
		// Facebook. A session is opened with the platform identity before the Facebook login. If
		// OpenSession rejects, this promise rejects with the same exception.
		if (account == SplashScreenSelectedAccount.Facebook || FacebookService.instance.isLoggedIn)
		{
			OpenSession(BackendUserIdentifier.FromPlatform()).Then((contentManifest) =>
			{
				FacebookService.instance.isUserApproved = true;
				// Success resolves with the chosen account, an error becomes LogInFailedException,
				// and a cancel becomes LogInCancelledException.
				FacebookService.instance.LogIn(
					() =>
					{ promise.Resolve(account); },
					(string error) =>
					{ promise.Reject(new LogInFailedException(error));},
					() =>
					{ promise.Reject(new LogInCancelledException()); });
			}).Catch((exception) =>
			{
				promise.Reject(exception);
			});
		}
		else
		{
			promise.Resolve(account);
		}
		return promise;
	}

    /// <summary>
    /// Opens the session, stores the returned manifest as the Remote manifest, then downloads data
    /// and loads progress before leaving the splash. LogInFailedException and DownloadException
    /// fall back to StartGameOffline with the same override scene. ClientOutOfDateException returns
    /// to the account prompt.
    /// </summary>
    private IPromise StartGameOnline(BackendUserIdentifier selectedAccount, HatchedScene overrideScene = HatchedScene.None)
    {
		_splashScreen.ShowLoadingText();
		return OpenSession(selectedAccount).Then((contentManifest) =>
		{
			// Written before LoadProgressAndDownloadData, so the ContentManager checks in that
			// chain run after the remote manifest is stored.
			ContentManager.instance.WriteContentManifest(ContentManifestType.Remote, contentManifest);
			return contentManifest;
		}).Then((contentManifest) =>
		{
			return LoadProgressAndDownloadData();
		}).Then(() =>
		{
			// The splash is hidden only after progress and world bundles are ready;
			// HandleLaunchFlow then picks the first screen.
			HideSplashScreen();
			HandleLaunchFlow(overrideScene);
		}).Catch((exception) =>
		{
			if (exception is LogInFailedException ||
				exception is DownloadException)
			{
				StartGameOffline(overrideScene);
			} else if (exception is ClientOutOfDateException)
			{
				PromptForAccountAndStartOnline();
			}
		});
	}

	/// <summary>
	/// Skips the session and downloads, and loads only saved progress from the persistence
	/// services. An InvalidSaveDataException, raised once the player dismisses the load-error
	/// dialog, sends the player back to the account prompt.
	/// </summary>
	private void StartGameOffline(HatchedScene overrideScene = HatchedScene.None)
    {
		_splashScreen.ShowLoadingText();
		LoadPlayerProgress().Then(() =>
		{
			HideSplashScreen();
			HandleLaunchFlow(overrideScene);
		}).Catch((exception) =>
		{
			if (exception is InvalidSaveDataException)
			{
				PromptForAccountAndStartOnline();
			}
		});
	}

	/// <summary>
	/// Runs in a fixed order: baked data, localization, player progress, bundles for each
	/// accessible world, then loading those worlds. Progress must load before the last two steps
	/// because they read PlayerProgress.instance.accessibleWorlds.
	/// </summary>
	private IPromise LoadProgressAndDownloadData()
	{
		return DownloadBakedData().Then(() =>
		{
			return DownloadLocalizationBundle();
		}).Then(() =>
		{
			return LoadPlayerProgress();
		}).Then(() =>
		{
			return DownloadRoostRequiredBundles();
		}).Then(() =>
		{
			return PreloadWorlds(PlayerProgress.instance.accessibleWorlds);
		}).Catch((exception) =>
		{
			if (exception is InvalidSaveDataException)
			{
				PromptForAccountAndStartOnline();
			}
		});
	}

	/// <summary>
	/// Resolves true only when DeepLinkManager reports that it handled a link; when no link is
	/// fetched it resolves false.
	/// </summary>
	private IPromise<bool> HandleDeepLinking()
	{
		Promise<bool> promise = new Promise<bool>();
		FacebookService.instance.FetchDeepLink((link) =>
		{
			DeepLinkManager.HandleDeepLink(link, this).Then((result) => { promise.Resolve(result); });
		}, () =>
		{
			promise.Resolve(false);
		});
		return promise;
	}

	/// <summary>
	/// Loads the English library from the localization bundle ContentManager already has, before
	/// any download. DownloadLocalizationBundle loads it again if a new bundle is downloaded.
	/// </summary>
	private void InitializeCoreServices()
	{
		if (_coreServicesInitialized)
		{
			Debug.LogError("InitializeCoreServices() should never be called twice. Maybe you were looking for ReloadGame().");
		}
		_coreServicesInitialized = true;

		AdManager.Initialize();

		LoadLocalizationFromLocalizationBundle("english");

		Debug.Log("Facebook isAvailable: " + FacebookService.instance.isAvailable);
	}

	/// <summary>
	/// Turns StartSession's three callbacks into one promise. Success resolves with the content
	/// manifest, and a login error rejects with LogInFailedException. An outdated client gets an
	/// update dialog whose button rejects with ClientOutOfDateException and opens the store link;
	/// until it is pressed the promise stays pending. autoConnect is turned off here and back on in
	/// HandleLaunchFlow.
	/// </summary>
	private IPromise<ContentManifest> OpenSession(BackendUserIdentifier platformIdentifier)
	{
		Promise<ContentManifest> result = new Promise<ContentManifest>();

		_loadComplete = false;
		backendManager.autoConnect = false;

		backendManager.StartSession((contentManifest) =>
		{
			result.Resolve(contentManifest);
		}, () =>
		{
			SimpleDialog updateDialog = DialogManager.ShowDialog<SimpleDialog>();
			updateDialog.SetMessage(SystemLocalizationSettings.main.needsUpdatePrompt, null);
			updateDialog.AddOption(SystemLocalizationSettings.main.updateButton, () =>
			{
				result.Reject(new ClientOutOfDateException());
				Application.OpenURL(GameSettings.main.platformSettings.storeLink);
			});
		}, (string error) =>
		{
			result.Reject(new LogInFailedException(error));
		},
		platformIdentifier,
		string.Empty);

		return result;
	}

	/// <summary>
	/// Deletes the cache first only when ContentManager reports that baked game data needs
	/// downloading. It passes an empty bundle-name list and ignores progress.
	/// </summary>
	private IPromise DownloadBakedData()
	{
		Promise result = new Promise();

		bool shouldDeleteCache = ContentManager.instance.DoesBakedGameDataNeedDownload();
		ContentManager.instance.Download(shouldDeleteCache, Enumerable.Empty<string>(),
			() =>
			{
				result.Resolve();
			},
			(string error) =>
			{
				result.Reject(new DownloadException(error));
			},
			(float progress) =>
			{

			});

		return result;
	}

	/// <summary>
	/// Resets PlayerProgress and Inventory, creates a new local service at the configured save path
	/// and reuses the backend service between calls. The play session starts only when the backend
	/// read succeeds or reports NoData. Any other backend error shows a dialog, and the promise
	/// rejects with InvalidSaveDataException only when the player presses continue.
	/// </summary>
	private IPromise LoadPlayerProgress()
	{
		Promise result = new Promise();

		PlayerProgress.instance.Initialize();
		Inventory.instance.Initialize();

		_localService = new LocalPersistenceService(_saveGameSettings.saveGameFullPath);
		_backendService = _backendService ?? new BackendPersistenceService();

		// Local is listed before backend. Objects are registered under fixed keys before ReadAll
		// so it can fill them from stored data.
		Action initializePlaySession = () =>
		{
			// Configure PersistentStore to manage progress objects.
			PersistentStore.instance.Initialize(new IPersistenceService[] { _localService, _backendService });

			PersistentStore.instance.RegisterObject<PlayerProgress>("progress", PlayerProgress.instance);
			PersistentStore.instance.RegisterObject<AudioManager.AudioSettingsState>("audio", AudioManager.instance.audioSettings);
			PersistentStore.instance.RegisterObject<Inventory>("inventory", Inventory.instance);
			PersistentStore.instance.RegisterObject<FacebookService>("facebook", FacebookService.instance);

			PersistentStore.instance.ReadAll();

			AudioManager.instance.Initialize();

			TrackInstallation();

			// Incremented after ReadAll so the count builds on the saved value, then pushed into
			// the store's tracked copy. It is written to storage on the next WriteAll.
			PlayerProgress.instance.IncrementSession();
			PersistentStore.instance.UpdateTrackedObject<PlayerProgress>(PlayerProgress.instance);
			PersistentStore.instance.UpdateTrackedObject<FacebookService>(FacebookService.instance);

			result.Resolve();
		};

		// The local read is started first, and its errors are only logged, so they never block
		// startup.
		_localService.ReadStore(null, (errorType, errorMessage) =>
		{
			Debug.LogWarning("Local data error: " + errorType + "\n" + errorMessage);
		});

		_backendService.ReadStore(initializePlaySession, (errorType, errorMessage) =>
		{
			var combinedErrorMessage = errorType + "\n" + errorMessage;
			Debug.LogWarning("Backend Data Error: " + combinedErrorMessage);
			if (errorType == LoadError.NoData)
			{ // No data from the player? this means a new user.Probably.
				initializePlaySession();
			} else
			{ // Something wrong? Show a visible error and don't let the player continue.
				var dialog = DialogManager.ShowDialog<ScrollableSimpleDialog>();
				dialog.SetMessage(combinedErrorMessage, SystemLocalizationSettings.main.generalErrorTitle,
										SystemLocalizationSettings.main.loadDataErrorPreamble);
				dialog.AddOption(SystemLocalizationSettings.main.continueButton, () =>
				{
					result.Reject(new InvalidSaveDataException(combinedErrorMessage));
				});
			}
		});

		return result;
	}

	/// <summary>
	/// The install event is sent only while hasTrackedInstallEvent is false in progress, and the
	/// flag is set at once. The prefab is instantiated now if the backend UID is known; otherwise
	/// it waits for the next OnUIDRetrieved.
	/// </summary>
	private void TrackInstallation()
	{
		if (PlayerProgress.instance.isFirstSession && !PlayerProgress.instance.hasTrackedInstallEvent)
		{
			Mentor.Instance.SendEvent(new InstallEvent(InstallEvent.InstallType.New));
			PlayerProgress.instance.hasTrackedInstallEvent = true;
		}

		Action trackKochavaInstall = () =>
		{
			Debug.Log("Instantiated Kochava.");
			var kavPrefab = Resources.Load<GameObject>(PATH_KOCHAVA);
			GameObject.Instantiate(kavPrefab);
		};

		if (backendManager.isUIDRetrieved)
		{
			trackKochavaInstall();
		}
		else
		{
			// Declared as null first so the lambda can refer to itself when it unsubscribes, which
			// makes it run only once.
			Action<string> uidListener = null;
			uidListener = (string uid) =>
			{
				backendManager.OnUIDRetrieved -= uidListener;
				trackKochavaInstall();
			};
			backendManager.OnUIDRetrieved += uidListener;
		}
	}

	/// <summary>
	/// ContentManager's required action picks the outcome. Download fetches the bundle and reloads
	/// English strings from it. None resolves at once. Any other action rejects with
	/// DownloadException.
	/// </summary>
	private IPromise DownloadLocalizationBundle()
	{
		Promise result = new Promise();
		BundleAccessRequiredAction require = ContentManager.instance.GetRequiredActionForBundle("localization");
		if (require == BundleAccessRequiredAction.Download)
		{
			ContentManager.instance.Download(false, new string[] { "localization" }, () =>
			{
				LoadLocalizationFromLocalizationBundle("english");
				result.Resolve();
			}, (string error) =>
			{
				result.Reject(new DownloadException(error));
			}, (float progress) =>
			{

			});
		} else if (require == BundleAccessRequiredAction.None)
		{
			result.Resolve();
		} else
		{
			result.Reject(new DownloadException("Could not download localization."));
		}

		return result;
	}

	/// <summary>
	/// Sets up LocalizationManager with the bundle's metadata asset, then installs the library
	/// asset named by language. Unload(false) releases the bundle but keeps already loaded assets
	/// alive, which LocalizationManager still holds.
	/// </summary>
	private void LoadLocalizationFromLocalizationBundle(string language)
	{
		var locBundle = ContentManager.instance.GetAssetBundle("localization");

		LocalizationMetaData metaData = locBundle.LoadAsset<LocalizationMetaData>("LocalizationMetaData");
		LocalizationManager.Init(metaData);

		LocalizationLibrary lib = locBundle.LoadAsset<LocalizationLibrary>(language);
		LocalizationManager.Instance.SetLibrary(lib);

		locBundle.Unload(false);
	}

	/// <summary>
	/// Resolves true only when a new manifest was downloaded. The other two callbacks, including
	/// the error one, resolve false, so a failed check lets the normal home flow go on.
	/// </summary>
	private IPromise<bool> CheckForNewContent()
	{
		Promise<bool> result = new Promise<bool>();
		backendManager.DownloadNewContentManifest(
			(downloaded) =>
			{
				result.Resolve(downloaded);
			}, () =>
			{
				result.Resolve(false);
			}, (err) =>
			{
				result.Resolve(false);
			});
		return result;
	}

	/// <summary>
	/// Only the intro and first world bundles whose action is Download or DownloadBakedContent are
	/// requested. The Where filter is lazy and runs when the sequence is enumerated.
	/// </summary>
	private IPromise DownloadIntroRequiredBundles()
	{
		Promise result = new Promise();

		var worldBundlesNeedingDownload = (new List<string>()
		{
			World.introWorld.bundleName,
			World.firstWorld.bundleName
		}).Where((bundleName) =>
		{
			BundleAccessRequiredAction required = ContentManager.instance.GetRequiredActionForBundle(bundleName);
			return (required == BundleAccessRequiredAction.Download || required == BundleAccessRequiredAction.DownloadBakedContent);
		});

		ContentManager.instance.Download(false, worldBundlesNeedingDownload,
			() =>
			{
				result.Resolve();
			},
			(string error) =>
			{
				result.Reject(new DownloadException(error));
			},
			(float progress) =>
			{
				
			});

		return result;
	}

	/// <summary>
	/// Maps each accessible world to its bundle name, keeps those needing a download and removes
	/// duplicates. For example, two worlds sharing bundle name x cause x to be requested once.
	/// </summary>
	private IPromise DownloadRoostRequiredBundles()
	{
		Promise result = new Promise();

		var worldBundlesNeedingDownload = PlayerProgress.instance.accessibleWorlds.Select((world) =>
		{
			return world.bundleName;
		}).Where((bundleName) =>
		{
			BundleAccessRequiredAction required = ContentManager.instance.GetRequiredActionForBundle(bundleName);
			return (required == BundleAccessRequiredAction.Download || required == BundleAccessRequiredAction.DownloadBakedContent);
		}).Distinct();

		ContentManager.instance.Download(false, worldBundlesNeedingDownload,
			() =>
			{
				result.Resolve();
			}, 
			(string error) =>
			{
				result.Reject(new DownloadException(error));
			},
			(float progress) =>
			{
				
			});

		return result;
	}

	/// <summary>
	/// Reads flag bits from accessRequirements. None resolves at once. The Other bit rejects with
	/// the localized could-not-download message even when download bits are also set. Otherwise the
	/// world's bundle, the next world's bundle, or both are downloaded; DownloadWorldBundle |
	/// DownloadNextWorldBundle requests this world's then nextWorld's.
	/// </summary>
	private IPromise DownloadWorldRequiredBundles(World world)
	{
		Promise result = new Promise();

		WorldAccessRequirements requirements = world.accessRequirements;
		bool downloadWorldBundle = (requirements & WorldAccessRequirements.DownloadWorldBundle) == WorldAccessRequirements.DownloadWorldBundle;
		bool downloadNextWorldBundle = (requirements & WorldAccessRequirements.DownloadNextWorldBundle) == WorldAccessRequirements.DownloadNextWorldBundle;

		if (requirements == WorldAccessRequirements.None)
		{
			result.Resolve();
		} else if ((requirements & WorldAccessRequirements.Other) == WorldAccessRequirements.Other)
		{
			result.Reject(new DownloadException(SystemLocalizationSettings.main.worldBundlesCouldntBeDownloaded));
		} else if (downloadWorldBundle || downloadNextWorldBundle)
		{
			List<string> bundlesToDownload = new List<string>();
			if (downloadWorldBundle)
			{
				bundlesToDownload.Add(world.bundleName);
			}
			if (downloadNextWorldBundle)
			{
				bundlesToDownload.Add(world.nextWorld.bundleName);
			}
			ContentManager.instance.Download(false, bundlesToDownload, () =>
			{
				result.Resolve();
			}, (err) =>
			{
				result.Reject(new DownloadException(err));
			}, (downloadProgress) =>
			{

			});
		}
		
		return result;
	}

	/// <summary>
	/// Wraps each world's LoadWorldBundle callback in a promise and joins them with Promise.All, so
	/// it resolves once every world has called back. An empty sequence resolves at once.
	/// </summary>
	private IPromise PreloadWorlds(IEnumerable<World> worlds)
	{
		var promises = worlds.Select((x) =>
		{
			return new Promise((resolve, reject) =>
			{
				x.LoadWorldBundle(resolve);
			});
		});
		return Promise.All(promises.Cast<IPromise>());
	}

	public void HideSplashScreen()
	{
		_splashScreen.gameObject.SetActive(false);
	}

	public void ShowSplashScreen()
	{
		_splashScreen.gameObject.SetActive(true);
	}

	/// <summary>
	/// Sets a one-shot onPlay handler that clears itself on first use, then shows the input panel.
	/// Normal start and the deep-link delegate both use it.
	/// </summary>
	public IPromise<SplashScreenSelectedAccount> SelectAccount()
	{
		Promise<SplashScreenSelectedAccount> result = new Promise<SplashScreenSelectedAccount>();
		_splashScreen.onPlay = (selection) =>
		{
			_splashScreen.onPlay = null;
			result.Resolve(selection);
		};
		_splashScreen.ShowInputPanel();
		return result;
	}

	/// <summary>
	/// Turns backend autoConnect back on. If a scene named Editor is loaded, routing is skipped and
	/// only the splash and loading screen are hidden. Otherwise deferred Lives and Premium changes
	/// are processed first. A player who has not seen the intro gets the intro level; others go to
	/// the world screen for Game or World and to home for anything else. For example, override None
	/// with lastSavedScene Game opens the world screen.
	/// </summary>
	private void HandleLaunchFlow(HatchedScene overrideScene = HatchedScene.None)
	{
		backendManager.autoConnect = true;

		if (!SceneManager.GetSceneByName("Editor").isLoaded)
		{
			Inventory.instance.GetCurrency(CurrencyType.Lives).ProcessAllDeferred();
			Inventory.instance.GetCurrency(CurrencyType.Premium).ProcessAllDeferred();
			if (!PlayerProgress.instance.hasSeenIntro)
			{
				HandleIntro();
			}
			else
			{
				var launchToScene = (overrideScene == HatchedScene.None) ? PlayerProgress.instance.lastSavedScene : overrideScene;
				if (launchToScene == HatchedScene.Game || 
					launchToScene == HatchedScene.World)
				{
					GoToWorldScreen();
				}
				else
				{
					GoToHomeScreen();
				}
			}
		}
		else
		{
			HideSplashScreen();
			FadeOutLoadingScreen();
		}
	}

	/// <summary>
	/// Bundles are downloaded and preloaded before GoToGameScreen, which loads the level's world
	/// bundle directly to look up its FTUE sequence.
	/// </summary>
	private void HandleIntro()
	{
		DownloadIntroRequiredBundles().Then(() =>
		{
			return PreloadWorlds(new World[]
			{
				World.introWorld,
				World.firstWorld
			});
		}).Then(() =>
		{
			GoToGameScreen(Level.introLevel.levelState);
		});
	}

	/// <summary>
	/// A hatched intro egg marks the intro as seen. returningDragonWorld is null after a hatch and
	/// fromWorld otherwise. After fade-in, new content offers a reload, and breakNormalFlow stops
	/// the later callbacks from touching Home. Otherwise roost bundles download, worlds preload and
	/// Home loads. A failure shows a dialog that returns to the splash input panel.
	/// </summary>
	public void GoToHomeScreen(bool eggWasHatched = false, bool wasIntroEgg = false, World fromWorld = null)
    {
		if (eggWasHatched && wasIntroEgg)
		{
			PlayerProgress.instance.hasSeenIntro = true;
		}
		World returningDragonWorld = eggWasHatched ? null : fromWorld;
        var loadingFlow = new LoadingFlow();
		isLoading = true;
		bool breakNormalFlow = false;
		// Each branch below clears isLoading when it ends, so the loading coroutine can continue.
		loadingFlow.waitUntil = () => { return !isLoading; };
		loadingFlow.minWaitTime = _minLoadTime;
		loadingFlow.onFadedIn = () =>
		{
			UnloadScenes();
			CheckForNewContent().Then((newContent) =>
			{
				if (newContent)
				{
					var dialog = DialogManager.ShowDialog<ScrollableSimpleDialog>();
					dialog.SetMessage(SystemLocalizationSettings.main.newContentAvailable, 
										SystemLocalizationSettings.main.newContentAvailableTitle);
					dialog.AddOption(SystemLocalizationSettings.main.updateButton, () =>
					{
						breakNormalFlow = true;
						isLoading = false;
						ReloadGame(HatchedScene.Home);
					});
				} else
				{
					DownloadRoostRequiredBundles().Then(() =>
					{
						return PreloadWorlds(PlayerProgress.instance.accessibleWorlds);
					}).Then(() =>
					{
						StartCoroutine(LoadScenes("Home", () =>
						{
							isLoading = false;
							// Runs after the Home scene has finished loading, so FindObjectOfType
							// can find the RoostScroller in it.
							RoostScroller rs = FindObjectOfType<RoostScroller>();
							rs.PrepDragonLandings(returningDragonWorld);
						}));
					}).Catch((exception) =>
					{
						var dialog = DialogManager.ShowDialog<ScrollableSimpleDialog>();
						dialog.SetMessage(exception.Message, 
											SystemLocalizationSettings.main.generalErrorTitle,
											SystemLocalizationSettings.main.enterRoostErrorPreamble);
						dialog.AddOption(SystemLocalizationSettings.main.okButton, () =>
						{
							breakNormalFlow = true;
							isLoading = false;
							ShowSplashScreen();
							_splashScreen.ShowInputPanel();
						});
					});
				}
			});
		};
		loadingFlow.onLoadComplete = () =>
		{
			if (!breakNormalFlow)
			{
				_audioManager.PlayMusic("Home");
				ScreenChanged(HatchedScene.Home);
			}
		};
        loadingFlow.onFadedOut = () =>
        {
			if (!breakNormalFlow)
			{
				RoostScroller rs = FindObjectOfType<RoostScroller>();
				rs.DragonLandings(returningDragonWorld);
				// Credits are used and the daily reward is tried only after the fade-out has
				// finished.
				PlayerProgress.instance.ConsumeCredits();
				DailyRewardManager.instance.TryClaimDailyReward();
			}
		};

		ShowLoadingScreen(loadingFlow);
	}

	/// <summary>
	/// With no world, the player's current world is used. With a different world, the player moves
	/// to its last unlocked level. The normal path downloads what accessRequirements asks for,
	/// preloads the world and loads the World scene. On failure, a dialog loads Home once
	/// dismissed, and encounteredError makes the later callbacks skip world setup.
	/// </summary>
	public void GoToWorldScreen(World world = null, bool didComplete = false, bool skipLoadScreen = false, Action onComplete = null)
    {
        if (world != null && world != PlayerProgress.instance.playerLocation.level.world)
        {
            PlayerProgress.instance.playerLocation = world.lastUnlockedLevel.levelReference;
        }
        else if (world == null)
        {
			world = PlayerProgress.instance.playerLocation.worldReference.world;
        }

		if (!skipLoadScreen)
		{
			var loadingFlow = new LoadingFlow();
			isLoading = true;
			bool encounteredError = false;
			float progress = 0f;
			// Either flag ends the wait. On error, the loading screen moves on as soon as the
			// dialog is dismissed, before the Home scene has loaded.
			loadingFlow.waitUntil = () => { return !isLoading || encounteredError; };
			// Setting getProgress makes LoadingScreenCoroutine poll waitUntil at each end of frame
			// instead of using WaitUntil; progress stays 0 here.
			loadingFlow.getProgress = () =>
			{
				return progress;
			};
			loadingFlow.minWaitTime = _minLoadTime;
			Action onReady = () =>
			{
				StartCoroutine(LoadScenes("World", () =>
				{
					isLoading = false;
					WorldController worldController = FindObjectOfType<WorldController>();
					worldController.Initialize();
				}));
			};
			loadingFlow.onFadedIn = () =>
			{
				UnloadScenes();
				DownloadWorldRequiredBundles(world).Then(() =>
				{
					return PreloadWorlds(new World[] { world });
				}).Then(() =>
				{
					onReady();
				}).Catch((exception) =>
				{
					var dialog = DialogManager.ShowDialog<ScrollableSimpleDialog>();
					dialog.SetMessage(exception.Message, 
										SystemLocalizationSettings.main.generalErrorTitle,
										SystemLocalizationSettings.main.worldBundlesCouldntBeDownloaded);
					dialog.AddOption(SystemLocalizationSettings.main.okButton, () =>
					{
						encounteredError = true;
						StartCoroutine(LoadScenes("Home", () =>
						{
							isLoading = false;
							if (onComplete != null) { onComplete(); }
						}));
					});
				});
			};
			loadingFlow.onLoadComplete = () =>
			{
				if (!encounteredError) 
				{
					_audioManager.PlayMusic("World");
					ScreenChanged(HatchedScene.World);
					// ScreenChanged has just shifted the screens, so this tests the screen that
					// was left. Coming from a level shows the dragon button at once; other
					// arrivals play the landing in onFadedOut.
					if (prevScreen == HatchedScene.Game)
					{
						WorldController worldController = FindObjectOfType<WorldController>();
						worldController.ShowDragonButtonImmediately();
					}
				}
			};
			loadingFlow.onFadedOut = () =>
			{
				if (!encounteredError)
				{
					WorldController worldController = FindObjectOfType<WorldController>();
					worldController.ProcessNodes(() =>
					{
						if (prevScreen != HatchedScene.Game)
						{
							worldController.DragonLandingIntoButton();
						}
					});
					PlayerProgress.instance.ConsumeCredits();
					if (onComplete != null) { onComplete(); }
				}
			};

			ShowLoadingScreen(loadingFlow);
		} else
		{
			// With no loading screen, the coroutine's save step never runs, so everything is saved
			// here before World loads and is set up in one callback.
			UnloadScenes();
			PersistentStore.instance.UpdateAll();
			PersistentStore.instance.WriteAll();
			StartCoroutine(LoadScenes("World", () =>
			{
				_audioManager.PlayMusic("World");
				ScreenChanged(HatchedScene.World);
				WorldController worldController = FindObjectOfType<WorldController>();
				worldController.Initialize();
				worldController.ProcessNodes();
				worldController.ShowDragonButtonImmediately();
				PlayerProgress.instance.ConsumeCredits();
				if (onComplete != null) { onComplete(); }
			}));
		}
    }

	/// <summary>
	/// Puts the player on the world's first level and calls TestInitialize. world must not be null,
	/// because levels[0] is read from it.
	/// </summary>
	public void GoToWorldScreenTest(World world = null)
	{
		UnloadScenes();
		PlayerProgress.instance.playerLocation = world.levels[0].levelReference;
		StartCoroutine(LoadScenes("World", () => 
		{
			_audioManager.PlayMusic("World");
			ScreenChanged(HatchedScene.World);
			WorldController worldController = FindObjectOfType<WorldController>();
			worldController.TestInitialize(world);
			FadeOutLoadingScreen();
		}));
	}

	/// <summary>
	/// Loads the Game scene without a loading flow and saves once it is in. The caller's delegate
	/// is set before Initialize, and gameplay starts after the loading screen fades out, or at once
	/// if it is not showing.
	/// </summary>
	public void GoToGameScreenWithDelegate(LevelState levelState, IGameControllerDelegate del)
	{
		UnloadScenes();

		StartCoroutine(LoadScenes("Game", () =>
		{
			_audioManager.PlayMusic("Game");
			ScreenChanged(HatchedScene.Game);
			PersistentStore.instance.UpdateAll();
			PersistentStore.instance.WriteAll();
			GameController gCon = FindObjectOfType<GameController>();
			gCon.InitializeDelegate(del);
			gCon.Initialize(levelState);
			FadeOutLoadingScreen(() =>
			{
				gCon.StartGameplay();
			});
		}));
	}

	/// <summary>
	/// When the level names an FTUE sequence, it is found by name in the world bundle and
	/// SequenceController supplies the delegate. If it is missing, only a warning is logged and a
	/// DummyGameControllerDelegate is used. StartGameplay waits until the loading screen has faded
	/// out.
	/// </summary>
	public void GoToGameScreen(LevelState levelState)
    {
        IGameControllerDelegate del = null;
        string ftueSequence = levelState.levelReference.level.ftueSequence;
        if (!string.IsNullOrEmpty(ftueSequence))
		{
            WorldBundle bundle = levelState.levelReference.worldReference.world.LoadWorldBundle();
            SequenceData data = bundle.ftueSequences.FirstOrDefault((x) => { return x.name == ftueSequence; });
			if (data != null)
			{
				del = SequenceController.ShowPlotPointSequence(data);
			}
			else
			{
				Debug.LogWarning("Could not find the ftueSequence " + ftueSequence + ". This sequence needs to be added to the " + bundle.worldName + "bundle using the World Bundle Creator.");
			}
		}

        var loadingFlow = new LoadingFlow();
		isLoading = true;
		loadingFlow.waitUntil = () => { return !isLoading; };
		loadingFlow.minWaitTime = _minLoadTime;
		loadingFlow.onFadedIn = () =>
		{
			UnloadScenes();

			StartCoroutine(LoadScenes("Game", () =>
			{
				isLoading = false;
				GameController gCon = FindObjectOfType<GameController>();
				gCon.InitializeDelegate(del ?? new DummyGameControllerDelegate());
				gCon.Initialize(levelState);
			}));
		};
		loadingFlow.onLoadComplete = () =>
		{
			_audioManager.PlayMusic("Game");
			ScreenChanged(HatchedScene.Game);
		};
		loadingFlow.onFadedOut = () =>
		{
			GameController gCon = FindObjectOfType<GameController>();
			gCon.StartGameplay();
		};

		ShowLoadingScreen(loadingFlow);
    }

	/// <summary>
	/// Loads and processes the World scene behind the loading screen. After load completion it
	/// waits a second, removes any powerup unlock dialog and goes home as after a hatch.
	/// </summary>
	public void DebugSkipWorld()
    {
		Debug.LogError("DebugSkipWorld() should not be called on production builds.");
		if (!Debug.isDebugBuild)
		{
			Debug.LogError("DebugSkipWorld() should not be called on non-Debug builds.");
		}
        var loadingFlow = new LoadingFlow();
		isLoading = true;
		loadingFlow.waitUntil = () => { return !isLoading; };
		loadingFlow.minWaitTime = _minLoadTime;
		loadingFlow.onFadedIn = () =>
		{
			UnloadScenes();

			StartCoroutine(LoadScenes("World", () =>
			{
				ScreenChanged(HatchedScene.World);
				WorldController worldController = FindObjectOfType<WorldController>();
				worldController.Initialize();
				worldController.ProcessNodes();
				isLoading = false;
			}));
		};
		loadingFlow.onLoadComplete = () =>
		{
			StartCoroutine(DebugDelayDuringWorldSkip());
		};

		ShowLoadingScreen(loadingFlow);
	}

	private IEnumerator DebugDelayDuringWorldSkip()
	{
		yield return new WaitForSeconds(1f);

		// Destroy the powerup dialog if it's being shown.
		GameObject popupUnlockDialog = DialogManager.GetModalDialog<PowerupUnlockDialog>();
		if (popupUnlockDialog != null)
		{
			Destroy(popupUnlockDialog);
		}

		// eggWasHatched is true and wasIntroEgg false, so the intro flag stays as it is and
		// returningDragonWorld is null.
		GoToHomeScreen(true);
	}

	private IEnumerator LoadScenes(params string[] scenesToLoad)
	{
		return LoadScenes(scenesToLoad, null);
	}
	private IEnumerator LoadScenes(string scene, Action onComplete)
	{
		return LoadScenes(new string[] { scene }, onComplete);
	}

    /// <summary>
    /// Loads scenes additively one after another, yielding each frame until each is done. Each is
    /// recorded so UnloadScenes can remove it, and onComplete runs after the last one. An empty
    /// array runs onComplete on the first step.
    /// </summary>
    private IEnumerator LoadScenes(string[] scenesToLoad, Action onComplete = null)
    {     
        var loadSceneMode = LoadSceneMode.Additive;

		foreach (string scene in scenesToLoad)
		{
			AsyncOperation op = SceneManager.LoadSceneAsync(scene, loadSceneMode);

            while (!op.isDone)
            {
                yield return null;
            }
			_scenesLoaded.Add(scene);
		}

		if (onComplete != null) { onComplete(); }
	}

	/// <summary>
	/// Unloads every scene recorded by LoadScenes and clears the record, so the next screen starts
	/// from an empty set.
	/// </summary>
	private void UnloadScenes()
	{
		foreach (var sceneName in _scenesLoaded)
		{
			SceneManager.UnloadScene(sceneName);
		}
		_scenesLoaded.Clear();
	}

	private void UnloadScenes(params string[] exceptScenes)
	{

		foreach (var sceneName in _scenesLoaded)
		{
			SceneManager.UnloadScene(sceneName);
		}
		_scenesLoaded.Clear();
	}

	/// <summary>
	/// Shifts the current screen into prevScreen before setting the new one. For example, calling
	/// it twice with World leaves both fields as World.
	/// </summary>
	private void ScreenChanged(HatchedScene newScreen)
	{
		_prevScreen = _currentScreen;
		_currentScreen = newScreen;
	}

	/// <summary>
	/// Marks the loading screen visible at once; FadeOutLoadingScreen clears the flag when its fade
	/// ends.
	/// </summary>
	private void ShowLoadingScreen(LoadingFlow flow)
	{
		_isLoadScreenVisible = true;
		StartCoroutine(LoadingScreenCoroutine(flow));
		_audioManager.PlayMusic("Loading");
	}

	/// <summary>
	/// Fades in, then reclaims pooled effects, runs onFadedIn (which unloads old scenes and starts
	/// loading) and starts the fuse. It then waits for waitUntil, saves all tracked objects, and
	/// waits for the fuse and for minWaitTime. Last it runs onLoadComplete and fades out, then
	/// calls onFadedOut. With minWaitTime 1.25 and a load done after 0.5 seconds, fade-out starts
	/// at 1.25 seconds at the earliest.
	/// </summary>
	private IEnumerator LoadingScreenCoroutine(LoadingFlow flow)
	{
		float startTime = Time.time;
		_loadingDisplay.FadeIn(() =>
		{
			ReclaimPools();
			flow.onFadedIn();
			_loadingDisplay.Fuse();
		});

		if (flow.getProgress != null)
		{
			// Checked after each frame's rendering while a progress getter is set.
			while (!flow.waitUntil())
			{
				yield return new WaitForEndOfFrame();
			}
		} else
		{
			yield return new WaitUntil(flow.waitUntil);
		}

		PersistentStore.instance.UpdateAll();
		PersistentStore.instance.WriteAll();
		yield return new WaitWhile(() => { return _loadingDisplay.isFusing; });
		yield return new WaitUntil(() => { return Time.time - startTime >= flow.minWaitTime; });
		if (flow.onLoadComplete != null) { flow.onLoadComplete(); }
		FadeOutLoadingScreen(flow.onFadedOut);
	}

	/// <summary>
	/// When the display is active, onComplete runs after the fade-out and the visible flag clears
	/// after it. When inactive, the callback runs at once and the flag clears only if a callback
	/// was given.
	/// </summary>
	private void FadeOutLoadingScreen(Action onComplete = null)
    {
		if (_loadingDisplay.isActive)
		{ // i.e., If loading screen is showing.
			_loadingDisplay.FadeOut(() =>
			{
				if (onComplete != null) { onComplete(); }
				_isLoadScreenVisible = false;
			});
		}
		else if (onComplete != null)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			_isLoadScreenVisible = false;
		}
    }

	/// <summary>
	/// Submits the score only when it beats the stored high score. Only Core and Weekly campaigns
	/// give rewards: premium currency for the difficulty range gained, and one challenge currency
	/// unit per newly completed difficulty. With deferSave false, PlayerProgress and Inventory are
	/// updated in the store and everything is written.
	/// </summary>
	public void FinishLevel(Level level, Difficulty difficulty, float score, bool deferCrystal = true, bool deferSave = false, bool deferCoins = true)
    {
		var levelState = level.levelState;

		if (levelState.highScore < score)
		{
			LeaderboardManager.instance.leaderboardProvider.SubmitScoreForLevel(level.levelReference, (int)score, () =>
			{
			}, (err) =>
			{
			});
		}

		// saving the level high score
		levelState.highScore = Mathf.Max(score, levelState.highScore);
		int premiumEarned = 0;

		if (level.world.campaign.campaignType == CampaignType.Core ||
			level.world.campaign.campaignType == CampaignType.Weekly)
		{ // Only these campaigns reward crystals/coins.
			if (difficulty > levelState.completedDifficulty)
			{ // you are rewarded partially for all levels from your previous completed difficulty up to your current difficulty
				int additionalPremiums = instance.economySettings.GetPremiumRewardCountForCompletingDifficulty(levelState.completedDifficulty, difficulty);
				Inventory.instance.GetCurrency(CurrencyType.Premium).Adjust(additionalPremiums, deferCoins);
				premiumEarned += additionalPremiums;
			}
			// One challenge currency unit is granted for each newly completed difficulty, counting
			// down to the old value. For example, going from Easy to Hard grants the currencies for
			// Hard and Medium.
			for (Difficulty allCompleted = difficulty; allCompleted > levelState.completedDifficulty; allCompleted--)
			{
				CurrencyType reward = allCompleted.GetCompletionCurrency();
				var challengeCurrency = Inventory.instance.GetCurrency(reward) as MultiSourcedCurrency;
				challengeCurrency.Adjust(level.levelReference.worldReference, 1, deferCrystal);
			}
		}

		if (premiumEarned > 0)
		{
			var currencyEvent = new CurrencyEvent();
			// Records the premium gain for analytics, labelled with the world and level display
			// numbers joined by a dash, for example 3-7.
			currencyEvent.AddCurrencyIn("premium", premiumEarned, "level_won", string.Concat(level.world.displayNumber, "-", level.displayNumber), null, null, null, 0, 0, "Premium");
            Mentor.Instance.SendEvent(currencyEvent);
		}

		// Raised only after the rewards above, because both reward checks compare against the old
		// completed difficulty.
		if (difficulty > levelState.completedDifficulty)
		{
			levelState.completedDifficulty = difficulty;
		}

		// if this is an eggLevel, then give character
		if (level.isEggLevel)
		{
			// Grants the powerup dragon named by the next world's bundle, unless it is Error or
			// the player already has its progress event, so replaying the egg level grants nothing
			// more.
			World next = level.world.nextWorld;
			WorldBundle bundle = next.LoadWorldBundle();
			var powerupType = bundle.powerupDragon;
			if (powerupType != PowerupType.Error && !PlayerProgress.instance.HasProgressEvent(powerupType.ToProgressEvent()))
			{
				PlayerProgress.instance.ReceiveProgressEvent(powerupType.ToProgressEvent());
			}
		}

		if (!deferSave)
		{
			PersistentStore.instance.UpdateTrackedObject<PlayerProgress>(PlayerProgress.instance);
			PersistentStore.instance.UpdateTrackedObject<Inventory>(Inventory.instance);
			PersistentStore.instance.WriteAll();
		}
    }

	/// <summary>
	/// Clears loaded scenes, cached campaigns and settings, and both persistence services. It then
	/// restarts the online path from the splash with the current backend identifier, read from the
	/// field and not the lazy property.
	/// </summary>
	public void ReloadGame(HatchedScene overrideScene = HatchedScene.None)
	{
		UnloadScenes();
		Campaign.ClearLoadedCampaigns();
		JSONSettingsProxy.ClearLoadedSettings();
		_localService.Reset();
		_backendService.Reset();
		
		_splashScreen.Initialize();
		StartGameOnline(_backendManager.currentIdentifier, overrideScene);
	}

	/// <summary>
	/// Starts deleting the local store, deletes the backend store, and reloads the game whether the
	/// backend deletion succeeds or fails.
	/// </summary>
	public void ResetProgress()
	{
		_localService.DeleteStore(null, null);
		_backendService.DeleteStore(() =>
		{
			ReloadGame(HatchedScene.None);
		}, (string error) =>
		{
			ReloadGame(HatchedScene.None);
		});
	}

	/// <summary>
	/// Only logs and stores the flag; callers read it through isSRDebuggerVisible.
	/// </summary>
	public void OnSRDebuggerVisibilityChanged(bool isVisible)
	{
		Debug.Log("SRDebugger visibility: " + isVisible);
		_isSRDebuggerVisible = isVisible;
	}

	/// <summary>
	/// The deep-link flow uses the same one-shot splash selection as a normal start.
	/// </summary>
	IPromise<SplashScreenSelectedAccount> IDeepLinkLoginFlowDelegate.PromptForAccount()
	{
		return SelectAccount();
	}

	/// <summary>
	/// Follows the same login and identifier steps as PromptForAccountAndStartOnline, but starts at
	/// overrideScene and returns a promise the deep-link code can chain on. A failed login restarts
	/// the normal account prompt.
	/// </summary>
	IPromise IDeepLinkLoginFlowDelegate.StartGame(SplashScreenSelectedAccount account, HatchedScene overrideScene, Func<IPromise> firstTimeFlowHandler)
	{
		return LogInToAccount(account).Catch((exception) =>
		{
			PromptForAccountAndStartOnline();
		}).Then((loggedInAccount) => 
		{
            BackendUserIdentifier identifier = (loggedInAccount == SplashScreenSelectedAccount.Facebook) 
                                                                ? BackendUserIdentifier.FromFacebook(AccessToken.CurrentAccessToken.UserId)
                                                                : BackendUserIdentifier.FromPlatform();

            // The game starts at overrideScene, and firstTimeFlowHandler runs afterwards for a player
            // who has not seen the intro.
            return StartGameOnline(identifier, overrideScene).Then(() =>
            {
                return (firstTimeFlowHandler != null && !PlayerProgress.instance.hasSeenIntro) ? firstTimeFlowHandler() : Promise.Resolved();
            });
		});
	}
}
