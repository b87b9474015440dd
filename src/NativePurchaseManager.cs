using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Billing through the app stores (Unity IAP). Created on first use: the product IDs of every
/// billed store pack are registered with the store, and a paid product grants its pack.
/// </summary>
public class NativePurchaseManager : IStoreListener
{
    public enum InitializationState
    {
        Initializing,
        Initialized,
        Failed
    }

    /// <summary>
    /// The app store's reasons, plus ValidationFailed for a paid product that came back without a
    /// receipt.
    /// </summary>
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
        ValidationFailed
    }

    private class PendingPurchase
    {
        public StorePack pack;
        public bool feedback;
        public Action onGiven;
        public Action<PurchaseFailureReason> onFailure;
        public Action onCancel;
    }

    private static NativePurchaseManager _instance;
    public static NativePurchaseManager instance => _instance ?? (_instance = new NativePurchaseManager());

    private IStoreController _storeController;
    private List<KeyValuePair<StorePack, Action<Product>>> _productRequests = new List<KeyValuePair<StorePack, Action<Product>>>();
    private PendingPurchase _pendingPurchase;

    public InitializationState state { get; private set; }
    public InitializationFailureReason initializationFailureReason { get; private set; }

    private NativePurchaseManager()
    {
        state = InitializationState.Initializing;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var pack in Main.instance.storeSettings.GetAllStorePacks().Where(pack => !string.IsNullOrEmpty(pack.billingProductID)))
        {
            builder.AddProduct(pack.billingProductID, pack.isOneTimePurchase ? ProductType.NonConsumable : ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Hands the pack's product (with its localized price) to onLoaded once the store is ready.
    /// Nothing is handed over when the store failed to initialize.
    /// </summary>
    public void LoadProduct(StorePack pack, Action<Product> onLoaded)
    {
        if (state == InitializationState.Initializing)
            _productRequests.Add(new KeyValuePair<StorePack, Action<Product>>(pack, onLoaded));
        else if (state == InitializationState.Initialized)
            onLoaded(_storeController.products.WithID(pack.billingProductID));
    }

    /// <summary>
    /// Asks the app store for the pack's product. When it is paid the pack is given, with feedback
    /// if asked, and then onGiven runs; a cancel by the player runs onCancel; anything else runs
    /// onFailure.
    /// </summary>
    public void Purchase(StorePack pack, bool feedback, Action onGiven, Action<PurchaseFailureReason> onFailure, Action onCancel)
    {
        if (state != InitializationState.Initialized)
        {
            onFailure(PurchaseFailureReason.PurchasingUnavailable);
            return;
        }

        _pendingPurchase = new PendingPurchase { pack = pack, feedback = feedback, onGiven = onGiven, onFailure = onFailure, onCancel = onCancel };
        _storeController.InitiatePurchase(pack.billingProductID);
    }

    #region IStoreListener Implementation

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _storeController = controller;
        state = InitializationState.Initialized;

        foreach (var request in _productRequests)
        {
            request.Value(controller.products.WithID(request.Key.billingProductID));
        }
        _productRequests.Clear();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        initializationFailureReason = error;
        state = InitializationState.Failed;
        _productRequests.Clear();
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var productID = e.purchasedProduct.definition.id;
        var purchase = _pendingPurchase != null && _pendingPurchase.pack.billingProductID == productID ? _pendingPurchase : null;
        if (purchase != null)
            _pendingPurchase = null;

        if (!e.purchasedProduct.hasReceipt)
        {
            if (purchase != null)
                purchase.onFailure(PurchaseFailureReason.ValidationFailed);
        }
        else if (purchase == null)
        {
            // Paid in an earlier run (the game closed before it was given), so the store hands it
            // over again now.
            Main.instance.storeSettings.GetAllStorePacks().First(pack => pack.billingProductID == productID).GivePurchase();
        }
        else if (purchase.feedback)
        {
            purchase.pack.GivePurchaseWithFeedback(purchase.onGiven);
        }
        else
        {
            purchase.pack.GivePurchase();
            purchase.onGiven?.Invoke();
        }

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
    {
        var purchase = _pendingPurchase;
        _pendingPurchase = null;
        if (purchase == null)
            return;

        if (reason == UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled)
            purchase.onCancel?.Invoke();
        else
            purchase.onFailure((PurchaseFailureReason)Enum.Parse(typeof(PurchaseFailureReason), reason.ToString()));
    }

    #endregion
}
