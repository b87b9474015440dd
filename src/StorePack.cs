/*
 * Describes one purchasable store pack loaded from serialized settings, and runs its purchase. A
 * pack is billed when either platform product id is set. Billed packs go through
 * NativePurchaseManager and reach Ready only after PrepareForDisplay has loaded a product.
 * Unbilled packs cost premium currency and ask for confirmation unless it is bypassed. Granting
 * records the purchase, gives every item, saves, and raises onPurchased. It then raises
 * onFeedbackComplete either at once or after each item's feedback has played in turn. Deal expiry
 * comes from a stored tick count, where the unset constant means the pack never ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SoltaVex.Core;
using SoltaVex.Services.Mentor;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Serialization;

[Serializable]
public class StorePack
{
    /// <summary>
    /// Both give paths raise this right after saving, and before onFeedbackComplete.
    /// </summary>
    public event Action<StorePack> onPurchased;
    public event Action<StorePack> onFeedbackComplete;
    
    public enum LoadState
    {
        NotReady,
        Loading,
        Ready,
        Failed
    }
    [SerializeField] private string _id;
    [SerializeField] private string _displayName;
    [SerializeField] private string _badgeMessage;
    [SerializeField] private List<SerializableTypedReference> _storeItems;
    /// <summary>
    /// Built on the first storeItems access and never rebuilt, so later edits to _storeItems are
    /// not seen.
    /// </summary>
    private ReadOnlyCollection<StoreItem> _storeItemsCache;
    /// <summary>
    /// Sizes of successive display rows. An empty list falls back to GetRows' default.
    /// </summary>
    [SerializeField] private List<int> _rowCounts;
    [SerializeField] private bool _isLarge;
    [SerializeField] private string _iconAsset;
    [SerializeField] private string _billingIOSProductID;
    [SerializeField] private string _billingAndroidProductID;
    [SerializeField] private int _debugBillingPrice;
    [SerializeField] private int _premiumCurrencyCost;
    [SerializeField] private bool _bypassConfirmation;
    
    /// <summary>
    /// Stays null until the LoadProduct callback assigns it, which is what holds billed packs in
    /// NotReady.
    /// </summary>
    private Product _billingProduct;
  
    private const long DealEndDateTicksUnset = 0;
    [SerializeField] private long _dealEndDateTicks;

    [SerializeField] private bool _isOneTimePurchase;

    public string id => _id;
    public string displayName => _displayName;
    public string badgeMessage => _badgeMessage;

    /// <summary>
    /// Resolves each typed reference to a StoreItem only once, through the cache.
    /// </summary>
    public ReadOnlyCollection<StoreItem> storeItems => _storeItemsCache ??
            (_storeItemsCache = (from item in _storeItems select item.GetValue<StoreItem>()).ToList().AsReadOnly());
    
    public bool isLarge => _isLarge;
    public GameObject icon => Main.instance.assetLookup.GetAsset<GameObject>(_iconAsset);
    
    public Product billingProduct => _billingProduct;
    public bool isBilledPurchase
    {
        get
        {
            return !string.IsNullOrEmpty(_billingIOSProductID) || !string.IsNullOrEmpty(_billingAndroidProductID);
        }
    }
    
    public LoadState state
    {
        get
        {
            // The checks run in order: unbilled packs are always Ready, and an initializing
            // billing system reports Loading before the product is examined. A missing product
            // reports NotReady ahead of Failed, so a failed initialization with no product still
            // reads NotReady.
            if (!isBilledPurchase) return LoadState.Ready;
            if (NativePurchaseManager.instance.state == NativePurchaseManager.InitializationState.Initializing) return LoadState.Loading;
            if (_billingProduct == null) return LoadState.NotReady;
            if (NativePurchaseManager.instance.state == NativePurchaseManager.InitializationState.Failed) return LoadState.Failed;
            
            return LoadState.Ready;
        }
    }

    public string billingProductID => _billingAndroidProductID;

    public bool canAfford
    {
        get
        {
            // Billed packs are left to the platform store to charge. Currency packs compare the
            // premium balance, so a total of 50 against a cost of 60 gives false.
            if (isBilledPurchase) return true;
            else return Inventory.instance.GetCurrency(CurrencyType.Premium).total >= _premiumCurrencyCost;
        }
    }

    public string localizedCost
    {
        get
        {
            if (isBilledPurchase)
            {
                // Billed packs show an empty price until their state is Ready.
                if (state == LoadState.Ready) return _billingProduct.metadata.localizedPriceString;
                else return string.Empty;
            }
            else return string.Format("<sprite=\"icons\" name=\"premium\"> {0}", _premiumCurrencyCost);
        }
    }

    // Certain animaions need the raw number or they get screwed up
    public string numericCost
    {
        get
        {
            if (isBilledPurchase)
            {
                // For billed packs this is the same localized text, which may be empty while
                // loading.
                return localizedCost;
            }
            return _premiumCurrencyCost.ToString();
        }
    }

    /// <summary>
    /// Zero ticks map to DateTime.MinValue rather than a real date.
    /// </summary>
    public DateTime dealEndDate => _dealEndDateTicks == DealEndDateTicksUnset ? DateTime.MinValue : new DateTime(_dealEndDateTicks);
    public bool isOneTimePurchase => _isOneTimePurchase;

    public bool isTemporary => _dealEndDateTicks != DealEndDateTicksUnset;
    /// <summary>
    /// A pack with no deal end never expires.
    /// </summary>
    public bool isExpired => isTemporary && DateTime.Now >= dealEndDate;
    /// <summary>
    /// Only one-time packs can ever report themselves as purchased.
    /// </summary>
    public bool isPurchased => _isOneTimePurchase && PlayerProgress.instance.HasPurchasedStorePack(this);
    
    public void PrepareForDisplay()
    {
        if (isBilledPurchase)
        {
            // Once the callback stores a product, state leaves NotReady, and later display calls
            // stop requesting a load.
            if (state == LoadState.NotReady || state == LoadState.Loading)
            {
                // load the product once for this store pack
                NativePurchaseManager.instance.LoadProduct(this, product => _billingProduct = product);
            }
        }
    }

    [PublicAPI]
    public IEnumerable<IEnumerable<StoreItem>> GetRows()
    {
        var items = storeItems.AsEnumerable();

        // The default groups items as 1, 2, 3. For example, 5 items give rows of 1, 2 and 2, while
        // 8 items give 1, 2 and 3, and the last 2 items are never returned.
        var rowCounts = _rowCounts.Count > 0 ? _rowCounts.ToArray() : new[] { 1, 2, 3 };
        
        foreach (var rowCount in rowCounts)
        {
            if (items.Any())
            {
                // Take captures the current sequence before items is reassigned, so each yielded
                // row stays a correct lazy slice of the cached list.
                yield return items.Take(rowCount);
                items = items.Skip(rowCount);
            }
        }
    }

    [PublicAPI]
    public void Purchase(Action onGiven = null, Action onFailure = null, Action onCancel = null)
    {
        // Both public entry points share one private path and differ only in the feedback flag.
        Purchase(feedback: false, onGiven, onFailure, onCancel);
    }
    
    [PublicAPI]
    public void PurchaseWithFeedback(Action onGiven = null, Action onFailure = null, Action onCancel = null)
    {
        Purchase(feedback: true, onGiven, onFailure, onCancel);
    }

    private void Purchase(bool feedback, Action onGiven = null, Action onFailure = null, Action onCancel = null)
    {
        var billed = isBilledPurchase;

        if (billed)
        {
            NativePurchaseManager.instance.Purchase(this, feedback, onGiven, failureReason =>
            {
                // Sends the failure reason name as an action event before the dialog is shown.
                MentorManager.instance.SendActionEvent("purchaseFailed", failureReason.ToString());

                var simpleDialog = DialogManager.ShowDialog<ScrollableSimpleDialog>();
                // ValidationFailed is shown as a fixed code string instead of its enum name.
                var reason = failureReason != NativePurchaseManager.PurchaseFailureReason.ValidationFailed
                ? failureReason.ToString()
                : "UnknownPurchaseFailure27";

                simpleDialog.SetMessage(reason, SystemLocalizationSettings.main.generalErrorTitle, SystemLocalizationSettings.main.grantPurchaseErrorPreamble);
                // onFailure runs only when the player dismisses the error dialog.
                simpleDialog.AddOption(SystemLocalizationSettings.main.okButton, onFailure);
            }, onCancel);
        }
        else
        {
            ConfirmPurchase(() =>
            {
                // The currency is deducted before any item is given.
                Inventory.instance.GetCurrency(CurrencyType.Premium).Adjust(-_premiumCurrencyCost, false);

                var currencyEvent = new CurrencyEvent();
                // Records the premium spend against the pack id and display name.
                currencyEvent.AddCurrencyOut("premium", _premiumCurrencyCost, "spend", string.Empty, _id.ToString(), string.Empty, _displayName, 1, 1, string.Empty);
                MentorManager.instance.SendEvent(currencyEvent);

                if (feedback)
                {
                    // Here onGiven is handed on as the completion, so it waits for every item's
                    // feedback. The plain path calls it straight after giving.
                    GivePurchaseWithFeedback(onGiven);
                }
                else
                {
                    GivePurchase();
                    onGiven?.Invoke();
                }
            }, onCancel);
        }
    }

    private void ConfirmPurchase(Action onPurchase, Action onCancel)
    {
        // When confirmation is bypassed, the purchase runs at once with no dialog, and onCancel
        // can never fire.
        if (_bypassConfirmation)
        {
            onPurchase();
        }
        else
        {
            var dialog = DialogManager.ShowDialog<SimpleDialog>();
            dialog.SetMessage(SystemLocalizationSettings.main.purchasePrompt.FormatLocalized(_displayName));
            dialog.AddOption(SystemLocalizationSettings.main.purchaseButton, onPurchase);
            dialog.AddOption(SystemLocalizationSettings.main.cancelButton, onCancel);
        }
    }

    public void GivePurchase()
    {
        // Recording happens first, so a one-time pack already reports isPurchased when listeners
        // of onPurchased run.
        PlayerProgress.instance.RecordStorePackPurchase(this);
                    
        foreach (var storeItem in storeItems)
        {
            storeItem.Give();
        }
                    
        // The inventory is saved after all items are given, so a single write covers the whole
        // pack.
        PersistentStore.instance.UpdateTrackedObject(Inventory.instance);
        PersistentStore.instance.WriteAll();

        if (onPurchased != null)
            onPurchased(this);
        
        // for baking cookies, signal that the feedback is complete since the pack has exited the store
        if (onFeedbackComplete != null)
            onFeedbackComplete(this);
    }

    public void GivePurchaseWithFeedback(Action onComplete = null)
    {
        PlayerProgress.instance.RecordStorePackPurchase(this);
                    
        foreach (var storeItem in storeItems)
        {
            storeItem.Give(true);
        }
                    
        PersistentStore.instance.UpdateTrackedObject(Inventory.instance);
        PersistentStore.instance.WriteAll();

        // Raised before the feedback starts, which lets StoreDisplay close and subscribe to
        // onFeedbackComplete in time.
        if (onPurchased != null)
            onPurchased(this);
        
        // Wait to invoke onFeedbackComplete and onComplete until all of the feedback plays out
        var coroutineWrapper = new GameObject("_CoroutineWrapper").AddComponent<CoroutineWrapperBehaviour>();
        coroutineWrapper.StartCoroutine(GiveItems(storeItems, () =>
        {
            UnityEngine.Object.Destroy(coroutineWrapper);
            
            // Raised only after every item's feedback has finished, followed by the caller's
            // onComplete.
            if (onFeedbackComplete != null)
                onFeedbackComplete(this);
                
                
            if (onComplete != null)
                onComplete();
        }));
    }

    // currently only being used for featured pack
    private IEnumerator GiveItems(IEnumerable<StoreItem> storeItems, Action onComplete)
    {
        //only call next feedbacks after give item feedbacks are done.
        foreach (StoreItem storeItem in storeItems)
        {
            // Each item gets its own flag, so feedback plays strictly one item after another. If
            // an item's ShowFeedback never invokes its callback, the loop stops there and
            // onComplete never runs.
            bool ready = false;
            // Post purchase feedbacks
            storeItem.ShowFeedback(() =>
            {
                ready = true;
            });
            
            yield return new WaitUntil(() => ready == true);
        }

        onComplete();
    }
}
