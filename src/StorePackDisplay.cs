/*
 * Drives one pack's card in the store. Initialize binds the pack and asks it to start loading any
 * billing product. It also fills the title, badge, icon and limited-time root, and builds content
 * rows from the pack's row grouping. Update then refreshes the buy button's state, price text,
 * spinner and countdown every frame from the pack's live state. HandleBuyPressed sends an
 * unaffordable currency pack to onCannotAffordPurchase; otherwise it starts a purchase with
 * feedback and forwards the outcome through the public action fields.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SoltaVex.Core;

public class StorePackDisplay : MonoBehaviour
{
    /// <summary>
    /// Owner-assigned callbacks, each of which may be left null and is checked before it is called.
    /// </summary>
    public Action onPurchaseFlowBegin;
    public Action onPurchaseFlowCancelled;
    public Action onPurchase;
    public Action onPurchaseFailure;
    public Action onCannotAffordPurchase;
    
    [SerializeField] private TextMeshProUGUI _packTitleText;
    [SerializeField] private Button _purchaseButton;
    [SerializeField] private TextMeshProUGUI _purchaseButtonPriceText;
    [SerializeField] private GameObject _purchaseButtonSpinner;
    [SerializeField] private GameObject _limitedTimeDisplayRoot;
    [SerializeField] private TextMeshProUGUI _limitedTimeText;
    [SerializeField] private GameObject _bundleContainerIconDisplay;
    [SerializeField] private GameObject _badge;
    [SerializeField] private TextMeshProUGUI _badgeText;
    [SerializeField] private GameObject _contentsRoot;
    [SerializeField] private GameObject _contentsRowPrefab;
    [SerializeField] private GameObject _contentsRowItemPrefab;
    
    private StorePack _storePack;

    public void Initialize(StorePack storePack)
    {
        _storePack = storePack;
        
        // This starts a product load for billed packs, so Update can show the spinner while the
        // pack reads Loading.
        storePack.PrepareForDisplay();
        
        if (_packTitleText != null) _packTitleText.text = storePack.displayName;
        // The badge is shown only when the pack has a non-empty message.
        if (_badge != null) _badge.SetActive(!string.IsNullOrEmpty(storePack.badgeMessage));
        if (_badgeText != null) _badgeText.text = storePack.badgeMessage;
        if (_limitedTimeDisplayRoot != null) _limitedTimeDisplayRoot.SetActive(storePack.isTemporary);
        if (_bundleContainerIconDisplay != null)
        {
            // Instantiates the icon prefab that the pack looks up by asset name.
            var icon = Instantiate(_storePack.icon);
            icon.transform.SetParent(_bundleContainerIconDisplay.transform, false);
        }

        // Creates one row object per group and parents that group's item displays inside it.
        foreach (var row in storePack.GetRows())
        {
            var rowGO = Instantiate(_contentsRowPrefab);
            rowGO.transform.SetParent(_contentsRoot.transform, false);

            foreach (var storeItem in row)
            {
                var itemGO = Instantiate(_contentsRowItemPrefab);
                itemGO.transform.SetParent(rowGO.transform, false);
                itemGO.GetComponent<StoreItemDisplay>().Initialize(storeItem);
            }
        }
    }

    public void Update()
    {
        // Unbilled packs pass here whatever their balance, so an unaffordable currency pack stays
        // pressable and HandleBuyPressed can redirect it to the premium store.
        var canAfford = _storePack.canAfford || !_storePack.isBilledPurchase;
        
        // Requiring Ready keeps billed packs disabled until their product has loaded.
        _purchaseButton.interactable = canAfford && !_storePack.isExpired && !_storePack.isPurchased && _storePack.state == StorePack.LoadState.Ready;
        _purchaseButtonPriceText.text = _storePack.localizedCost;
        _purchaseButtonSpinner.SetActive(_storePack.state ==  StorePack.LoadState.Loading);

        if (_limitedTimeText != null)
        {
            // The remaining TimeSpan is turned into a DateTime and formatted as time of day. For
            // example, 1 h 2 m 5 s left shows "01:02:05"; the day part is not shown, so 25 h left
            // shows "01:00:00".
            _limitedTimeText.text = _storePack.isTemporary && !_storePack.isExpired && !_storePack.isPurchased
                ? string.Format("LIMITED TIME\n{0:HH\\:mm\\:ss}", new DateTime((_storePack.dealEndDate - DateTime.Now).Ticks))
                : string.Empty;
        }
    }

    // button responder
    public void HandleBuyPressed()
    {
        // A currency pack the player cannot afford triggers the redirect and never starts a
        // purchase.
        if (!_storePack.canAfford && !_storePack.isBilledPurchase)
        {
            if (onCannotAffordPurchase != null)
                onCannotAffordPurchase();
            return;
        }
        
        // Expired or already-purchased packs are ignored.
        if (!_storePack.canAfford || _storePack.isExpired || _storePack.isPurchased)
            return;

        if (onPurchaseFlowBegin != null)
            onPurchaseFlowBegin();
        
        // for the baking cookies shortcut, we want the cookie to pop while the store could still be
        // open. Therefore we must pass onFeedbackComplete to the store pack purchase
        _storePack.PurchaseWithFeedback(
            () =>
            {
                if (onPurchase != null)
                    onPurchase();
            }, () =>
            {
                if (onPurchaseFailure != null)
                    onPurchaseFailure();
            }, () =>
            {
                if (onPurchaseFlowCancelled != null)
                    onPurchaseFlowCancelled();
            });
    }
}
