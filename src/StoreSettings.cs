/*
 * Holds store configuration as a Unity asset: two content paths that JSONSettingsProxy resolves
 * into store data and purchase-hook data, plus a set of item icons. Both data types enumerate
 * StorePacks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu]
public class StoreSettings : ScriptableObject
{
    [SerializeField] private string _storeDataContentPath;
    [SerializeField] private string _purchaseHooksDataContentPath;
    [SerializeField] private Sprite _upgradeItemIcon;
    [SerializeField] private Sprite _destroyItemIcon;
    [SerializeField] private Sprite _swapItemIcon;
    [SerializeField] private Sprite _premiumCurrencyIcon;
    [SerializeField] private Sprite _lifeIcon;
    [SerializeField] private Sprite _infLifeIcon;

    public IEnumerable<StorePack> GetAllStorePacks()
    {
        // Yields the store packs first, then the purchase-hook packs.
        return storeData.Concat(purchaseHooksData);
    }

    /// <summary>
    /// Resolved through JSONSettingsProxy on every access; this class keeps no copy.
    /// </summary>
    public StoreData storeData => JSONSettingsProxy.GetSettings<StoreData>(_storeDataContentPath);
    public PurchaseHooksData purchaseHooksData => JSONSettingsProxy.GetSettings<PurchaseHooksData>(_purchaseHooksDataContentPath);
    
    public Sprite upgradeItemIcon => _upgradeItemIcon;
    public Sprite destroyItemIcon => _destroyItemIcon;
    public Sprite swapItemIcon => _swapItemIcon;
    public Sprite premiumCurrencyIcon => _premiumCurrencyIcon;
    public Sprite lifeIcon => _lifeIcon;
    public Sprite infLifeIcon => _infLifeIcon;
}
