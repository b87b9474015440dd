using System;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Dialog shown when the player has no lives left: the time until the next life, and the store
/// packs that give infinite lives. The opener closes it once lives are bought.
/// </summary>
public class LivesStoreDisplay : MonoBehaviour, IBackButtonReceiver
{
    public event Action onBoughtLives;
    public event Action onClosed;

    [SerializeField] private GameObject _storePackDisplayPrefab;
    [SerializeField] private GameObject _storeContentsRoot;
    [SerializeField] private TextMeshProUGUI _regenTimeText;

    private void Start()
    {
        var packs = Main.instance.storeSettings.storeData.packs
            .Where(pack => !pack.isExpired && !pack.isPurchased && pack.storeItems.Any(x => x is InfiniteLivesItem));

        foreach (var pack in packs)
        {
            var packGO = Instantiate(_storePackDisplayPrefab);
            packGO.transform.SetParent(_storeContentsRoot.transform, false);

            var display = packGO.GetComponent<StorePackDisplay>();
            display.Initialize(pack);
            display.onCannotAffordPurchase = () => StoreDisplay.ShowPremiumStore();
            display.onPurchase = () =>
            {
                if (onBoughtLives != null)
                    onBoughtLives();
            };
        }
    }

    private void Update()
    {
        _regenTimeText.text = (Inventory.instance.GetCurrency(CurrencyType.Lives) as LifeCurrency).regenTimeRemaining;
    }

    // callable from ui
    public void HandleClosePressed()
    {
        Destroy(gameObject);

        if (onClosed != null)
            onClosed();
    }

    public void OnBackButtonPressed()
    {
        HandleClosePressed();
    }
}
