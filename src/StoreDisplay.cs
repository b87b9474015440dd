/*
 * Builds the store screen. On Start it takes the store-data packs that are neither expired nor
 * already purchased, narrows them by an optional filter, and instantiates a large or small pack
 * display for each under the contents root. The filter and header only take effect if Initialize
 * runs before Start, as ShowPremiumStore does right after opening the dialog. Each shown pack's
 * onPurchased event is subscribed while the screen lives and released in OnDestroy. A purchase or
 * a close destroys the screen and raises onClosed. onAllPurchaseFeedbackComplete fires on a manual
 * close, or once the purchased pack reports its feedback finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SoltaVex.Services.Mentor;
using JetBrains.Annotations;
using UnityEngine;

public class StoreDisplay : MonoBehaviour, IBackButtonReceiver
{
    /// <summary>
    /// Chooses which one of the three header objects InitializeHeader activates.
    /// </summary>
    public enum StoreDisplayHeaderType
    {
        Default = 0,
        Powerups,
        Premium,
    }

    [SerializeField] private GameObject _largeStorePackDisplayPrefab;
    [SerializeField] private GameObject _smallStorePackDisplayPrefab;
    [SerializeField] private GameObject _storeContentsRoot;
    [SerializeField] private GameObject _powerupsHeader; // Power ups and shards
    [SerializeField] private GameObject _premiumHeader; // Pearls
    [SerializeField] private GameObject _defaultHeader; // The rest

    /// <summary>
    /// Holds a deferred LINQ query, not a list, so each enumeration re-reads store data and
    /// re-checks expiry, purchase state and the filter.
    /// </summary>
    private IEnumerable<StorePack> _storePacks;
    
    private Func<StorePack, bool> _filter;

    /// <summary>
    /// Show dialog blocking access to store
    /// </summary>
    /// <param name="overrideText"></param>
    /// <param name="onClosed"></param>
    public static void ShowStoreBlockedDialog(string overrideText = null, Action onClosed = null)
    {
        overrideText = overrideText ?? "Sorry, the Coin Store is unavailable in Beta.";

        var dialog = DialogManager.ShowDialog<SimpleDialog>();
        dialog.SetMessage(overrideText, "Unavailable");
        dialog.AddOption("Ok", onClosed);
        MentorManager.instance.SendActionEvent("openStoreBlocked");
    }

    public static void ShowPremiumStore()
    {
        var storeDisplay = DialogManager.ShowDialog<StoreDisplay>();
        // Keeps only packs that contain at least one PremiumCurrencyItem.
        storeDisplay.Initialize(StoreDisplayHeaderType.Premium, pack => pack.storeItems.Any(x => x is PremiumCurrencyItem));
    }

    public event Action onClosed;
    public event Action onAllPurchaseFeedbackComplete;

    public void Initialize(StoreDisplayHeaderType headerType = StoreDisplayHeaderType.Default, Func<StorePack, bool> filter = null)
    {
        InitializeHeader(headerType);
        _filter = filter;
    }

    private void Start()
    {
        // If Initialize already switched a header on, the guard makes this call do nothing;
        // otherwise the default header is shown.
        InitializeHeader();
        
        _storePacks = Main.instance.storeSettings.storeData.packs.Where(pack => !pack.isExpired && !pack.isPurchased);

        // make sure billing system is in good state
        if (NativePurchaseManager.instance.state == NativePurchaseManager.InitializationState.Failed)
        {
            // The billing error dialog appears only when some offered pack actually needs native
            // billing.
            if (_storePacks.Any(x => x.isBilledPurchase))
            {
                var simpleDialog = DialogManager.ShowDialog<ScrollableSimpleDialog>();
                simpleDialog.SetMessage(NativePurchaseManager.instance.initializationFailureReason.ToString(),
                    SystemLocalizationSettings.main.generalErrorTitle, SystemLocalizationSettings.main.loadPurchasesErrorPreamble);
                simpleDialog.AddOption(SystemLocalizationSettings.main.okButton);
            }
        }
        
        if(_filter != null)
        {
            // The filter is applied after the billing check, so that check still sees the
            // unfiltered packs.
            _storePacks = _storePacks.Where(_filter);
        }

        foreach (var pack in _storePacks)
        {
            MakePack(pack);
        }
    }

    private void OnDestroy()
    {
        foreach (var pack in _storePacks)
        {
            CleanupPack(pack);
        }
    }

    private void InitializeHeader(StoreDisplayHeaderType headerType = StoreDisplayHeaderType.Default)
    {
        // Only initialize headers once as a "secret filter" can be set in Initialize()
        if (!_powerupsHeader.activeSelf && !_premiumHeader.activeSelf && !_defaultHeader.activeSelf)
        {
            _powerupsHeader.gameObject.SetActive(headerType == StoreDisplayHeaderType.Powerups);
            _premiumHeader.gameObject.SetActive(headerType == StoreDisplayHeaderType.Premium);
            _defaultHeader.gameObject.SetActive(headerType == StoreDisplayHeaderType.Default);
        }
    }
    
    private void MakePack(StorePack pack)
    {
        GameObject packGO;
        
        if (pack.isLarge)
        {
            packGO = Instantiate(_largeStorePackDisplayPrefab);
        }
        else
        {
            packGO = Instantiate(_smallStorePackDisplayPrefab);
        }
        
        var display = packGO.GetComponent<StorePackDisplay>();
        display.Initialize(pack);

        // A pack the player cannot afford opens the premium-currency store on top of this one.
        display.onCannotAffordPurchase = () => ShowPremiumStore();

        // Passing false keeps the prefab's local layout instead of its world position.
        packGO.transform.SetParent(_storeContentsRoot.transform, false);

        if (pack.isTemporary)
        {
            // The delay is the time left until the deal ends. For example, a deal ending 90
            // seconds from now removes its display after 90 seconds. The coroutine runs on this
            // component, so it stops if the screen is destroyed first.
            StartCoroutine(TemporaryPackCleanup((float)(pack.dealEndDate - System.DateTime.Now).TotalSeconds, packGO));
        }

        // only need to subscribe to the purchase event,
        // as the pack's lifetime is tied to the Store UI's
        pack.onPurchased += HandlePurchase;
    }

    private void CleanupPack(StorePack pack)
    {
        // Mirrors the subscription made in MakePack, so packs from settings data stop calling into
        // this destroyed screen.
        pack.onPurchased -= HandlePurchase;
    }

    private void HandlePurchase(StorePack pack)
    {
        // Close store when pack is purchased
        Close();
        
        // this has to subscribe then unsubscribe inside. This is how we ensure that iap packs that load instantly
        // don't call onAllPurchaseFeedbackComplete twice
        void FeedbackCompleteHandler(StorePack p)
        {
            // The handler removes itself on its first call, so one purchase raises
            // onAllPurchaseFeedbackComplete at most once.
            pack.onFeedbackComplete -= FeedbackCompleteHandler;
            if (onAllPurchaseFeedbackComplete != null)
                onAllPurchaseFeedbackComplete();
        }
        
        // GivePurchase raises onPurchased before onFeedbackComplete. On the non-feedback path,
        // this handler is therefore added inside onPurchased and fires moments later in the same
        // call.
        pack.onFeedbackComplete += FeedbackCompleteHandler;
    }

    private IEnumerator TemporaryPackCleanup(float seconds, GameObject temporaryPackGO)
    {
        yield return new WaitForSeconds(seconds);
        // Destroys only the pack's display; the StorePack data stays untouched.
        Destroy(temporaryPackGO);
    }

    // callable from ui
    public void HandleClosePressed()
    {
        // A manual close also raises feedback-complete, so anything waiting on it is released even
        // when nothing was bought.
        if (onAllPurchaseFeedbackComplete != null)
            onAllPurchaseFeedbackComplete();
        Close();
    }

    private void Close()
    {
        // Unity defers Destroy to the end of the frame, so onClosed below still runs while this
        // object exists.
        Destroy(gameObject);

        if (onClosed != null)
            onClosed();
    }
    
    public void OnBackButtonPressed()
    {
        // The back button behaves exactly like the close button.
        HandleClosePressed();
    }
}
